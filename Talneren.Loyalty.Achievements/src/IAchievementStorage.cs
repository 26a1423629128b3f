/*
 * Supplies achievements; the checker reads only the active ones.
 */
using System;
using System.Collections.Generic;

namespace Talneren.Loyalty.Achievements
{
    public interface IAchievementStorage
    {
        IList<Achievement> GetActiveAchievements();
        IList<Achievement> GetAchievementsByPromocodes(Guid[] promocodeIds);
    }
}

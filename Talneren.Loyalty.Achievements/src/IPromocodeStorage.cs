/*
 * Loads promo codes issued for given achievements, optionally for one contact.
 */
using System;
using System.Collections.Generic;

namespace Talneren.Loyalty.Achievements
{
    public interface IPromocodeStorage
    {
        IList<Promocode> GetPromocodesByAchievementIds(Guid[] achievementIds, Guid? contactId = null);
    }
}

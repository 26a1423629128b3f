/*
 * Ties an achievement to one bonus type and its reward levels.
 */
using System;
using System.Collections.Generic;
namespace Talneren.Loyalty.Achievements
{
    public class Achievement
    {
        public Guid Id { get; set; }

        public Guid BonusTypeId { get; set; }

        public IList<Level> Levels { get; set; }
    }
}

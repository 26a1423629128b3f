/*
 * One contact's accumulated amount for one bonus type.
 */
using System;

namespace Talneren.Loyalty.Achievements
{
    public class BonusBalance
    {
        public Guid ContactId { get; set; }
        public Guid TypeId { get; set; }
        public double Amount { get; set; }
    }
}

/*
 * A promo code linking a contact and achievement to its pool; the checker fills only these three
 * ids.
 */
using System;

namespace Talneren.Loyalty.Achievements
{
    public class Promocode
    {
        public Guid Id { get; set; }
        public Guid PoolId { get; set; }
        public Guid AchievementId { get; set; }
        public Guid ContactId { get; set; }
        public string Code { get; set; }
    }
}

/*
 * Issues and upgrades promo codes; GivePromocodes takes new codes keyed by pool id, and
 * UpPromocodeLevel moves an existing code to another pool.
 */
using System;
using System.Collections.Generic;

namespace Talneren.Loyalty.Achievements
{
    public interface IRewardService
    {
        void GivePromocode(Promocode promocode);
        void GivePromocodes(IDictionary<Guid, IList<Promocode>> promocodes);
        void UpPromocodeLevel(Promocode promocode, Guid poolId);
        void UsePromocodesForAchievements(Guid[] promocodeIds, Guid purchaseId, DateTime date);
    }
}

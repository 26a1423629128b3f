/*
 * Grants or upgrades promo codes for contacts whose bonus balances reach an achievement's level
 * thresholds. Both Run overloads read the active achievements, then load balances for their bonus
 * types and existing promo codes for their ids. For each balance they find the highest level
 * reached. A contact with no code for that achievement gets a new one from the level's pool, and
 * one whose existing code belongs to a lower level is upgraded. The parameterless Run checks every
 * balance the storage returns and gives all new codes in one batch at the end, while
 * Run(contactId) checks one contact and gives each code at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talneren.Loyalty.Achievements
{
    public class AchievementProgressChecker
    {
        private readonly IAchievementStorage _achievementStorage;
        private readonly IBonusBalanceStorage _bonusBalanceStorage;
        private readonly IPromocodeStorage _promocodeStorage;
        private readonly IRewardService _rewardService;

        public AchievementProgressChecker(
            IAchievementStorage achievementStorage,
            IBonusBalanceStorage bonusBalanceStorage,
            IPromocodeStorage promocodeStorage,
            IRewardService rewardService)
        {
            _achievementStorage = achievementStorage;
            _bonusBalanceStorage = bonusBalanceStorage;
            _promocodeStorage = promocodeStorage;
            _rewardService = rewardService;
        }

        public void Run()
        {
            var achievements = _achievementStorage.GetActiveAchievements();
            if (achievements.Count > 0)
            {
                // Keyed by pool id, so the reward service receives new codes grouped by the pool
                // they are drawn from.
                var promocodesForGiving = new Dictionary<Guid, IList<Promocode>>();

                //вычитываем все балансы и промокоды в память
                var bonusTypes = achievements.Select(t => t.BonusTypeId).Distinct().ToList();
                var bonusBalances = _bonusBalanceStorage.GetAllNotNullBalancesByTypes(bonusTypes);

                var achievementsIds = achievements.Select(a => a.Id).Distinct().ToArray();
                var promocodes = _promocodeStorage.GetPromocodesByAchievementIds(achievementsIds);

                //проверяем и выявляем тех кому нужно дать промокоды или повысить их уровни
                foreach (var achievement in achievements)
                {
                    // Balances are grouped by bonus type id; an achievement whose type has no
                    // balances is skipped.
                    if (bonusBalances.TryGetValue(achievement.BonusTypeId, out var contactBalances))
                    {
                        foreach (var balance in contactBalances)
                        {
                            // Null when the balance is below the first level's threshold, in which
                            // case nothing is given or upgraded.
                            var needLevel = GetLevel(achievement, balance.Amount);
                            // Searches all loaded codes for this achievement and contact; the
                            // first match decides whether the contact already has a reward.
                            var givenPromocode = promocodes.FirstOrDefault(p =>
                                p.AchievementId == achievement.Id && p.ContactId == balance.ContactId);
                            if (needLevel != null)
                            {
                                if (givenPromocode == null)
                                {
                                    // The list for a pool is created the first time that pool is
                                    // needed.
                                    if (!promocodesForGiving.ContainsKey(needLevel.PromocodesPoolId))
                                        promocodesForGiving[needLevel.PromocodesPoolId] = new List<Promocode>();
                                    promocodesForGiving[needLevel.PromocodesPoolId].Add(new Promocode
                                    {
                                        AchievementId = achievement.Id,
                                        ContactId = balance.ContactId,
                                        PoolId = needLevel.PromocodesPoolId
                                    });
                                }
                                else if (IsHigherLevel(achievement.Levels, givenPromocode.PoolId, needLevel))
                                {
                                    // Only moves upward: a code at an equal or higher level, or
                                    // whose pool matches no current level, is left unchanged.
                                    _rewardService.UpPromocodeLevel(givenPromocode, needLevel.PromocodesPoolId);
                                }
                            }
                        }
                    }
                }

                //даем контактам новые промокоды
                _rewardService.GivePromocodes(promocodesForGiving);
            }
        }

        public void Run(Guid contactId)
        {
            var achievements = _achievementStorage.GetActiveAchievements();
            if (achievements.Count > 0)
            {
                //вычитываем все балансы и промокоды контакта в память
                var bonusTypes = achievements.Select(t => t.BonusTypeId).Distinct().ToList();
                var bonusBalances = _bonusBalanceStorage.GetNotNullBalancesByTypesForContact(bonusTypes, contactId);

                var achievementsIds = achievements.Select(a => a.Id).Distinct().ToArray();
                var promocodes = _promocodeStorage.GetPromocodesByAchievementIds(achievementsIds, contactId);

                //проверяем что контакту достигнуты цели по достижениям
                foreach (var achievement in achievements)
                {
                    // Only the first balance of the achievement's bonus type is checked for this
                    // contact.
                    var balance = bonusBalances.FirstOrDefault(b => b.TypeId == achievement.BonusTypeId);
                    if (balance != null)
                    {
                        var needLevel = GetLevel(achievement, balance.Amount);

                        // Matched by the balance's contact id, while a new code below uses the
                        // contactId argument.
                        var givenPromocode = promocodes.FirstOrDefault(p =>
                            p.AchievementId == achievement.Id && p.ContactId == balance.ContactId);
                        if (needLevel != null)
                        {
                            if (givenPromocode == null)
                            {
                                _rewardService.GivePromocode(new Promocode
                                {
                                    AchievementId = achievement.Id,
                                    ContactId = contactId,
                                    PoolId = needLevel.PromocodesPoolId
                                });
                            }
                            else if (IsHigherLevel(achievement.Levels, givenPromocode.PoolId, needLevel))
                            {
                                _rewardService.UpPromocodeLevel(givenPromocode, needLevel.PromocodesPoolId);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the level of the code's current pool and compares thresholds, e.g. levels 100
        /// (pool A) and 500 (pool B), old pool A, new level 500 gives true; an unknown old pool
        /// gives false.
        /// </summary>
        private bool IsHigherLevel(IList<Level> levels, Guid oldPoolId, Level newLevel)
        {
            var oldLevel = levels.FirstOrDefault(l => l.PromocodesPoolId == oldPoolId);
            return oldLevel != null && newLevel.Amount > oldLevel.Amount;
        }

        /// <summary>
        /// Walks the levels in list order, keeping the last one whose Amount is at most the
        /// balance, and stops at the first level above it. With levels 100, 500 and 1000 and a
        /// balance of 650, it keeps 100, then 500, and returns 500 on reaching 1000. A balance of
        /// 50 or an empty list gives null. Levels must be in ascending Amount order, or the walk
        /// stops early.
        /// </summary>
        private Level GetLevel(Achievement achievement, double amount)
        {
            Level result = null;
            foreach (var level in achievement.Levels)
            {
                if (level.Amount <= amount)
                {
                    result = level;
                }
                else
                {
                    return result;
                }
            }

            return result;
        }
    }
}

/*
 * Seeds one in-memory store with an achievement of three levels (100, 500 and 1000, each with its
 * own promocode pool) and four contacts' bonus balances, then runs the progress checker once for a
 * single contact and again for everyone through a scheduled job. The store is passed to the
 * checker in all four roles, so the lists Main later prints are the shared state. Seeding must
 * come before either run. The job sets an event after each finished run, and Main waits on it
 * before printing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Talneren.Loyalty.Achievements;
using Talneren.Scheduler;
using Terrasoft.Core;

namespace Talneren.Example
{
    /// <summary>
    /// The host's part: storages and reward service over plain in-memory lists.
    /// </summary>
    public class InMemoryLoyaltyStore : IAchievementStorage, IBonusBalanceStorage, IPromocodeStorage, IRewardService
    {
        public List<Achievement> Achievements { get; } = new List<Achievement>();
        public List<BonusBalance> Balances { get; } = new List<BonusBalance>();
        public List<Promocode> Promocodes { get; } = new List<Promocode>();

        public IList<Achievement> GetActiveAchievements()
        {
            // ToList hands back a copy, so every stored achievement counts as active and callers
            // cannot change the store's list through the result.
            return Achievements.ToList();
        }

        public IList<Achievement> GetAchievementsByPromocodes(Guid[] promocodeIds)
        {
            throw new NotSupportedException();
        }

        public IDictionary<Guid, IList<BonusBalance>> GetAllNotNullBalancesByTypes(IList<Guid> bonusTypes)
        {
            // Keys are bonus types and values are their balances. A requested type with no
            // balances gets no key: asking for types A and B when only A has balances gives a
            // single entry.
            return Balances.Where(b => bonusTypes.Contains(b.TypeId))
                .GroupBy(b => b.TypeId)
                .ToDictionary(g => g.Key, g => (IList<BonusBalance>)g.ToList());
        }

        public IList<BonusBalance> GetNotNullBalancesByTypesForContact(IList<Guid> bonusTypes, Guid contactId)
        {
            // Uses the same type filter as above, narrowed to one contact and returned as a flat
            // list.
            return Balances.Where(b => bonusTypes.Contains(b.TypeId) && b.ContactId == contactId).ToList();
        }

        public IList<Promocode> GetPromocodesByAchievementIds(Guid[] achievementIds, Guid? contactId = null)
        {
            // A null contactId leaves out the contact filter, so codes of every contact for those
            // achievements come back.
            return Promocodes.Where(p => achievementIds.Contains(p.AchievementId)
                && (contactId == null || p.ContactId == contactId)).ToList();
        }

        public void GivePromocode(Promocode promocode)
        {
            // Any Id the caller set is replaced, and the code below is derived from the new one.
            promocode.Id = Guid.NewGuid();
            // Format "N" gives 32 hex digits without hyphens. An Id whose N form starts with
            // "3f2a9c01" therefore gets the code "3F2A9C01".
            promocode.Code = promocode.Id.ToString("N").Substring(0, 8).ToUpperInvariant();
            Promocodes.Add(promocode);
        }

        public void GivePromocodes(IDictionary<Guid, IList<Promocode>> promocodes)
        {
            foreach (var pool in promocodes)
            {
                foreach (var promocode in pool.Value)
                {
                    // The dictionary key overwrites whatever PoolId the caller put on each
                    // promocode.
                    promocode.PoolId = pool.Key;
                    GivePromocode(promocode);
                }
            }
        }

        public void UpPromocodeLevel(Promocode promocode, Guid poolId)
        {
            // Matches on Id, so the stored instance is the one changed even if a different object
            // is passed. Single throws unless exactly one stored code has that Id.
            Promocodes.Single(p => p.Id == promocode.Id).PoolId = poolId;
        }

        public void UsePromocodesForAchievements(Guid[] promocodeIds, Guid purchaseId, DateTime date)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Scheduled job that checks every contact's progress and signals each finished run.
    /// </summary>
    public class AchievementCheckJob : IJob
    {
        private readonly AchievementProgressChecker _checker;

        public AchievementCheckJob(AchievementProgressChecker checker)
        {
            _checker = checker;
        }

        /// <summary>
        /// Never reset, so after the first finished run it stays set.
        /// </summary>
        public ManualResetEventSlim HasRun { get; } = new ManualResetEventSlim();

        public void Execute(UserConnection userConnection)
        {
            _checker.Run();
            // Set only after Run returns, so a run that throws does not signal.
            HasRun.Set();
        }
    }

    public static class Program
    {
        public static void Main()
        {
            var store = new InMemoryLoyaltyStore();
            // Levels are later told apart only by their pool ids (see LevelOf).
            var achievement = new Achievement
            {
                Id = Guid.NewGuid(),
                BonusTypeId = Guid.NewGuid(),
                Levels = new[] { 100, 500, 1000 }
                    .Select(a => new Level { Amount = a, PromocodesPoolId = Guid.NewGuid() }).ToList()
            };
            store.Achievements.Add(achievement);
            foreach (var amount in new[] { 50, 120, 620, 1000 })
            {
                store.Balances.Add(new BonusBalance { ContactId = Guid.NewGuid(), TypeId = achievement.BonusTypeId, Amount = amount });
            }
            // The contact at index 2 (balance 620) starts out holding a level-100 code.
            store.GivePromocode(new Promocode
            {
                AchievementId = achievement.Id,
                ContactId = store.Balances[2].ContactId,
                PoolId = achievement.Levels[0].PromocodesPoolId
            });
            var checker = new AchievementProgressChecker(store, store, store, store);

            var topContactId = store.Balances[3].ContactId;
            checker.Run(topContactId);
            // Single expects exactly one code for this contact, so the direct run must have given
            // exactly one.
            var topCode = store.Promocodes.Single(p => p.ContactId == topContactId);
            Console.WriteLine($"Run(contactId): balance 1000 got level {LevelOf(achievement, topCode).Amount}, code {topCode.Code}");

            var job = new AchievementCheckJob(checker);
            var scheduler = new Scheduler.Scheduler(new UserConnection());
            scheduler.AddJob(job, Interval.FromSeconds(1));
            scheduler.Start();
            // Waits up to one minute for a finished scheduled run, then fails with a
            // TimeoutException.
            if (!job.HasRun.Wait(TimeSpan.FromMinutes(1)))
            {
                throw new TimeoutException("The scheduled job did not run.");
            }

            Console.WriteLine("After the scheduled Run():");
            foreach (var balance in store.Balances)
            {
                // ToList copies the matches before printing, since the job keeps being scheduled.
                foreach (var promocode in store.Promocodes.Where(p => p.ContactId == balance.ContactId).ToList())
                {
                    Console.WriteLine($"balance {balance.Amount}: level {LevelOf(achievement, promocode).Amount}, code {promocode.Code}");
                }
            }
        }

        private static Level LevelOf(Achievement achievement, Promocode promocode)
        {
            // Single throws if the code's pool belongs to no level, or to more than one.
            return achievement.Levels.Single(l => l.PromocodesPoolId == promocode.PoolId);
        }
    }
}

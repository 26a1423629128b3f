/*
 * These xUnit tests drive AchievementProgressChecker against the in-memory store, with that store
 * in every role. xUnit builds a new class instance per test, so each test starts with an empty
 * store and a fresh checker. The helpers add achievements with levels 100, 500 and 1000 and
 * contacts with a balance and an optional held code. LevelsHeld turns a contact's codes back into
 * level amounts through pool ids. The tests pin level thresholds, raising without lowering,
 * single-contact runs and the case with no active achievements.
 */
using System;
using System.Linq;
using Talneren.Example;
using Talneren.Loyalty.Achievements;
using Xunit;

namespace Talneren.Tests
{
    public class AchievementProgressCheckerTests
    {
        private readonly InMemoryLoyaltyStore _store = new InMemoryLoyaltyStore();
        private readonly AchievementProgressChecker _checker;

        public AchievementProgressCheckerTests()
        {
            _checker = new AchievementProgressChecker(_store, _store, _store, _store);
        }

        private Achievement AddAchievement()
        {
            var achievement = new Achievement
            {
                Id = Guid.NewGuid(),
                BonusTypeId = Guid.NewGuid(),
                Levels = new[] { 100, 500, 1000 }
                    .Select(a => new Level { Amount = a, PromocodesPoolId = Guid.NewGuid() }).ToList()
            };
            _store.Achievements.Add(achievement);
            return achievement;
        }

        /// <summary>
        /// heldLevel must be one of 100, 500 or 1000, or Single throws.
        /// </summary>
        private Guid AddContact(Achievement achievement, double balance, int? heldLevel = null)
        {
            var contactId = Guid.NewGuid();
            _store.Balances.Add(new BonusBalance { ContactId = contactId, TypeId = achievement.BonusTypeId, Amount = balance });
            if (heldLevel != null)
            {
                _store.GivePromocode(new Promocode
                {
                    AchievementId = achievement.Id,
                    ContactId = contactId,
                    PoolId = achievement.Levels.Single(l => l.Amount == heldLevel).PromocodesPoolId
                });
            }
            return contactId;
        }

        private int[] LevelsHeld(Achievement achievement, Guid contactId)
        {
            // Yields one entry per code, so an expected { 500 } means exactly one code, at level
            // 500.
            return _store.Promocodes.Where(p => p.ContactId == contactId && p.AchievementId == achievement.Id)
                .Select(p => achievement.Levels.Single(l => l.PromocodesPoolId == p.PoolId).Amount)
                .ToArray();
        }

        [Fact]
        public void Run_GivesNewCodesFromThePoolOfTheHighestLevelReached()
        {
            var achievement = AddAchievement();
            // No contact has a balance of this achievement's bonus type, so it must yield no
            // codes.
            var unreached = AddAchievement();
            // 99.9 sits just below the first threshold, 100 hits it exactly and counts as reached,
            // and 620 lies between 500 and 1000, so it expects 500.
            var belowFirst = AddContact(achievement, 99.9);
            var exactlyFirst = AddContact(achievement, 100);
            var between = AddContact(achievement, 620);

            _checker.Run();

            Assert.Empty(LevelsHeld(achievement, belowFirst));
            Assert.Equal(new[] { 100 }, LevelsHeld(achievement, exactlyFirst));
            Assert.Equal(new[] { 500 }, LevelsHeld(achievement, between));
            Assert.DoesNotContain(_store.Promocodes, p => p.AchievementId == unreached.Id);
            // Every code the run gave must have had its Code filled in.
            Assert.All(_store.Promocodes, p => Assert.NotNull(p.Code));
        }

        [Fact]
        public void Run_RaisesAHeldLowerCodeAndNeverLowersOne()
        {
            var achievement = AddAchievement();
            // A balance of 700 reaches 500, so the held level-100 code is expected to be moved up
            // rather than a second code added.
            var raised = AddContact(achievement, 700, heldLevel: 100);
            // A balance of 150 only reaches 100, yet the held level-1000 code must stay as it is.
            var kept = AddContact(achievement, 150, heldLevel: 1000);

            _checker.Run();

            Assert.Equal(new[] { 500 }, LevelsHeld(achievement, raised));
            Assert.Equal(new[] { 1000 }, LevelsHeld(achievement, kept));
        }

        [Fact]
        public void RunForContact_GivesAndRaisesOnlyThatContactsCodes()
        {
            var achievement = AddAchievement();
            var second = AddAchievement();
            var contactId = AddContact(achievement, 620);
            // The same contact also has 1000 on a second achievement while holding its level-100
            // code, and expects it raised to 1000.
            _store.Balances.Add(new BonusBalance { ContactId = contactId, TypeId = second.BonusTypeId, Amount = 1000 });
            _store.GivePromocode(new Promocode
            {
                AchievementId = second.Id,
                ContactId = contactId,
                PoolId = second.Levels[0].PromocodesPoolId
            });
            // This contact has the same balance but is not the one run, so it must get nothing.
            var other = AddContact(achievement, 620);

            _checker.Run(contactId);

            Assert.Equal(new[] { 500 }, LevelsHeld(achievement, contactId));
            Assert.Equal(new[] { 1000 }, LevelsHeld(second, contactId));
            Assert.Empty(LevelsHeld(achievement, other));
        }

        [Fact]
        public void NoActiveAchievements_NothingIsGivenOrRaised()
        {
            var achievement = AddAchievement();
            var holder = AddContact(achievement, 1000, heldLevel: 100);
            var newcomer = AddContact(achievement, 1000);
            // Clears only the achievements, so the balances and the held code stay in place.
            _store.Achievements.Clear();

            _checker.Run();
            _checker.Run(newcomer);

            Assert.Equal(new[] { 100 }, LevelsHeld(achievement, holder));
            Assert.Empty(LevelsHeld(achievement, newcomer));
        }
    }
}

/*
 * Checks that survival ranks and experience levels move up on their triggers and that each reward
 * is paid out once. Both tests start the core with the fuel, notification and rank services and
 * resolve the managers through DependencyInjector. Each then makes one change (an unlocked stage
 * followed by the server-applied event, or added experience) and reads the new rank or level and
 * the queued notification. Money is compared around two grants: the first pays and returns
 * non-null, the second returns null and leaves the totals unchanged.
 */
using DB.Meta.NonStatic;
using DI;
using GlobalEventSystem;
using SaveData;
using Utils.CustomEvents;
using Xunit;

namespace Tests
{
    // The survival ranks (RankManager): a rank is reached by the survival chapters unlocked, its reward granted once; a level
    // reached by experience likewise.
    public class RankTest : CoreTest
    {
        /// <summary>
        /// Adds the fuel service, the notification manager and RankManager to what StartCore
        /// builds, so that RankManager and the managers beside it can be resolved afterwards; each
        /// test calls this first.
        /// </summary>
        private static void StartWithRanks()
        {
            StartCore(k =>
            {
                Example.Scenes.Add<FuelService>(k);
                Example.Scenes.Add<GameNotifyManager>(k);
                Example.Scenes.Add<RankManager>(k);
            });
        }

        [Fact]
        public void ARankIsReachedByTheSurvivalChaptersUnlockedAndItsRewardIsGrantedOnce()
        {
            StartWithRanks();
            var ranks = DependencyInjector.Resolve<RankManager>();
            var money = DependencyInjector.Resolve<MoneyManager>();
            // A fresh core starts at rank 0, with rank 1 as the next one.
            Assert.Equal(0, ranks.currentRank.id);
            Assert.Equal(1, ranks.nextRank.id);

            // Stage 0 is recorded with unlock data 1 in the save data, and the event for server
            // data having been applied is raised after it; only then are the rank and its
            // notification read.
            DependencyInjector.Resolve<SaveDataProxy>().Get<UnlockedStagesSaveData>().AddUnlockedStage(0, StageUnlockData.Create(1));
            GlobalEventSystem<PlayerDataHasAppliedFromServerEvent>.Raise(new PlayerDataHasAppliedFromServerEvent());

            Assert.Equal(1, ranks.currentRank.id);
            Assert.Equal(2, ranks.nextRank.id);
            Assert.True(GameNotifyManager.instance.ContansEvent<GameEvent_RankUp>());
            // The totals are taken just before the grant, so the deltas show the rank 1 reward
            // alone: 1000 coins and 1 gold.
            int coins = money.totalMoney, gold = money.totalGold;
            Assert.NotNull(Command.PlayerUpRewardCommand.GrantRankReward(ranks.currentRank, out _));
            Assert.Equal(coins + 1000, money.totalMoney);
            Assert.Equal(gold + 1, money.totalGold);
            // A second grant for the same rank returns null, and the coins stay at coins + 1000.
            Assert.Null(Command.PlayerUpRewardCommand.GrantRankReward(ranks.currentRank, out _));
            Assert.Equal(coins + 1000, money.totalMoney);
        }

        [Fact]
        public void ALevelReachedByExperienceQueuesItsRewardThatGivesCoinsGoldItemsAndFullFuelOnce()
        {
            StartWithRanks();
            var player = DependencyInjector.Resolve<PlayerManager>();
            var money = DependencyInjector.Resolve<MoneyManager>();
            var fuel = DependencyInjector.Resolve<FuelService>();

            // 99 experience raises no level-up event; 250 more, 349 in all, brings the player to
            // level 3.
            player.AddExperience(99);
            Assert.False(GameNotifyManager.instance.ContansEvent<GameEvent_LevelUp>());
            player.AddExperience(250);
            Assert.Equal(3, player.GetCurrentLevel());
            Assert.True(GameNotifyManager.instance.ContansEvent<GameEvent_LevelUp>());

            // Fuel is lowered by 3 first, so isFuelFull after the grant shows that the reward
            // refilled it.
            fuel.ChangeFuel(-3);
            int coins = money.totalMoney, gold = money.totalGold;
            // The level 3 reward gives 3000 coins and 6 gold, and its granted items include
            // container_2.
            Assert.NotNull(Command.PlayerUpRewardCommand.GrantLevelReward(3, out var items));
            Assert.Equal(coins + 3000, money.totalMoney);
            Assert.Equal(gold + 6, money.totalGold);
            Assert.Contains(items, i => i.stringId == "container_2");
            Assert.True(fuel.isFuelFull);
            Assert.Null(Command.PlayerUpRewardCommand.GrantLevelReward(3, out _));
            Assert.Equal(coins + 3000, money.totalMoney);
        }
    }
}

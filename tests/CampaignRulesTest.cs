using System.Linq;
using Custom;
using DB;
using DB.Meta;
using DI;
using SaveData;
using UI.Helpers;
using UnityEngine;
using Xunit;

namespace Tests
{
    // The rules under the campaign screens, on the persistent core and the campaign managers of the Start scene.
    public class CampaignRulesTest : CoreTest
    {
        private readonly BaseModel m_model;
        private readonly SaveDataProxy m_saves;

        public CampaignRulesTest()
        {
            // The campaign managers go on the core's keep-alive object while it is still inactive,
            // so they wake in the same activation as the core managers.
            StartCore(keepAlive =>
            {
                Example.Scenes.Add<GameNotifyManager>(keepAlive);
                Example.Scenes.Add<ChapterManager>(keepAlive);
                Example.Scenes.Add<XRace>(keepAlive);
                Example.Scenes.Add<RandomRace>(keepAlive);
                Example.Scenes.Add<FreeRaceManager>(keepAlive);
                Example.Scenes.Add<DifficultyCompensatorProxy>(keepAlive);
            });
            // Resolved only after StartCore has built and activated the core.
            m_model = DependencyInjector.Resolve<BaseModel>();
            m_saves = DependencyInjector.Resolve<SaveDataProxy>();
        }

        private StageMetaMivatro[] Chain(int chainId)
        {
            // Sorted by order, so index 0 is the first stage a player can play.
            return StagesAvailability.GetChainStageList(m_model, chainId).OrderBy(s => s.order).ToArray();
        }

        [Fact]
        public void WinningAStageUnlocksTheNextOneOnlyAndTheLastCompletesTheChapter()
        {
            var chapters = DependencyInjector.Resolve<ChapterManager>();
            StageMetaMivatro[] stages = Chain(5000);
            // More than two stages, so that unlocking only the next stage can be told apart from
            // unlocking all of them.
            Assert.True(stages.Length > 2);
            Assert.False(stages[0].IsLocked());
            Assert.All(stages.Skip(1), s => Assert.True(s.IsLocked()));
            // The wrapper the screens use must report the same lock as the meta.
            Assert.True(new UI.Helpers.Wrappers.StageMetaWrapper(stages[1]).IsLocked());
            Assert.Equal(stages[0].id, chapters.GetFirstAvaliableStage(5000).id);

            chapters.CheatStageCompleteWithRewarding(5000, stages[0]);
            Assert.True(stages[0].IsCompleted());
            Assert.False(stages[1].IsLocked());
            Assert.All(stages.Skip(2), s => Assert.True(s.IsLocked()));
            Assert.False(chapters.IsChapterCompleted(5000, 5000));

            // The remaining stages are completed in order; after only the first one the chapter
            // was still not complete.
            foreach (StageMetaMivatro stage in stages.Skip(1)) chapters.CheatStageCompleteWithRewarding(5000, stage);
            Assert.True(chapters.IsChapterCompleted(5000, 5000));
            Assert.True(chapters.IsChapterCompletedAndRewardNotClaimed(5000, 5000));
            // Completing the chapter also posts a notification event.
            Assert.True(GameNotifyManager.instance.ContansEvent<GameEvent_ChapterComplete>());
        }

        [Fact]
        public void XRaceLossesSpendAttemptsThenLockTheStageAndAWinLocksTheNextOneByTimer()
        {
            var xRace = DependencyInjector.Resolve<XRace>();
            StageMetaMivatro[] stages = Chain(CampaignsIds.X_ID(1));
            int attempts = XRace.xRaceMaxAttempts;
            // More than one attempt, so a single loss can be seen to spend an attempt without
            // locking the stage.
            Assert.True(attempts > 1);
            Assert.Equal(attempts, xRace.GetAttemptsLeftForStage(stages[0]));

            xRace.ProcessRaceResult(stages[0], false);
            Assert.Equal(attempts - 1, xRace.GetAttemptsLeftForStage(stages[0]));
            // Attempts are counted per stage: a loss on the first stage leaves the second one's
            // count full.
            Assert.Equal(attempts, xRace.GetAttemptsLeftForStage(stages[1]));
            Assert.False(xRace.DoesLockTimerExist(stages[0].id));

            // The lock timer starts only when the attempts reach zero.
            for (int i = 1; i < attempts; i++) xRace.ProcessRaceResult(stages[0], false);
            Assert.Equal(0, xRace.GetAttemptsLeftForStage(stages[0]));
            Assert.True(xRace.DoesLockTimerExist(stages[0].id));
            // The timer is running and not longer than the global xRaceLockTime.
            Assert.InRange(xRace.GetLockTimerSecondsLeft(), 1, GlobalParamsLockTime());

            xRace.ProcessRaceResult(stages[0], true);
            // A win sets the timer lock on the following stage, not on the stage just won.
            Assert.True(xRace.IsStageInitiallyLocked(stages[1].id));
            Assert.False(xRace.IsStageInitiallyLocked(stages[0].id));
        }

        private static long GlobalParamsLockTime()
        {
            return DB.Globals.GlobalParams.instance.specialRacesParams.xRaceLockTime;
        }

        [Fact]
        public void RandomRacesAreGeneratedOnceACarIsOwnedWithRatingsAroundTheSectionsRating()
        {
            var randomRace = DependencyInjector.Resolve<RandomRace>();
            int section = randomRace.GetSectionsIds()[0];
            // No stages are generated while the player owns no car.
            Assert.Empty(randomRace.GetStages(section));

            m_saves.Get<PlayerCarsSaveData>().SetCarPurchased(2, true);

            var stages = randomRace.GetStages(section);
            int slots = RandomRaceStaticData.GetSlotsCount(section, m_model);
            Assert.True(slots > 0);
            Assert.Equal(slots, stages.Count);
            Assert.Equal(slots, randomRace.GetCurrentStagesCount(section));
            // Ratings centre on the greater of the best car's rating and the section's basic
            // rating, with the lower bound clamped at zero. Example: basic 100 and range -20..+30
            // give 80..130.
            int basic = System.Math.Max(RatingUtility.GetBestCarRating(), RandomRaceStaticData.GetBasicRatingForSection(section, m_model));
            Range range = RandomRaceStaticData.GetRatingRandomizerRange(section, m_model);
            Assert.All(stages, s => Assert.InRange(s.requiredRating, System.Math.Max(0, basic + range.min), basic + range.max));
            Assert.All(stages, s => Assert.Equal(section, randomRace.GetSectionIdOfStage(s.id)));
            Assert.Equal(0, randomRace.GetCompletedStagesCount(section));
        }

        // A saved stage that the table no longer holds (the server's save, from another table) is left out when the save is applied.
        [Fact]
        public void ARandomStageMissingFromTheTableIsLeftOutWhenTheSaveIsApplied()
        {
            var randomRace = DependencyInjector.Resolve<RandomRace>();
            int section = randomRace.GetSectionsIds()[0];
            m_saves.Get<PlayerCarsSaveData>().SetCarPurchased(2, true);
            int slots = randomRace.GetStages(section).Count;
            // Counts are taken after generation and before the save is changed.
            int fresh = randomRace.GetNewStagesCount();

            // One saved stage of this section now points at an id that no table row has.
            m_saves.Get<RandomRacesSaveData>().curStages.Find(s => s.sectionId == section).stageId = 999999;
            // Raising this event applies the saves again, as after a server load.
            GlobalEventSystem.GlobalEventSystem<Utils.CustomEvents.PlayerDataHasAppliedFromServerEvent>.Raise(new Utils.CustomEvents.PlayerDataHasAppliedFromServerEvent());

            Assert.Equal(slots - 1, randomRace.GetStages(section).Count);
            // The dropped stage was also counted as new, so the new count falls by one too.
            Assert.Equal(fresh - 1, randomRace.GetNewStagesCount());
        }

        [Fact]
        public void AFreeRaceThatCostsIsLockedUntilBoughtAndStaysBought()
        {
            FreeRaceInfo race = FreeRaceManager.GetFreeRaceInfos()[0];
            // A race starts unlocked only when it is free.
            Assert.Equal(race.raceMeta.costType == CostType.Free, !race.IsLocked());
            // The lock follows the meta's cost type as it is now, so changing it here locks the
            // race.
            race.raceMeta.costType = CostType.Soft;
            Assert.True(race.IsLocked());

            FreeRaceManager.Purchase(race);
            Assert.False(race.IsLocked());
            // The purchase is kept in the save under the race's order.
            Assert.True(m_saves.Get<FreeRaceSaveData>().GetPrefs(race.order).isPurchased);
        }

        [Fact]
        public void RepeatedLossesLowerTheDifficultyDownToItsFloorAndAWinResetsIt()
        {
            DifficultyCompensator compensator = Object.FindObjectOfType<DifficultyCompensatorProxy>().compensator;
            CompensatorCoeffMetaMivatro meta = m_model.QueryAll<CompensatorCoeffMetaMivatro>().Find(c => c.stageType == StageType.Race);
            Assert.Equal(0f, compensator.GetCoeffValue(StageType.Race));

            compensator.Fail(StageType.Race);
            // Each loss lowers the coefficient by subValueStep; twenty more losses are taken as
            // enough to reach the floor, minValue.
            Assert.Equal(meta.constraints.subValueStep, compensator.GetCoeffValue(StageType.Race));
            for (int i = 0; i < 20; i++) compensator.Fail(StageType.Race);
            Assert.Equal(meta.constraints.minValue, compensator.GetCoeffValue(StageType.Race));

            int restarts = DifficultyCompensator.settings.numRestartsEqalsFail;
            compensator.Win(StageType.Race);
            Assert.Equal(0f, compensator.GetCoeffValue(StageType.Race));
            // One restart fewer than numRestartsEqalsFail leaves the coefficient untouched; the
            // next restart counts as one loss.
            for (int i = 0; i < restarts - 1; i++) compensator.Restart(StageType.Race);
            Assert.Equal(0f, compensator.GetCoeffValue(StageType.Race));
            compensator.Restart(StageType.Race);
            Assert.Equal(meta.constraints.subValueStep, compensator.GetCoeffValue(StageType.Race));
        }
    }
}

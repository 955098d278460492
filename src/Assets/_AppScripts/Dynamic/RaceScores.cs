/*
 * Collects the player's in-race statistics from global events and, after the race, turns the
 * result into coins, gold, experience, VIP score and inventory items recorded on a RaceSummary.
 * OnStart listens only for RaceStartedEvent; the first start creates a fresh summary, stops
 * listening for starts and subscribes to damage, nitro, trick and drift events until
 * RaceEndedEvent unsubscribes them. Update keeps the summary's top speed during the race.
 * AddDropBonusesAndUnlockStagesIfPossible is the settlement step: it commits statistics and
 * computes base rewards, PresentCoinsReward adds bonuses scaled from the fixed coin reward, and
 * the Set methods credit each currency.
 */
using System.Collections.Generic;
using Custom;
using DB;
using DB.Globals;
using DB.Meta;
using DI;
using DynamicModels.Data;
using Prefs;
using SaveData;
using UnityEngine;
using Utils.CustomEvents;

namespace DynamicModels
{
	public class RaceScores : DynamicModel
	{
		/// <summary>
		/// Running totals that the event handlers fill and PresentCoinsReward converts into coin
		/// bonuses.
		/// </summary>
		internal class Stat
		{
			public float driftSeconds;
			public bool carWasDamaged;
			public float usedNitroPoints;
			public List<OvertakeComboReward> comboRewardStat = new List<OvertakeComboReward>();

            /// <summary>
            /// Buckets tricks by combo multiplier: e.g. three tricks at combo 1 and one at combo 2
            /// yield two entries, {1, 3} and {2, 1}.
            /// </summary>
            public void AddComboTrick(int comboMultiplier)
            {
                var found = comboRewardStat.Find(x => x.comboMultiplier == comboMultiplier);
                if (found == null)
                {
                    found = new OvertakeComboReward {comboMultiplier = comboMultiplier};
                    comboRewardStat.Add(found);
                }
                found.tricksCount++;    
            }
        }

		internal class OvertakeComboReward
		{
			public int comboMultiplier;
			public int tricksCount;
		}

		private RaceTimer m_timer;
		private bool m_enabled = true;
		private Stat m_stat = new Stat();
		
		public RaceSummary raceSummary { get; private set; }

		/// <summary>
		/// Rounding steps for coin bonuses and experience; OnStart replaces these defaults with the
		/// values from GlobalParams finishScores.
		/// </summary>
		private static int s_roundRewardUpTo = 10;
		private static int s_roundExpUpTo = 5;

		public override void OnStart(StartMode startMode)
		{
			GlobalEventSystem.GlobalEventSystem<RaceStartedEvent>.EventHappened += OnRaceStartedEvent;

			s_roundExpUpTo = GlobalParams.instance.finishScores.roundExpUpTo;
			s_roundRewardUpTo = GlobalParams.instance.finishScores.roundRewardUpTo;
		}

		public override void OnDestroy()
		{
			m_timer = null;
		}

		private void OnRaceStartedEvent(RaceStartedEvent e)
		{
			raceSummary = new RaceSummary();
			RaceSummary.current = raceSummary;
			raceSummary.stageId = RaceContextData.lastStage.id;
			// True if any booster was active when the race started.
			raceSummary.usedBoosters = RaceGameCtx.instance.boostersManager.activeBoosters.Count > 0;
			
			// StartTimerUnlimited depends on this, so it can only be used after a race has
			// started.
			m_timer = DynamicModelManager.Get<RaceTimer>();

			// Unsubscribing here means only the first RaceStartedEvent after OnStart creates a
			// summary and subscribes the race handlers.
			GlobalEventSystem.GlobalEventSystem<RaceStartedEvent>.EventHappened -= OnRaceStartedEvent;

			GlobalEventSystem.GlobalEventSystem<RaceEndedEvent>.EventHappened += OnRaceEndedEvent;
			GlobalEventSystem.GlobalEventSystem<PlayerCarBurnedNitroEvent>.EventHappened += OnPlayerCarNitroBurned;
			GlobalEventSystem.GlobalEventSystem<PlayerCarDamagedEvent>.EventHappened += OnPlayerCarDamaged;
			GlobalEventSystem.GlobalEventSystem<PlayerCarTrickCompletedEvent>.EventHappened += OnTrickCompleted;
			GlobalEventSystem.GlobalEventSystem<PlayerCarDriftTrickEvent>.EventHappened += OnPlayerCarDriftTrick;
		}

		private void OnRaceEndedEvent(RaceEndedEvent obj)
		{
			GlobalEventSystem.GlobalEventSystem<RaceEndedEvent>.EventHappened -= OnRaceEndedEvent;
			GlobalEventSystem.GlobalEventSystem<PlayerCarDamagedEvent>.EventHappened -= OnPlayerCarDamaged;
			GlobalEventSystem.GlobalEventSystem<PlayerCarTrickCompletedEvent>.EventHappened -= OnTrickCompleted;
			GlobalEventSystem.GlobalEventSystem<PlayerCarDriftTrickEvent>.EventHappened -= OnPlayerCarDriftTrick;
			GlobalEventSystem.GlobalEventSystem<PlayerCarBurnedNitroEvent>.EventHappened -= OnPlayerCarNitroBurned;
		}

		public void StartTimerUnlimited()
		{
			m_timer.StartInifinityTime();
		}

		private void OnPlayerCarDamaged(PlayerCarDamagedEvent ev)
		{
			// Damage counts only when the race enables damage scoring; once recorded it zeroes the
			// clean-ride bonus.
			if (!m_enabled || !RaceGameCtx.instance.HasFlag(RaceGameCtx.Option.CarDamageScores))
			{
				return;
			}
			m_stat.carWasDamaged = true;
		}

		private void OnPlayerCarNitroBurned(PlayerCarBurnedNitroEvent ev)
		{
			if (!m_enabled)
			{
				return;
			}
			m_stat.usedNitroPoints += ev.burnedNitro;
		}

		private void OnPlayerCarDriftTrick(PlayerCarDriftTrickEvent ev)
		{
			if (!m_enabled || !RaceGameCtx.instance.HasFlag(RaceGameCtx.Option.DriftScores))
			{
				return;
			}
			// Summed per frame, so driftSeconds ends up as the total drift time of the race.
			m_stat.driftSeconds += ev.data.currentFrameDriftTime;
		}

		private void OnTrickCompleted(PlayerCarTrickCompletedEvent ev)
		{
			if (!m_enabled)
			{
				return;
			}

			// Only side-close tricks are scored, each gated by its own drift or no-drift option;
			// comboCount becomes the bucket key in AddComboTrick.
			if (ev.info.type == TrickDetector.TrickType.SideClose)
			{
                if (ev.info.isDrift)
                {
                    if (!RaceGameCtx.instance.HasFlag(RaceGameCtx.Option.Trick_SideCloseDriftScores))
                    {
                        return;
                    }
                }
                else if (!RaceGameCtx.instance.HasFlag(RaceGameCtx.Option.Trick_SideCloseNoDriftScores))
                {
                    return;
                }

				m_stat.AddComboTrick(ev.info.comboCount);
            }
        }

		public override void Update(float dt)
		{
			base.Update(dt);

			UpdateMaxSpeed();
		}

		private void UpdateMaxSpeed()
		{
			if (raceSummary != null && RaceGameCtx.instance != null)
			{
				// Running maximum of the player's speed, sampled each update once a summary
				// exists.
				raceSummary.maxSpeedKph = Mathf.Max(raceSummary.maxSpeedKph, RaceGameCtx.instance.playerCar.baseCar.curSpeedKPH);
			}
		}

		public void AddDropBonusesAndUnlockStagesIfPossible()
		{
			if (RaceContextData.lastStage == null)
			{
				return;
			}

			int raceId = RaceContextData.lastStage.id;

			XRace xRace = DI.DependencyInjector.Resolve<XRace>();
			var raceScores = DynamicModelManager.Get<RaceScores>();

			bool raceIsSuccessful = raceSummary.isCompletionSuccessful;
			bool forceExit = raceSummary.forceExit;

			// Force exit counts as Left, otherwise Win or Lose; the result is committed before
			// successful tries are counted, so a first win reads 1 below.
			Statistics.StageResultType raceResultType = forceExit ? Statistics.StageResultType.Left :
				raceIsSuccessful ? Statistics.StageResultType.Win : Statistics.StageResultType.Lose;
			Statistics.CommitRaceResult(raceId, raceResultType);

			// A forced exit reports failure to XRace and grants no rewards at all.
			if (forceExit)
			{
				xRace.ProcessRaceResult(RaceContextData.lastStage, false);
				return;
			}

			int raceSuccessfulAttempts = Statistics.GetNumberOfStageSuccessfullTries(raceId);
			bool isFirstTimeSuccess = raceIsSuccessful && raceSuccessfulAttempts == 1;

			xRace.ProcessRaceResult(RaceContextData.lastStage, raceIsSuccessful);

			List<InventoryItem> itemsToAddToInventory = new List<InventoryItem>();
			bool isFreeRace = RaceContextData.IsFreeRace();
			var reward = RewardManager.GetRewardByResult(raceIsSuccessful, RaceContextData.lastRaceType, isFirstTimeSuccess, RaceContextData.lastCampaignId);
			int fixedCoinsReward = reward.actualCoins;

			// Free races add gacha items by chapter order and checkpoints and merge their
			// experience and gold into the base reward; their coins raise fixedCoinsReward, which
			// later scales every bonus. E.g. base coins 100 and free-race coins 50 give
			// fixedCoinsReward 150, raceBonusValue 100 and checkpointsReachedValue 50.
			if (isFreeRace)
			{
				int chapterOrder = RaceContextData.lastStage.order;
				int checkpoints = raceScores.raceSummary.checkpointsReachedCount;
				itemsToAddToInventory.AddRange(FreeRaceManager.GetGachaRewards(chapterOrder, checkpoints));

				var freeRaceReward = RewardManager.GetFreeRaceRewardByResult(raceIsSuccessful, isFirstTimeSuccess, chapterOrder, checkpoints);
				FreeRaceManager.SaveResult(chapterOrder, checkpoints);
				raceScores.raceSummary.checkpointsReachedValue = freeRaceReward.actualCoins;

				reward.SetExperience(reward.dropExperience.amount + freeRaceReward.dropExperience.amount);
				reward.SetGold(reward.dropGold.amount + freeRaceReward.dropGold.amount);
				fixedCoinsReward += freeRaceReward.actualCoins;
			}

			if (reward.actualExperience > 0)
			{
				var pm = DI.DependencyInjector.Resolve<PlayerManager>();
				// Experience is credited only when positive, after rounding by CeilingExperience.
				raceScores.raceSummary.experienceReward = CeilingExperience(reward.actualExperience);
				pm.AddExperience(raceScores.raceSummary.experienceReward);
			}
			
			raceScores.raceSummary.goldReward = reward.actualGold;
			SetRewardMoneyGold(reward.actualGold);

			raceScores.raceSummary.raceBonusValue = reward.actualCoins;

			// Must run before the VIP step below, because it fills driftVIPBonusScore and
			// specRaceWinVIPBonus, which CalcAndAddRewardVIPScoreToPlayer sums.
			PresentCoinsReward(raceScores, fixedCoinsReward);
			
			raceScores.raceSummary.vipScore = reward.vipScore;
			
			CalcAndAddRewardVIPScoreToPlayer(raceScores.raceSummary);
			ChapterManager.UpdateFinishRank(raceSummary.finishRank, raceId);
			
			// Stage-win bookkeeping, ad processing and the reward's gacha items happen only on
			// success.
			if (raceIsSuccessful)
			{
				ChapterManager.instance.OnWinStage(RaceContextData.lastCampaignId, RaceContextData.lastStage.id);
				DependencyInjector.Resolve<Ads.AdsManager>().ProcessRaceWin();

				var gachaItems = reward.GetInventoryItems(false);
				if (gachaItems != null)
				{
					itemsToAddToInventory.AddRange(gachaItems);
				}
			}

			// Free-race items are added whether or not the race succeeded.
			SetRewardGacha(itemsToAddToInventory);
		}

		public static int CeilingExperience(int exp)
		{
			// Steps of 1 or less return exp unchanged; otherwise CeilingToNearestX applies the
			// configured step.
			if (s_roundExpUpTo <= 1)
			{
				return exp;
			}
			return GenericMathUtils.CeilingToNearestX(exp, s_roundExpUpTo);
		}

		private static void CalcAndAddRewardVIPScoreToPlayer(RaceSummary raceSummary)
		{
			// The total is the drift VIP bonus, plus vipScore only when positive, plus any
			// special-race bonus; e.g. 3, 5 and 2 give 10, while a vipScore of -4 would add
			// nothing.
			raceSummary.totalVIPScoreReward = raceSummary.driftVIPBonusScore;

			if (raceSummary.vipScore > 0)
			{
				raceSummary.totalVIPScoreReward += raceSummary.vipScore;
			}

			if (raceSummary.specRaceWinVIPBonus != null)
			{
				raceSummary.totalVIPScoreReward += raceSummary.specRaceWinVIPBonus.vipScore;
			}

			VIPService vipService = DI.DependencyInjector.Resolve<VIPService>();
			vipService.vipScore += raceSummary.totalVIPScoreReward;
		}
		
		public void SetRewardMoneyCoins(int value)
		{
			var moneyManager = DI.DependencyInjector.Resolve<MoneyManager>();

			raceSummary.totalCoinsReward = value;
			moneyManager.AddMoney(raceSummary.totalCoinsReward);
		}

		public void SetRewardMoneyGold(int value)
		{
			var moneyManager = DI.DependencyInjector.Resolve<MoneyManager>();

			raceSummary.goldReward = value;
			moneyManager.AddGold(raceSummary.goldReward);
		}

		public void SetRewardGacha(List<InventoryItem> inventoryItems)
		{
			if (inventoryItems != null)
			{
				// Duplicates are merged first, so the summary and the inventory both receive the
				// combined list.
				GeneratedLoot.CombineSameItems(inventoryItems);

				raceSummary.inventoryItems = inventoryItems;

				Inventory.instance.AddItems(inventoryItems);
			}
		}

		// Bonus calculations
		private void PresentCoinsReward(RaceScores scores, int fixedCoinsReward)
		{
			bool isFreeRace = RaceContextData.IsFreeRace();

			scores.raceSummary.totalCoinsReward = 0;

			// Free races scale every bonus by a configured percentage; other races use 1.
			float freeRacePercentage = isFreeRace ? GlobalParams.instance.freeRaceParams.coinsPercentage : 1.0f;
			float overtakesPercentage = GlobalParams.instance.coins.overtakePercentage;
			float overtakeMoney = 0;

			for (int i = 0; i < scores.m_stat.comboRewardStat.Count; i++)
			{
				OvertakeComboReward reward = scores.m_stat.comboRewardStat[i];

				float moneyReward = 0;

				// Combo 1 sets the plain overtake values; every higher combo counts at a flat
				// double rate and accumulates into the X2 fields. E.g. 4 overtakes at percentage
				// 0.05 with fixed reward 200 give 40 before rounding by s_roundRewardUpTo.
				if (reward.comboMultiplier == 1)
				{
					scores.raceSummary.overtakesCount = reward.tricksCount;
					moneyReward = reward.tricksCount * overtakesPercentage * fixedCoinsReward * freeRacePercentage;
					moneyReward = GenericMathUtils.CeilingToNearestX(moneyReward, s_roundRewardUpTo);
					scores.raceSummary.overtakesValue = Mathf.RoundToInt(moneyReward);
				}
				else
				{
					scores.raceSummary.overtakesX2Count += reward.tricksCount;
					moneyReward = reward.tricksCount * 2 * overtakesPercentage * fixedCoinsReward * freeRacePercentage;
					moneyReward = GenericMathUtils.CeilingToNearestX(moneyReward, s_roundRewardUpTo);
					scores.raceSummary.overtakesX2Value += Mathf.RoundToInt(moneyReward);
				}

				overtakeMoney += moneyReward;
			}

			float driftPercentage = GlobalParams.instance.coins.driftPercentage;
			int driftMoney = Mathf.RoundToInt(scores.m_stat.driftSeconds * fixedCoinsReward * driftPercentage * freeRacePercentage);
			driftMoney = GenericMathUtils.CeilingToNearestX(driftMoney, s_roundRewardUpTo);
			scores.raceSummary.driftBonusValue = driftMoney;
			scores.raceSummary.driftBonusSeconds = Mathf.RoundToInt(scores.m_stat.driftSeconds);

			// The VIP drift and special-race bonuses are assigned only for a completed race or a
			// free race.
			if (raceSummary.isCompletionSuccessful || isFreeRace)
			{
				scores.raceSummary.driftVIPBonusScore = VIPService.GetDriftVIPScoreBonus(scores.raceSummary.driftBonusSeconds,
						out scores.raceSummary.driftVIPBonusTargetSeconds);

				var specRaceVIPReward = VIPService.GetVIPScoreForSpecailStageWin(RaceContextData.lastRaceType);
				if (specRaceVIPReward != null && specRaceVIPReward.IsCanBeGrantedNow())
				{
					scores.raceSummary.specRaceWinVIPBonus = specRaceVIPReward;
				}
			}

			float cleanPercentage = GlobalParams.instance.coins.cleanRidePercentage;
			// Any recorded damage makes the clean-ride bonus 0.
			int cleanMoney = Mathf.RoundToInt(scores.m_stat.carWasDamaged ? 0 : (cleanPercentage * fixedCoinsReward * freeRacePercentage));
			cleanMoney = GenericMathUtils.CeilingToNearestX(cleanMoney, s_roundRewardUpTo);
			scores.raceSummary.cleanBonusValue = cleanMoney;

			float nitroPercentage = GlobalParams.instance.coins.nitroPercentage;
			int nitroMoney = Mathf.RoundToInt(scores.m_stat.usedNitroPoints * nitroPercentage * fixedCoinsReward * freeRacePercentage);
			nitroMoney = GenericMathUtils.CeilingToNearestX(nitroMoney, s_roundRewardUpTo);
			scores.raceSummary.nitroBonusValue = nitroMoney;

			int prizePerPoint = GlobalParams.instance.general.prizeForRacePoint;
			// Race points pay only on successful completion.
			int racePointsMoney = scores.raceSummary.isCompletionSuccessful ? scores.raceSummary.racePointsGathered * prizePerPoint : 0;
			racePointsMoney = GenericMathUtils.CeilingToNearestX(racePointsMoney, s_roundRewardUpTo);
			scores.raceSummary.racePointsValue = racePointsMoney;

			int totalReward = Mathf.RoundToInt(overtakeMoney + driftMoney + cleanMoney + nitroMoney + racePointsMoney + fixedCoinsReward);

			// The VIP cash bonus is computed on the summed total, then added to it.
			scores.raceSummary.vipAdditionalCashBonus = VIPService.GetCurrentCashWinBonus(totalReward);
			totalReward += scores.raceSummary.vipAdditionalCashBonus;

			// Failed non-free races discard every bonus and pay only the fixed reward plus the VIP
			// cash bonus on that amount; zeroing driftVIPBonusScore here also removes it from the
			// VIP total computed afterwards.
			if (!scores.raceSummary.isCompletionSuccessful && !isFreeRace)
			// if race is not successful -> not worry about calculations, just reset reward
			{
				totalReward = fixedCoinsReward;
				totalReward += VIPService.GetCurrentCashWinBonus(fixedCoinsReward);
				scores.raceSummary.overtakesValue = 0;
				scores.raceSummary.overtakesX2Value = 0;
				scores.raceSummary.driftBonusValue = 0;
				scores.raceSummary.cleanBonusValue = 0;
				scores.raceSummary.nitroBonusValue = 0;
				scores.raceSummary.vipAdditionalCashBonus = 0;
				scores.raceSummary.driftVIPBonusScore = 0;
				scores.raceSummary.raceBonusValue = fixedCoinsReward; //reset for cases when we win after event race
			}

			SetRewardMoneyCoins(totalReward);
		}
	}
}

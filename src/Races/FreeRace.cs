/*
 * Runs a checkpoint-by-checkpoint timed free ride with a ghost of the best earlier run. Each
 * checkpoint passed in order bumps lastCheckPointNumber and swaps the running time limit for that
 * checkpoint's own limit. When time runs out, the player's car is forced to brake. The player's
 * run is recorded from spawn and saved as the new best ghost in OnEnd if it went farther or
 * finished faster. A saved ghost is replayed on each fixed update, offset by the floating origin.
 * Players can buy a fresh time limit with gold at a price that doubles with each purchase.
 */
using System;
using System.Collections.Generic;
using DB.Enums;
using DB.Globals;
using DB.Meta;
using DB.Meta.SmallSerializables;
using DI;
using DynamicModels;
using UnityEngine;
using Utils;

namespace Races
{
	public sealed class FreeRace : TimeLimitedRace
	{
		public const string GHOST_RECORD_BASE_NAME = "FreeRace";

		/// <summary>
		/// Assigned in OnInit, so it points at the FreeRace initialised most recently.
		/// </summary>
		public static FreeRace instance;

		/// <summary>
		/// Counts checkpoints passed in order, starting at 0 in OnStart. It is also the index into
		/// checkPoints for the limit that currently applies.
		/// </summary>
		public int lastCheckPointNumber { get; private set; }
		public float playerTime { get; private set; }

		/// <summary>
		/// Counts gold purchases that succeeded. GetPriceForNextBuyTime uses it as the shift
		/// amount.
		/// </summary>
		public int buyTimeAttempts { get; private set; }

		public int nextCheckPointNumber
		{
			get { return lastCheckPointNumber + 1; }
		}

		/// <summary>
		/// Looked up by stage order. It supplies checkpoints, finish distance and reward flags.
		/// m_freeRaceInfo, taken from RaceContextData, keys the ghost files and analytics instead.
		/// </summary>
		private static FreeRaceInfo s_freeRaceInfo;
		/// <summary>
		/// Receives the new checkpoint count and whether that checkpoint grants a time reward. It
		/// is not raised for the finishing checkpoint.
		/// </summary>
		public Action<int, bool> CheckPointReachedEvent;
		public event Action<float, float> TimeChangedEvent;

		private RaceScores m_raceScores;

		private float m_endRaceDelay = 3f;
		private float m_brakeWithoutFuel = 0.5f;

		//ghost
		private GhostRecorder m_ghostRecorder;

		private GhostData m_ghostData;
		private Vector3 m_floatingOffset = Vector3.zero;
		private BaseCar m_ghostCar;
		/// <summary>
		/// -1 is a sentinel meaning "not yet set" for both times. UpdateGhost fills them on first
		/// use, and OnInit resets them after base init.
		/// </summary>
		private float m_startTime = 0;
		private float m_endRecordTime = 0;
		private float m_maxTime = 0;
		private bool m_recordGhost = true;
		private bool m_showGhost = true;
		private bool m_ghostEnable = false;
		private bool m_isRaceCompleted = false;
		/// <summary>
		/// Seconds the recorder keeps sampling after the race completes.
		/// </summary>
		private float m_finishTime = 1f;

		private FreeRaceInfo m_freeRaceInfo;

		public override RaceCarControlType endRacePlayerCarControlType
		{
			get { return RaceCarControlType.BrakeAndTurnOffControl; }
		}

		protected override float endRaceDelay
		{
			get { return m_endRaceDelay; }
		}


		public FreeRace(RaceManager raceManager, StageMetaMivatro stageMeta) :
			base(raceManager, stageMeta)
		{
		}
		
		public override void OnInit(StageMetaMivatro stageMeta)
		{
			instance = this;
			m_raceScores = DynamicModelManager.Get<RaceScores>();
			// Must be set before checkpoints are built, because CreateCheckPoints reads it.
			s_freeRaceInfo = FreeRaceManager.GetFreeRaceInfo(stageMeta.order);

			m_endRaceDelay = GlobalParams.instance.freeRaceParams.endRaceDelay;
			m_brakeWithoutFuel = GlobalParams.instance.freeRaceParams.brakeWithoutFuel;
			m_recordGhost = GlobalParams.instance.freeRaceParams.ghostRecordingEnabled;
			m_showGhost = FreeRaceManager.showGhost;
			m_freeRaceInfo = RaceContextData.freeRaceInfo;

			base.OnInit(stageMeta);

			m_isRaceCompleted = false;
			m_startTime = -1;
			m_endRecordTime = -1;
		}

		protected override void OnSpawnPlayer()
		{
			// Recording starts at spawn, before any stored ghost is loaded, so the player's run is
			// captured even when no ghost exists.
			if (m_recordGhost)
			{
				m_ghostRecorder = new GhostRecorder();
				m_ghostRecorder.SetRecordSource(m_playerCar.baseCar);
				m_ghostRecorder.Record();
			}

			LoadGhostData();

			if (m_showGhost)
			{
				SpawnGhostCar();
			}
		}

		public override List<CheckPointInfo> CreateCheckPoints()
		{
			return s_freeRaceInfo.GetCheckPoints();
		}

		public override void OnStart()
		{
			base.OnStart();

			lastCheckPointNumber = 0;
			// Overrides the stage-wide limit that base.OnStart set with the first checkpoint's
			// limit (checkPoints[0]).
			UpdateTimeLimit();
		}

		public override void OnEnd()
		{
			base.OnEnd();
			m_isRaceCompleted = true;
			// Fetched lazily here and in OnCheckpointCarReached in case OnInit's lookup returned
			// null.
			m_raceScores = m_raceScores ?? DynamicModelManager.Get<RaceScores>();

			if (m_raceScores != null)
			{
				m_raceScores.raceSummary.checkpointsReachedCount = lastCheckPointNumber;
			}

			if (m_recordGhost)
			{
				m_ghostRecorder.Stop();

				var raceInfo = raceManager.GetRaceInfo(m_playerCar.racerCar);
				var distance = (int)raceInfo.distanceFromStart;
				var time = raceInfo.currentRaceTime ?? 0.0f;

				// A run is saved if no valid ghost is loaded, it reached farther, or it finished
				// unfailed faster. For example, an old ghost at distance 1200 is replaced by a run
				// reaching 1500 even if that run failed.
				if (m_ghostData == null || distance > m_ghostData.distance ||
				    (!raceInfo.failed && raceInfo.finished && time < m_ghostData.raceTime))
				{
					// Race time is truncated to whole seconds when saved, and later comparisons
					// use that stored value.
					m_ghostRecorder.GetRecordedData().SaveBest(distance, (int)time, GHOST_RECORD_BASE_NAME,
						m_freeRaceInfo.order, RaceType.FreeRace);
				}
			}

			PelvaLixAnalyticsEventHandler.OnFreeRaceEnd(m_freeRaceInfo.stringId, buyTimeAttempts, m_raceScores.raceSummary.isCompletionSuccessful);
		}

		public override void OnCheckpointCarReached(RacerCarRaceInfo raceInfo)
		{
			// Only the next checkpoint in sequence counts. With lastCheckPointNumber 2, a car
			// reporting index 2 advances it to 3, while repeats or skips are ignored.
			if (raceInfo.lastPassedCheckpointIndex == lastCheckPointNumber)
			{
				lastCheckPointNumber++;

				m_raceScores = m_raceScores ?? DynamicModelManager.Get<RaceScores>();
				m_raceScores.raceSummary.isCompletionSuccessful = false;

				if (raceInfo.finished)
				{
					m_raceScores.raceSummary.isCompletionSuccessful = true;
					m_raceScores.raceSummary.finishRank = 1;

					EndRaceForOneCar(raceInfo.racerCar);
				}
				else
				{
					// Loads the time limit of the segment that has just begun, e.g. checkPoints[3]
					// after the third checkpoint.
					UpdateTimeLimit();
					var isTimeReward = s_freeRaceInfo.IsCheckpointRewarded(lastCheckPointNumber);
					CheckPointReachedEvent?.Invoke(lastCheckPointNumber, isTimeReward);
				}
			}
		}

		protected override StartPosition[] GetRivalsStartPositions()
		{
			return m_startPositionGenerator.GenerateRivalsStartPositions(
				m_ctx.stageMeta.GetRivalsCount());
		}

		void UpdateTimeLimit()
		{
			// Past the last checkpoint there is no entry, so the current limit stays as it is.
			if (lastCheckPointNumber < checkPoints.Count)
			{
				var newTimeLimit = checkPoints[lastCheckPointNumber].timeLimit;
				SetTimeLimit(newTimeLimit);
			}
		}

		public override void OnUpdate()
		{
			base.OnUpdate();

			playerTime = GetPlayerTime();
			TimeChangedEvent?.Invoke(playerTime, timeLimit);
		}


		public override void OnFixedUpdate()
		{
			base.OnFixedUpdate();

			UpdateGhost();
		}

		public override void PlayerCarControlModify(ref PelvaLix.InputControl.IControlScheme controlScheme, ref float steering,
			ref float acceleration, ref float brake, ref float handbrake, ref bool activateNitro)
		{
			base.PlayerCarControlModify(ref controlScheme, ref steering, ref acceleration, ref brake, ref handbrake, ref activateNitro);

			// With no time left, throttle and nitro are cut and a fixed brake is applied, so the
			// car coasts to a stop instead of the race ending at once.
			if (isTimeOver)
			{
				acceleration = 0;
				activateNitro = false;
				brake = m_brakeWithoutFuel;
			}
		}

		public float GetDistanceToNextCheckpoint()
		{
			// Example: ratio 0.25 and finishDistance 4000 put the next checkpoint at 1000. A
			// player at 700 gets 300, and the result goes negative once that point is passed.
			if (nextCheckPointNumber <= checkPoints.Count)
			{
				var maxDistance = s_freeRaceInfo.finishDistance;
				var distanceRatio = checkPoints[nextCheckPointNumber - 1].distanceRatio;
				var nextCheckpointDistance = distanceRatio * maxDistance;
				var playerDistance = m_playerCar.baseCar.positionOnTrack.distanceFromStart;
				var res = nextCheckpointDistance - playerDistance;
				return res;
			}

			return 0.0f;
		}

		void UpdateGhost()
		{
			if (!m_recordGhost && !m_showGhost)
			{
				return;
			}

			m_floatingOffset = FloatingOrigin.floatingOffset;
			var time = Time.time;
			if (m_recordGhost)
			{
				// After completion, sampling goes on until m_finishTime seconds past the first
				// fixed update that saw the race completed.
				if (m_isRaceCompleted)
				{
					if (m_endRecordTime < 0)
					{
						m_endRecordTime = time + m_finishTime;
					}

					if (m_endRecordTime > time)
					{
						m_ghostRecorder.FixedUpdate(m_floatingOffset);
					}
				}
				else
				{
					m_ghostRecorder.FixedUpdate(m_floatingOffset);
				}
			}

			if (m_showGhost)
			{
				// The first call only records the playback start time. Ghost time is measured from
				// this moment, not from the race start.
				if (m_startTime < 0)
				{
					m_startTime = time;
					m_ghostEnable = false;
					return;
				}

				// Playback waits until both the ghost car and its data exist. LoadGhostData may
				// have left the data null, in which case playback never starts.
				if (!m_ghostEnable)
				{
					if (m_ghostCar != null && m_ghostData != null)
					{
						m_ghostEnable = true;
					}

					return;
				}

				time -= m_startTime;
				PlaybackGhost(time, m_floatingOffset);
			}
		}

		void PlaybackGhost(float time, Vector3 offsetPosition)
		{
			if (m_ghostData != null)
			{
				m_ghostData.PlaybackRaceCar(time, m_ghostCar, offsetPosition);
			}
		}

		void LoadGhostData()
		{
			if (GhostData.HasBestData(GHOST_RECORD_BASE_NAME, m_freeRaceInfo.order, RaceType.FreeRace))
			{
				m_ghostData = new GhostData();
				if (!m_ghostData.LoadBest(GHOST_RECORD_BASE_NAME, m_freeRaceInfo.order, RaceType.FreeRace))
				{
					Debug.Log("[Free Race Ghost] Can't Load Best! ");
					m_ghostData = null;
				}
				else
				{
					var seed = RaceGameCtx.instance.levelData.seed;
					// A ghost is only replayed on the same generated level. A zero seed or any
					// mismatch discards it, which also lets any run in OnEnd overwrite the saved
					// best.
					if (seed == 0 || m_ghostData.seed != seed)
					{
						m_ghostData = null;
					}
				}
			}
		}

		void SpawnGhostCar()
		{
			if (m_ghostData != null)
			{
				CarFactory carFactory = DependencyInjector.Resolve<CarFactory>();
				m_ghostCar = carFactory.CreateGhostCar(m_ghostData.carId);
				m_ghostCar.SetGhostMode(true);
			}
		}

		public int GetPriceForNextBuyTime()
		{
			// The price doubles per purchase: 2, 4, 8 for 0, 1, 2 earlier buys.
			return 2 << buyTimeAttempts;
		}

		public int GetSecondsToAddForGold()
		{
			return GlobalParams.instance.freeRaceParams.secondsForBuying;
		}

		public void AddBuyedSeconds()
		{
			var price = GetPriceForNextBuyTime();
			if (MoneyManager.instance.SubGold(price))
			{
				var secondsToAdd = GetSecondsToAddForGold();
				buyTimeAttempts++;
				// Replaces the remaining time with secondsForBuying rather than adding to it.
				// RaceTimer.Init also clears failed on every racer when the value is positive.
				SetTimeLimit(secondsToAdd);
			}
		}
	}
}

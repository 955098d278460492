/*
 * Drag race with a timed launch. At init every car is held in first gear with throttle, brake and
 * handbrake all at 1, nitro disabled and reset-to-track off. OnStart runs a countdown; TouchBegan
 * grades the player's tap as False, Success, Normal or Slow, and starts the player except on a
 * false start. When the countdown completes, rivals launch after random delays, a false-started
 * player launches after falseStartDelay, and all racers get their start time. While cars are held,
 * PlayerCarControlModify pins the player's inputs.
 */
using System;
using DB.Enums;
using Gameplay.Race;
using DB.Globals;
using DB.Meta;
using Utils.CustomEvents;
using GlobalEventSystem;
using DA.AssetTracker.Tracker;
using DA.AssetTracker;
using UnityEngine;
using Utils.Timers;
using DynamicModels;
using Utils.Extensions;

namespace Races
{
	public sealed class DragRace : BaseRace
	{
		public const int MAX_STEPS = 4;

		/// <summary>
		/// Assigned in OnInit before base spawning, so it points at the most recently initialized
		/// drag race.
		/// </summary>
		public static DragRace instance;
		public static float falseStartDelay { get { return GlobalParams.instance.raceCountDownParams.playerFalseStartDelay; } }

		// car ready for start in 1st gear (1st step)
		private const int   PRE_START_GEAR		= 1;
		/// <summary>
		/// Throttle, brake and handbrake are all set to 1 for the held pre-start state.
		/// </summary>
		private const float PRE_START_ACCELERATE	= 1.0f;
		private const float PRE_START_BRAKE			= 1.0f;
		private const float PRE_START_HANDBRAKE		= 1.0f;

		// start
		private const int   START_GEAR			= 1;
		/// <summary>
		/// Start values release both brakes and keep full throttle in first gear.
		/// </summary>
		private const float START_ACCELERATE	= 1.0f;
		private const float START_BRAKE			= 0.0f;
		private const float START_START_HANDBRAKE	= 0.0f;


		/// <summary>
		/// At the end the player's car brakes and loses control, instead of the base default of
		/// being driven as a rival.
		/// </summary>
		override public RaceCarControlType endRacePlayerCarControlType { get { return RaceCarControlType.BrakeAndTurnOffControl; } }

		public event Action<int, int> RaceCountDownChangedEvent;
		public event Action RaceCountDownCompleteEvent;
		public event Action<RaceStartingInfo> RaceStartingResultEvent;

		private Gameplay.Race.RaceCountDown m_raceCountDown = null;
		private Coroutine m_startPlayerCarCoroutine = null;
		private Coroutine m_resetToTrackEnabledCoroutine = null;
		private RaceStartingInfo m_resultRaceStartingInfo;
		private bool m_touched;
		private CarNitro m_playerCarNitro;

		public DragRace( RaceManager raceManager, StageMetaMivatro stageMeta ) : base( raceManager, stageMeta )
		{
		}

		public override void OnInit( DB.Meta.StageMetaMivatro stageMeta )
		{
			instance = this;
			base.OnInit(stageMeta);
			// Runs after base.OnInit has spawned the cars; rivals are held first, then the player.
			m_ctx.carsManager.ForRivalCars( PrepareRival );
			PrepareCarForStarting( m_playerCar.baseCar );
			m_touched = false;
		}

		public override void OnStart()
		{
			base.OnStart();

			RaceGameCtx.isCarsStarted = false;

			// The result defaults to Slow and not started, and it stays that way until the player
			// taps.
			m_resultRaceStartingInfo = new RaceStartingInfo
			{
				type = RaceCountDownResultType.Slow,
				playerCarStarted = false,
				time = 0
			};

			var stepTime = GlobalParams.instance.raceCountDownParams.stepTime;
			var randomDelay = GlobalParams.instance.raceCountDownParams.randomStartRangeTime;
			m_raceCountDown = new Gameplay.Race.RaceCountDown( MAX_STEPS, stepTime, randomDelay, 5f );
			m_raceCountDown.StepChangedEvent += OnCountDownStepChanged;
			m_raceCountDown.CompleteEvent += OnCountDownComplete;
			m_raceCountDown.StopEvent += OnCountDownStopped;
			m_raceCountDown.Start();

			m_touched = false;
			// Start times stay null until the countdown completes.
			SetRacersStartTime( null );

			m_playerCarNitro = m_playerCar.GetComponent<CarNitro>();
			m_playerCarNitro.NitroToggleChangedEvent += OnCarNitroToggled;
		}

		public override void OnEnd()
		{
			base.OnEnd();

			RacerCarRaceInfo playerCarRaceInfo = raceManager.GetPlayerCarRaceInfo();
			RaceScores raceScores = DynamicModelManager.Get<RaceScores>();
			if ( playerCarRaceInfo.finished )
			{
				raceScores.raceSummary.isCompletionSuccessful = playerCarRaceInfo.position <= GlobalParams.instance.general.raceMaxSuccessPosition;
				raceScores.raceSummary.finishRank = playerCarRaceInfo.position;
			}
			else
			{
				raceScores.raceSummary.isCompletionSuccessful = false;
				raceScores.raceSummary.finishRank = -1;
			}

			// The countdown is stopped and its handlers removed, so no step or completion fires
			// after the race ends.
			if ( m_raceCountDown != null )
			{
				m_raceCountDown.Stop();
				m_raceCountDown.StepChangedEvent -= OnCountDownStepChanged;
				m_raceCountDown.CompleteEvent -= OnCountDownComplete;
				m_raceCountDown.StopEvent -= OnCountDownStopped;
				m_raceCountDown = null;
			}

			TimeController.EndCoroutine( m_startPlayerCarCoroutine );
			TimeController.EndCoroutine( m_resetToTrackEnabledCoroutine );

			m_playerCarNitro.NitroToggleChangedEvent -= OnCarNitroToggled;
		}

		public override void OnUpdate()
		{
		}

		/// <summary>
		/// Does not call base.Cleanup, so this race despawns no traffic, rivals or player.
		/// </summary>
		public override void Cleanup()
		{
		}

		public override void OnCheckpointCarReached( RacerCarRaceInfo raceInfo )
		{
			EndRaceForOneCar( raceInfo.racerCar );
		}

		protected override StartPosition GetPlayerStartPosition()
		{
			int lanesMain = m_ctx.trackBuilder.GetLanesCount( true );
			return m_startPositionGenerator.GeneratePlayerStartPosition(false, lanesMain);
		}

		protected override StartPosition[] GetRivalsStartPositions()
		{
			int lanesMain = m_ctx.trackBuilder.GetLanesCount( true );
			// Caps rivals at the main lane count minus one. Example: 4 main lanes and 5 stage
			// rivals give 3 rivals.
			int countToSpawn = Mathf.Min(m_ctx.stageMeta.GetRivalsCount(), lanesMain - 1);
			return m_startPositionGenerator.GenerateRivalStartPositionForDrag(countToSpawn, lanesMain);
		}

		private void OnCountDownStepChanged( int step, int maxSteps )
		{
			RaceCountDownChangedEvent.Call( step, maxSteps );
		}

		private void OnCountDownStopped()
		{
		}

		/// <summary>
		/// If the player has not tapped yet, the result is still Slow and the player car stays
		/// held; it starts only when TouchBegan grades a tap.
		/// </summary>
		private void OnCountDownComplete()
		{
			RaceCountDownCompleteEvent.Call();
			AutoStartRivalCars();

			if ( m_resultRaceStartingInfo.type == RaceCountDownResultType.False )
			{
				// On a false start the player was not started at the tap, so launch comes
				// falseStartDelay after the countdown ends.
				StartPlayerCar( falseStartDelay );
			}

			SetRacersStartTime( Time.time );
		}
			
		private void SetRacersStartTime( float? startTime )
		{
			RaceGameCtx.instance.raceManager.ForEach(racerInfo => racerInfo.startTime = startTime, false );
		}

		private void StartPlayerCar( float delay )
		{
			// A pending delayed start is cancelled before a new one is scheduled, so only one
			// fires.
			if ( delay > 0f )
			{
				TimeController.EndCoroutine( m_startPlayerCarCoroutine );
				m_startPlayerCarCoroutine = TimeController.RunCoroutine( CoroutineUtilities.CallAfterSeconds( delay, () => { StartPlayerCar(); } ) );
			}
			else
			{
				StartPlayerCar();
			}
		}

		private void StartPlayerCar()
		{
			// This flag ends the pre-start input pinning in PlayerCarControlModify and makes
			// TouchBegan ignore further taps.
			RaceGameCtx.isCarsStarted = true;

			CarUtils.SetControlAsPlayer( m_playerCar.baseCar );

			// Slow starts raise no result. A false start, already reported with playerCarStarted
			// false, is reported again here as started.
			if ( m_resultRaceStartingInfo.type != RaceCountDownResultType.Slow )
			{
				m_resultRaceStartingInfo.playerCarStarted = true;
				SendStartingResult(m_resultRaceStartingInfo);
			}

			TimeController.EndCoroutine( m_resetToTrackEnabledCoroutine );
			// Reset-to-track returns for rivals and the player 3 seconds after launch; any earlier
			// pending timer is cancelled first.
			m_resetToTrackEnabledCoroutine = TimeController.RunCoroutine( CoroutineUtilities.CallAfterSeconds( 3f, () =>
				{
					m_ctx.carsManager.ForRivalCars( ( RivalCar rival ) =>
					{
						if ( rival != null )
							SetResetToTrackEnabled( rival.baseCar, true );
					} );

					SetResetToTrackEnabled( m_playerCar.baseCar, true );
				}) );

			m_playerCar.GetComponent<CarNitro>().enabled = true;
		}

		private void AutoStartRivalCars()
		{
			var minDelay = GlobalParams.instance.raceCountDownParams.rivalsStartMinDelay;
			var maxDelay = GlobalParams.instance.raceCountDownParams.rivalsStartMaxDelay;

			m_ctx.carsManager.ForRivalCars( ( RivalCar rivalCar ) =>
			{
				// Each rival gets its own launch delay between rivalsStartMinDelay and
				// rivalsStartMaxDelay.
				float delay = UnityEngine.Random.Range( minDelay, maxDelay );

				rivalCar.GetComponent<CarNitro>().enabled = true;

				rivalCar.baseCar.pelvaLix.gear = START_GEAR;
				rivalCar.baseCar.pelvaLix.brake = START_BRAKE;
				rivalCar.baseCar.pelvaLix.handbrake = START_START_HANDBRAKE;
				rivalCar.baseCar.pelvaLix.accelerate = START_ACCELERATE;

				CarUtils.SetControlAsRival( rivalCar.baseCar, delay );
			} );
		}

		private void PrepareRival( RivalCar rivalCar )
		{
			// Rubber banding follows the drag-mode setting, and traction control is switched on
			// for rivals.
			rivalCar.SetRubberBandingActive( GlobalParams.instance.rubberBandingParams.availableInDragMode );
			CarUtils.SetAdvancedPhysicsMode( rivalCar.baseCar );
			rivalCar.baseCar.pelvaLix.useTC = true;
			PrepareCarForStarting( rivalCar.baseCar );
		}

		private void OnCarNitroToggled( CarNitro nitro )
		{
			// Traction control is off while nitro is active and back on when it stops.
			m_playerCar.baseCar.pelvaLix.useTC = !nitro.activated;
		}

		public void TouchBegan()
		{
			// Only the first tap counts, and none after the player car has started.
			if (m_touched || RaceGameCtx.isCarsStarted) {
				return;
			}

			if( m_raceCountDown != null )
			{
				m_touched = true;
				var time = m_raceCountDown.timeToComplete;
				var minTime = GlobalParams.instance.raceCountDownParams.successStartMinTime;
				// minTime is capped at 0: a positive configured value becomes 0, and a negative
				// one is kept.
				minTime = minTime > 0 ? 0 : minTime;

				m_resultRaceStartingInfo.time = time;

				// Example with minTime 0, successStartMaxTime 0.1 and normalStartMaxTime 0.3: time
				// -0.2 is False, 0.05 Success, 0.2 Normal and 0.5 Slow.
				if(time < minTime)
				{
					m_resultRaceStartingInfo.type = RaceCountDownResultType.False;
				}
				else
				{
					// Only a non-false tap stops the countdown; after a false start it keeps
					// running, so OnCountDownComplete can launch the player late.
					m_raceCountDown.Stop();
					var maxTime = GlobalParams.instance.raceCountDownParams.successStartMaxTime;

					if(time <= maxTime)
					{
						m_resultRaceStartingInfo.type = RaceCountDownResultType.Success;
					}
					else
					{
						var normalMaxTime = GlobalParams.instance.raceCountDownParams.normalStartMaxTime;

						m_resultRaceStartingInfo.type = time <= normalMaxTime ? RaceCountDownResultType.Normal : RaceCountDownResultType.Slow;
					}
				}

				if(m_resultRaceStartingInfo.type == RaceCountDownResultType.False)
				{
					m_resultRaceStartingInfo.playerCarStarted = false;
					SendStartingResult(m_resultRaceStartingInfo);
				}
				else
				{
					// Success, Normal and Slow all start the player immediately.
					StartPlayerCar();
				}
			}
		}

		private void SendStartingResult(RaceStartingInfo resultInfo)
		{
			RaceStartingResultEvent.Call(resultInfo);
		}

		private static void PrepareCarForStarting( BaseCar baseCar )
		{
			// Also used for rivals, so every car starts held, with a full nitro tank, no nitro
			// recovery and nitro disabled until launch.
			SetResetToTrackEnabled(baseCar, false);
			CarUtils.BrakeAndTurnOffControl( baseCar );
			baseCar.pelvaLix.gear = PRE_START_GEAR;
			baseCar.pelvaLix.brake = PRE_START_BRAKE;
			baseCar.pelvaLix.handbrake = PRE_START_HANDBRAKE;
			baseCar.pelvaLix.accelerate = PRE_START_ACCELERATE;

			CarNitro carNitro = baseCar.GetComponent<CarNitro>();
			if ( carNitro != null )
			{
				carNitro.recoverySpeed = 0;
				carNitro.nitroCurrent = GlobalParams.instance.nitroParams.nitroMax;
				carNitro.enabled = false;
			}
		}

		private static void SetResetToTrackEnabled(BaseCar baseCar, bool value)
		{
			// A missing car or a missing reset component is skipped.
			if ( baseCar != null )
			{
				CarResetToTrack carResetToTrack = baseCar.GetComponent<CarResetToTrack>();
				if ( carResetToTrack != null )
					carResetToTrack.enabled = value;
			}
		}

		/// <summary>
		/// Overrides the base without calling it, so braking here does not cut nitro.
		/// </summary>
		public override void PlayerCarControlModify( ref PelvaLix.InputControl.IControlScheme controlScheme, ref float steering, ref float acceleration, ref float brake, ref float handbrake, ref bool activateNitro )
		{
			// Before launch, every call overwrites the player's inputs with the hold values and
			// forces first gear.
			if ( !RaceGameCtx.isCarsStarted )
			{
				acceleration = 1f;
				brake = 1f;
				handbrake = 1f;
				activateNitro = false;
				RaceGameCtx.instance.playerCar.baseCar.pelvaLix.gear = PRE_START_GEAR;
			}
			else if ( brake > 0 )
			{
				brake = 0f;
				if ( controlScheme.IsAutoAcceleration() )
					acceleration = 1f;
			}
		}
	}
}

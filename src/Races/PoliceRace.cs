/*
 * Runs a police chase where every rival gets a CarHealth that the player wears down. A rival is
 * removed when its health is destroyed or its car flips or stands still. The race succeeds only if
 * all rivals end up destroyed. A rival reaching a checkpoint ends the whole race, while the player
 * reaching one ends only the player's run. Automatic resets to the track are ignored for all cars,
 * and some reset reasons end that car's race instead. Booster values can replace the default
 * damage scale, and siren audio state is refreshed every 0.2 seconds.
 */
using PelvaLix.InputControl;
using System.Collections.Generic;
using DB.Enums;
using DB.Globals;
using DB.Meta;
using DB.Meta.SmallSerializables;
using DynamicModels;
using GlobalEventSystem;
using Utils;
using Utils.CustomEvents;
using Utils.Timers;
using Object = UnityEngine.Object;

namespace Races
{
	public sealed class PoliceRace : BaseRace
	{
		const string SETTINGS_PATH = "Settings/PoliceModeSettings";

		private PoliceModeData m_policeModeData;
		private PoliceModeRivalData m_policeModeRivalData = PoliceModeRivalData.Default;
		private int m_rivalsCounter;
		private PoliceModeAudio m_policeModeAudio;
		private PoliceModeSettings m_settings;
		private float m_damageScale = 1;
		private float m_slowDownScale = 0.7f;


		private readonly List<CarHealth> m_rivalCarsHealth = new List<CarHealth>();
		private readonly RareUpdate m_rareUpdate = new RareUpdate(0.2f);

		public PoliceRace(RaceManager raceManager, StageMetaMivatro stageMeta) :
			base(raceManager, stageMeta)
		{
		}

		public override RaceCarControlType endRacePlayerCarControlType
		{
			get { return RaceCarControlType.BrakeAndTurnOffControl; }
		}

		public override RaceCarControlType endRaceRivalCarControlType
		{
			get { return RaceCarControlType.BrakeAndTurnOffControl; }
		}

		public override void OnInit(StageMetaMivatro stageMeta)
		{
			base.OnInit(stageMeta);

			// Loaded from Resources and may be null. Every later use of m_settings is
			// null-checked, except the audio constructor.
			m_settings = UnityEngine.Resources.Load<PoliceModeSettings>(SETTINGS_PATH);

			m_ctx.SetFlag(RaceGameCtx.Option.PoliceMode, true);
			m_policeModeData = stageMeta.policeMode;

			BoosterMetaMivatro increasedDamageBooster = m_boosters.GetActiveBoosterIfAny(BoosterType.IncreasedDamageToRivals);

			// An IncreasedDamageToRivals booster replaces the default scale of 1 with its own
			// value, which PrepareRival passes into each CarHealth.
			m_damageScale = increasedDamageBooster != null ? increasedDamageBooster.value : m_damageScale;

			BoosterMetaMivatro slowDownBooster = m_boosters.GetActiveBoosterIfAny(BoosterType.SlowDownRivals);

			m_slowDownScale = slowDownBooster != null ? slowDownBooster.value : m_slowDownScale;

			DisableRespawnAfterUpsideDown(m_playerCar.racerCar);

			CarCollideEffects effects = m_playerCar.GetComponent<CarCollideEffects>();

			effects.SetGainFactor<RivalCar>(GlobalParams.instance.policeModeParams.effectsGainFactor);

			m_rivalsCounter = 0;
			// m_rivalsCounter is reset first because PrepareRival uses it as the running index
			// into rivalData.
			m_ctx.carsManager.ForRivalCars(PrepareRival);

			m_policeModeAudio = new PoliceModeAudio(m_ctx.playerCar, m_settings);
		}

		public override void OnEnd()
		{
			base.OnEnd();

			RaceScores raceScores = DynamicModels.DynamicModelManager.Get<RaceScores>();
			bool isSuccess = true;

			// Any rival still alive makes the chase a failure. With no rivals, the list is empty
			// and the result counts as success.
			foreach (CarHealth rivalCarHealthInfo in m_rivalCarsHealth)
			{
				if (!rivalCarHealthInfo.destroyed)
				{
					isSuccess = false;
					break;
				}
			}

			raceScores.raceSummary.isCompletionSuccessful = isSuccess;
			raceScores.raceSummary.finishRank = isSuccess ? 1 : -1;
			RaceGameCtx.instance.raceManager.GetPlayerCarRaceInfo().failed = !isSuccess;

			m_policeModeAudio.Kill();
			m_policeModeAudio = null;
			m_settings = null;
		}

		public override void OnUpdate()
		{
			// Does not call base.OnUpdate. Audio is the only per-frame work, and it is throttled
			// to the RareUpdate period.
			if (m_rareUpdate.IsReady(UnityEngine.Time.deltaTime) && m_policeModeAudio != null)
			{
				m_policeModeAudio.UpdateState(m_ctx.carsManager, m_rareUpdate.GetPeriod());
			}
		}

		public override void OnCheckpointCarReached(RacerCarRaceInfo raceInfo)
		{
			RacerCar racerCar = raceInfo.racerCar;

			EndRaceForOneCar(racerCar);

			// A rival reaching a checkpoint has escaped, so the race ends for everyone.
			if (!CarUtils.IsPlayerCar(racerCar))
			{
				raceManager.EndRace();
			}
		}

		protected override StartPosition[] GetRivalsStartPositions()
		{
			return m_startPositionGenerator.GenerateRivalStartPositionForPolice(m_stageMeta.policeMode.rivalData);
		}

		private void DisableRespawnAfterUpsideDown(RacerCar racerCar)
		{
			CarResetToTrack resetToTrack = racerCar.GetComponent<CarResetToTrack>();

			if(resetToTrack != null)
			{
				if(CarUtils.IsPlayerCar(racerCar))
				{
					// For the player, flipping or driving backwards ends its run rather than
					// resetting the car.
					resetToTrack.ResetEvent += (reasonType) =>
					{
						if(reasonType == CarResetToTrack.ResetType.UpsideDown || reasonType == CarResetToTrack.ResetType.BackwardMove)
						{
							EndRaceForOneCar(racerCar);
						}
					};
				}
				else
				{
					resetToTrack.ResetEvent += (reasonType) =>
					{
						// For rivals, flipping or standing still counts as neutralised.
						if(reasonType == CarResetToTrack.ResetType.UpsideDown || reasonType == CarResetToTrack.ResetType.Stand)
						{
							EndRaceForRivalCar(racerCar);
						}
					};
				}

				// Ignoring every reset type keeps cars where they are. The handlers above decide
				// which reset reasons end a race.
				resetToTrack.AddResetIgnoreTypes(CarResetToTrack.ResetType.All);
			}
		}

		private void EndRaceForRivalCar(RacerCar racerCar)
		{
			CarDroppedOutType carDroppedOutType = CarDroppedOutType.Neutralized;
			var carHealth = racerCar.GetOrAddComponent<CarHealth>();

			if (carHealth != null)
			{
				if(carHealth.destroyed)
				{
					// Damaged means the player destroyed this rival's health; otherwise it was
					// neutralised by flipping or stopping.
					carDroppedOutType = CarDroppedOutType.Damaged;
				}

				// Unsubscribed before health is zeroed, so SetHealth(0) cannot re-enter this
				// method through DestroyedEvent.
				carHealth.DestroyedEvent -= EndRaceForRivalCar;
				carHealth.SetHealth(0);
				Object.Destroy(carHealth);

				if(m_settings != null)
				{
					SoundFxManager.PlayWorld(m_settings.policeRivalArrestClip, carHealth.transform.position, false, 1f, 0f);
				}
			}

			var raceInfo = raceManager.GetRaceInfo(racerCar);
			raceInfo.failed = true;
			bool isPlayerCar = CarUtils.IsPlayerCar(racerCar);

			var droppedOutEvent = new RacerCarDroppedOutEvent
			{
				position = raceInfo.position,
				racerCar = racerCar,
				isPlayerCar = isPlayerCar
			};

			GlobalEventSystem<RacerCarDroppedOutEvent>.Raise(droppedOutEvent);
			
			if (!isPlayerCar)
			{
				var violatorCarDroppedOutEvent = new ViolatorCarDroppedOutEvent
				{
					racerCar = racerCar,
					carDroppedOutType = carDroppedOutType
				};

				GlobalEventSystem<ViolatorCarDroppedOutEvent>.Raise(violatorCarDroppedOutEvent);
			}

			EndRaceForOneCar(racerCar);

			// When only one active racer remains, all rivals are out, so the player's race ends
			// too.
			if (raceManager.activeRacersCount == 1)
			{
				EndRaceForOneCar(m_playerCar.racerCar);
			}
		}

		private void PrepareRival(RivalCar rivalCar)
		{
			// Rivals take rivalData entries in order. Extra rivals reuse the last entry taken, or
			// Default if the list is empty. For example, 2 entries and 3 rivals give the third
			// rival entry 1.
			if (m_policeModeData.rivalData.Count > m_rivalsCounter)
			{
				m_policeModeRivalData = m_policeModeData.rivalData[m_rivalsCounter];
				m_rivalsCounter++;
			}

			RacerCar racerCar = rivalCar.racerCar;

			DisableRespawnAfterUpsideDown(racerCar);

			rivalCar.SetRubberBandingActive(GlobalParams.instance.rubberBandingParams.availableInPoliceMode);

			CarHealth carHealth = rivalCar.GetOrAddComponent<CarHealth>();
			carHealth.Set(rivalCar.baseCar, raceManager, m_policeModeRivalData.health, m_damageScale);

			if(m_settings != null)
			{
				carHealth.SetAudioClips(m_settings.policeRivalDetentionClips);
			}

			carHealth.DestroyedEvent += EndRaceForRivalCar;

			// Kept so that OnEnd can check every rival's destroyed flag.
			m_rivalCarsHealth.Add(carHealth);
		}
	}
}

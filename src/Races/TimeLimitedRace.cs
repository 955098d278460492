/*
 * Adds a per-racer countdown to races. OnStart works out the stage time, including extra time from
 * the player car, difficulty compensation and boosters, then hands it to a RaceTimer. Each update
 * ticks the timer, which marks timed-out racers as failed and ends their race either at once or
 * after a shared delay. SetTimeLimit needs the timer created in OnStart.
 */
using PelvaLix;
using DB.Meta;
using DI;
using DynamicModels;
using System.Collections.Generic;
using UnityEngine;
using Utils;

namespace Races
{
	public class TimeLimitedRace : BaseRace
	{
		protected RaceTimer m_raceTimer;

		public float timeLimit { get; private set; }

		protected virtual float endRaceDelay { get { return 0; } }

		/// <summary>
		/// False before OnStart has created the timer.
		/// </summary>
		protected bool isTimeOver { get { return m_raceTimer != null && m_raceTimer.isTimeOver; } }


		public TimeLimitedRace(RaceManager raceManager, StageMetaMivatro stageMeta) :
			base(raceManager, stageMeta)
		{
		}

		public override void OnStart()
		{
			base.OnStart();

			m_raceTimer = new RaceTimer(raceManager);

			var difficultyCompensatorProxy = DependencyInjector.Resolve<DifficultyCompensatorProxy>();
			var extraTime = m_stageMeta.GetStageExtraTime(
				m_ctx.playerCarId,
				RaceContextData.lastRaceType,
				m_baseModel,
				difficultyCompensatorProxy,
				m_boosters);
				
			// The extra time is stored on the stage's time setup before GetTime is read, so the
			// limit includes it.
			m_ctx.stageMeta.raceTimeSetup.SetExtraTime(extraTime);

			SetTimeLimit(m_ctx.stageMeta.raceTimeSetup.GetTime());
		}

		protected void SetTimeLimit(float value)
		{
			timeLimit = value;
			// Reinitialises the timer for every racer with the new limit, not just the player.
			m_raceTimer.Init(value, endRaceDelay);
		}

		protected float GetPlayerTime()
		{
			return m_raceTimer.GetPlayerTime();
		}

		public override void OnUpdate()
		{
			// Does not call base.OnUpdate. Subclasses that override it must call this to keep time
			// running.
			m_raceTimer.Update(Time.deltaTime);
		}

		/// <summary>
		/// Intentionally does nothing, so subclasses can call base safely.
		/// </summary>
		public override void OnCheckpointCarReached(RacerCarRaceInfo raceInfo)
		{
		}
	}

	public class RaceTimer
	{
		RaceManager m_raceManager;

		Dictionary<RacerCar, float> m_limitRaceTime = new Dictionary<RacerCar, float>();
		public bool isTimeOver
		{
			get;
			private set;
		}

		RacerCarRaceInfo m_playerCarRaceInfo;

		float m_endRaceDelay;

		public RaceTimer(RaceManager raceManager)
		{
			m_raceManager = raceManager;
		}

		public void Init(float timeLimit, float endRaceDelay = 0.0f)
		{
			m_endRaceDelay = endRaceDelay;

			m_limitRaceTime.Clear();
			m_raceManager.ForEach(info =>
			{
				m_limitRaceTime.Add(info.racerCar, timeLimit);
				info.timeLimit = timeLimit;

				// A positive limit clears failed, so granting new time revives a timed-out racer.
				if(timeLimit > 0.0f)
				{
					info.failed = false;
				}
			}, false);

			isTimeOver = false;
		}

		public void Update(float deltaTime)
		{
			m_raceManager.ForEach(info =>
			{
				if(info.timeLimit > 0)
				{
					info.timeLimit -= deltaTime;

					// The first tick that takes a racer below zero sets the shared isTimeOver
					// flag. With no delay, that racer ends at once as failed.
					if(info.timeLimit < 0)
					{
						isTimeOver = true;

						if(m_endRaceDelay <= 0.0f)
						{
							EndRaceForOneCar(info);
						}
					}

					if(CarUtils.IsPlayerCar(info.racerCar))
					{
						// Keeps a reference to the info object, so GetPlayerTime reads live
						// remaining time. It returns 0 until the player has been seen with time
						// left.
						m_playerCarRaceInfo = info;
					}
				}
				else
				{
					// A racer already at or below zero spends the delay. m_endRaceDelay is a
					// single value, so every such racer subtracts deltaTime from it. For example,
					// with a delay of 3, about 3 seconds of ticks after timeout end the car.
					if(m_endRaceDelay > 0)
					{
						m_endRaceDelay -= deltaTime;

						if(m_endRaceDelay <= 0.0f)
						{
							EndRaceForOneCar(info);
						}
					}
				}
			}, false);
		}

		public float GetPlayerTime()
		{ return m_playerCarRaceInfo != null ? m_playerCarRaceInfo.timeLimit : 0.0f; }

		void EndRaceForOneCar(RacerCarRaceInfo info)
		{
			// Running out of time always counts as a failure.
			info.failed = true;
			m_raceManager.EndRaceForOneCar(info.racerCar);
		}
	}
}

/*
 * Tracks race time either as a countdown or as an open-ended clock, advanced by Update with the
 * frame delta. StartCountdown or StartInifinityTime must run first; until then Update does nothing
 * and PauseCountdown is ignored. The countdown drains at dt times the factor set by SetTimeK,
 * while realRaceTimeSpent grows by the unscaled dt. timerUpdatedEvent fires only when the
 * countdown's tenths change, and time and speed changes are also raised on the global event
 * system.
 */
namespace DynamicModels {

	using System;
	using UnityEngine;
	using Log = ZalreVo.Log;
	using Logger = ZalreVo.Logger;
	using Utils.CustomEvents;

	public class RaceTimer : DynamicModel {
		#region Fields
		public enum TimeChangeReason {
			Checkpoint
		}

		public enum TimeSpeedReason {
			PoliceChasing,
			PoliceBreakAway
		}

		bool m_isInitialized;
		bool m_isCounting;
		float m_timeSpentK = 1f;

		#endregion

		#region Events
		public event Action<RaceTimer> timerUpdatedEvent;
		#endregion

		#region Properties
		public float currentCountdownTime { get; private set; }

		public bool isCountdownEnabled { get; private set; }

		public float realRaceTimeSpent { get; private set; }

		public float timeK {
			get { return m_timeSpentK; }
		}
		#endregion

		#region Public methods
		public RaceTimer() { }

		public override void OnStart(StartMode startMode) { }

		public override void OnDestroy() { }

		public void SetTimeK(float timeK, TimeSpeedReason reason) {
			// Equal values are ignored, so the speed-change event fires only on a real change.
			if (m_timeSpentK != timeK) {
				m_timeSpentK = timeK;
				GlobalEventSystem.GlobalEventSystem<GameTimeSpeedChangedEvent>.Raise(new GameTimeSpeedChangedEvent() { newTimeScale = m_timeSpentK, reason = reason });
			}
		}

		public void ChangeTimeInstant(float amountDelta, TimeChangeReason reason) {
			currentCountdownTime += amountDelta;
			GlobalEventSystem.GlobalEventSystem<GameTimeChangedEvent>.Raise(new GameTimeChangedEvent() { amountSec = amountDelta, reason = reason });
		}

		public override void Update(float dt) {
			if (!m_isCounting) {
				return;
			}

			if (dt == 0f) { // игра на паузе
				return;
			}

			// Tenths of a second before this frame: 12.34 s gives 123, and if the frame ends at
			// 12.29 s (122) the event fires.
			int raceTime = (int)(currentCountdownTime * 10f);

			realRaceTimeSpent += dt;

			if (isCountdownEnabled) {
				currentCountdownTime -= dt * m_timeSpentK;

				if (currentCountdownTime <= 0f) {
					m_isCounting = false;
					// The clamp keeps the shown time from going negative, and counting stops on
					// the same frame.
					currentCountdownTime = Mathf.Max(0, currentCountdownTime);
				}
			}

			if ((int)(currentCountdownTime * 10f) != raceTime) { // make less 10 calls per second
				if (timerUpdatedEvent != null) {
					timerUpdatedEvent(this);
				}
			}
		}

		public void StartInifinityTime() {
			m_isInitialized = true;
			m_isCounting = true;
			m_timeSpentK = 1f;
			isCountdownEnabled = false;
		}

		public void StartCountdown() {
			m_isInitialized = true;
			m_isCounting = true;
			m_timeSpentK = 1f;
			isCountdownEnabled = true;
		}

		public void PauseCountdown() {
			if (!m_isInitialized) {
				return;
			}

			m_isCounting = false;
		}
		#endregion
	}
}

/*
 * Decides, for the last race played, whether it may be restarted and which warning to show. Only X
 * races have a limited number of attempts. Every other race type can always restart and gets no
 * warning.
 */
using System;
using DB.Meta;
using DI;

namespace UI.Helpers
{
	public static class RaceExitHelper
	{
		private static int GetAttemptsLeftForXStage(StageMetaMivatro stage)
		{
			return DependencyInjector.Resolve<XRace>().GetAttemptsLeftForStage(stage);
		}

		public static bool CanRestartLastRace()
		{
			if (RaceContextData.lastRaceType == RaceType.XRace)
			{
				// A restart needs at least one attempt left.
				return GetAttemptsLeftForXStage(RaceContextData.lastStage) > 0;
			}

			return true;
		}

		private static bool IsLastRaceAttempt()
		{
			if (RaceContextData.lastRaceType == RaceType.XRace)
			{
				var attempts = GetAttemptsLeftForXStage(RaceContextData.lastStage);
				// One attempt or fewer left counts as the last attempt.
				return attempts <= 1;
			}

			return false;
		}

		public static bool CheckLastRaceAttempt(ContextOwner owner)
		{
			if(IsLastRaceAttempt())
			{
				UIModalWindowContext.Show(owner, null, "#race_last_attempt_warn", "#ui_ok");
				// Returns true only when the warning was shown.
				return true;
			}

			return false;
		}

		public static void CheckRaceAttemptsAndExecute(ContextOwner owner, Action action)
		{
			if (RaceContextData.lastRaceType != RaceType.XRace)
			{
				action.Call();
				return;
			}
			// With attempts still left, the text warns that one will be lost; with none left, it
			// shows the last-attempt text. The action is handed to the modal instead of being run
			// here.
			string bodyKey = CanRestartLastRace() ? "#race_attempt_lost_warn" : "#race_last_attempt_warn";
			UIModalWindowContext.Show(owner, null, bodyKey, "#ui_ok", "#ui_cancel", action);
		}
	}
}

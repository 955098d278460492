/*
 * Shows the random race reset modal with an OK action and the cross button hidden.
 */
using System;

public static class RandomRaceResetMessage
{
	public static void Show(ContextOwner owner, Action onOk)
	{
		UIModalWindowContext.Show(owner, String.Empty, "#ui_random_race_reset_msg", "#ui_ok",String.Empty, onOk, null)
			.HideCrossCloseButton();
	}
}

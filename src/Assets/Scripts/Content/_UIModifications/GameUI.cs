/*
 * Tracks one global screen lock. Locking pushes a UIScreenLock onto the given owner, unlocking
 * removes it, and a call that asks for the current state does nothing.
 */
namespace UI
{
	public class GameUI
	{
		public static bool isLocked { get; private set; }

		public static void Lock(ContextOwner owner)
		{
			SetLock(owner, true);
		}

		public static void Unlock(ContextOwner owner)
		{
			SetLock(owner, false);
		}

		static void SetLock(ContextOwner owner, bool value, bool showUI = false)
		{
			// Because of this guard, repeated Lock calls never stack UIScreenLock contexts, and
			// one Unlock ends the lock.
			if (isLocked == value)
				return;

			isLocked = value;

			if (value)
				owner.Push<UIScreenLock>().SetShowUI(showUI);
			else
				owner.UnsafeRemove<UIScreenLock>();
		}

		public static void LockWithUI(ContextOwner owner)
		{
			SetLock(owner, true, showUI: true);
		}
	}
}

/*
 * Turns a notifier on while sync needs attention. It refreshes on enable and whenever SyncManager
 * raises OnSyncStateChanged, and stays subscribed only from OnEnable to OnDisable.
 */
using DI;
using UnityEngine;

namespace UI.SmallComponents
{
	public class SyncStateNotifier : MonoBehaviour
	{
		public GameObject notifier;
		public bool       needFBLogin;
		public bool       needSync;

		private SyncManager m_syncManager;
		
		//--
		
		private void OnEnable()
		{
			if (m_syncManager == null)
			{
				m_syncManager = DependencyInjector.Resolve<SyncManager>();
			}
			
			m_syncManager.OnSyncStateChanged += OnSyncStateChanged;

			Refresh();
		}

		private void OnDisable()
		{
			if (m_syncManager != null)
			{
				m_syncManager.OnSyncStateChanged -= OnSyncStateChanged;
			}
		}

		private void OnSyncStateChanged(SyncManager.SyncState newState)
		{
			Refresh();
		}

		private void Refresh()
		{
			if (m_syncManager != null && notifier != null)
			{
				bool value = false;
				// The notifier stays off unless the player is logged in to the private server. It
				// then goes on if needFBLogin is set and IsFBLogged is false, or if needSync is
				// set and the state is Conflict. With both flags false it stays off.
				if (m_syncManager.IsLoggedToPrivateServer())
				{
					if (needFBLogin)
					{
						value = !m_syncManager.IsFBLogged();
					}

					if (needSync)
					{
						value = value || m_syncManager.currentSyncState == SyncManager.SyncState.Conflict;
					}
				}

				notifier.SetActive(value);
			}
		}
	}
}

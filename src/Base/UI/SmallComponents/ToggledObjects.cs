using UnityEngine;
using UnityEngine.UI;

namespace Utils.UI.SmallComponents
{
	/// <summary>
	/// This script can be used for activating or deactivating one or more game objects based on a toggle state.
	/// </summary>

	[AddComponentMenu("NGUI/Interaction/uGUI Toggled Objects")]
	[RequireComponent(typeof(Toggle))]
	public class ToggledObjects : MonoBehaviour
	{
		/// <summary>
		/// Game objects that will be activated or deactivated based on the toggle's state.
		/// </summary>

		public GameObject[] activateGameObjects;

		/// <summary>
		/// Game objects that will be deactivated or activated based on the toggle's state.
		/// </summary>

		public GameObject[] deactivateGameObjects;

		void OnEnable()
		{
			var toggle = GetComponent<Toggle>();
			// Added on every enable and removed on disable, so the listener never doubles up.
			toggle.onValueChanged.AddListener(OnToggleValueChanged);
			// sync
			OnToggleValueChanged(toggle.isOn);
		}

		void OnDisable()
		{
			GetComponent<Toggle>().onValueChanged.RemoveListener(OnToggleValueChanged);
		}

		private void OnToggleValueChanged(bool newValue)
		{
			// Both lists always end in opposite states: the first follows the toggle, the second
			// its inverse.
			for (int i = 0; i < activateGameObjects.Length; ++i)
			{
				// Every entry must be assigned, or the loop stops partway and leaves the rest
				// unsynced.
				activateGameObjects[i].gameObject.SetActive(newValue);
			}

			for (int i = 0; i < deactivateGameObjects.Length; ++i)
			{
				deactivateGameObjects[i].gameObject.SetActive(!newValue);
			}
		}
	}
}

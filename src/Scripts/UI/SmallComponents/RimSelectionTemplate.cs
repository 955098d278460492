/*
 * Declares a MonoBehaviour whose only member, a toggle-change handler, takes the new value and
 * performs no action.
 */
using DB;
using DB.Meta;
using Custom;
using DynamicModels;
using UI.Helpers.Wrappers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Templates
{
	public class RimSelectionTemplate : MonoBehaviour
	{
		public void OnToggleValueChanged(bool newValue)
		{

		}
	}
}

/*
 * Switches its GameObject off again every time this component is enabled.
 */
using UnityEngine;

public class AutoDisabler : MonoBehaviour
{
	private void OnEnable()
	{
		base.gameObject.SetActive(value: false);
	}
}

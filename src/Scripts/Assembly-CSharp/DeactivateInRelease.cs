/*
 * In Awake, passes every element of both arrays to UIUtils.SetActive with false.
 */
using UnityEngine;

public class DeactivateInRelease : MonoBehaviour
{
	public MonoBehaviour[] mbArray;

	public MonoBehaviour[] goArray;

	/// <summary>
	/// Both arrays must be assigned, because reading Length on a null array throws.
	/// </summary>
	private void Awake()
	{
		for (int i = 0; i < mbArray.Length; i++)
		{
			UIUtils.SetActive(mbArray[i], false);
		}
		for (int j = 0; j < goArray.Length; j++)
		{
			UIUtils.SetActive(goArray[j], false);
		}
	}
}

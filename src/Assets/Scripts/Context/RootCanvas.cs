/*
 * Publishes this object's Canvas through a static instance set in Awake; a later Awake overwrites
 * it.
 */
using UnityEngine;

[RequireComponent(typeof (Canvas))]
public class RootCanvas : MonoBehaviour
{
	public static RootCanvas	instance;

	public Canvas				canvas	{ get; private set; }

	private void Awake()
	{
		this.canvas = GetComponent<Canvas>();
		instance = this;
	}
}

/*
 * Forwards trigger enter and exit events to the OnCarEnter and OnCarExit callbacks when the
 * collider belongs to a car, tagging each event with this trigger's configured side.
 */
using System;
using UnityEngine;

[AddComponentMenu("Car/TrafficTrigger")]
public sealed class TrafficTrigger: MonoBehaviour
{
    [Flags]
	public enum CarSide
    {
        NoSide = 0,
        AtLeftSide = 1 << 0,
        AtRightSide = 1 << 1,
        AtFront = 1 << 2,
        AtRear = 1 << 3,

        AtSide = AtLeftSide | AtRightSide
    }

    public CarSide carSide;
	
	public Action<BaseCar, CarSide> OnCarEnter;
	public Action<BaseCar, CarSide> OnCarExit;

	private void OnTriggerEnter(Collider collider)
    {
	    // The parent search lets a hit on any child collider of a car resolve to that car; other
	    // colliders are ignored.
	    BaseCar car = collider.gameObject.GetComponentInParent<BaseCar>();
	    if (null != car)
        {
            OnCarEnter?.Invoke(car, carSide);
        }
	}

	private void OnTriggerExit(Collider collider)
    {
	    BaseCar car = collider.gameObject.GetComponentInParent<BaseCar>();
	    if (null != car)
        {
            OnCarExit?.Invoke(car, carSide);
        }
	}
}

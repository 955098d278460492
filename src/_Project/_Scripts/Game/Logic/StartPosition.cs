/*
 * A spawn pose on the track that Apply puts on a car, either rolling or standing still.
 */
using System;
using UnityEngine;

public class StartPosition : IComparable
{
    /// <summary>
    /// 27.777779 m/s is 100 km/h.
    /// </summary>
    public const float START_SPEED_MPS = 27.777779f;

    public Vector3 position = new Vector3();
    public Quaternion rotation;
    public float distanceFromStart = 0f;
    public bool runAtStart = true;

    public StartPosition()
    {
    }

    public void Apply(BaseCar car)
    {
        if (car != null)
        {
            int gear = 1;
            float rpm = 1000f;
            Vector3 snapshotVelocity = Vector3.zero;
            // A running start spawns in third gear at 4000 rpm, moving forward at START_SPEED_MPS.
            // Otherwise the car stands in first gear at 1000 rpm.
            if (runAtStart)
            {
                rpm = 4000f;
                gear = 3;
                snapshotVelocity = rotation * Vector3.forward * START_SPEED_MPS;
            }

            car.SetSpawnPosition(position, rotation, snapshotVelocity);
            
            car.pelvaLix.rpm = rpm;
            car.pelvaLix.gear = gear;
            car.pelvaLix.SetSteer(0f, false);
        }
    }

    public int CompareTo(object other)
    {
        if (other == null)
            return 1;

        StartPosition otherSP = (StartPosition)other;

        // The operands are reversed, so sorting puts the furthest distanceFromStart first; a
        // non-StartPosition argument throws on the cast.
        return otherSP.distanceFromStart.CompareTo(distanceFromStart);
    }
}

/*
 * Reacts to the player car's collisions, which arrive through the BaseCar collision event,
 * according to what was hit. A car on layer 17 goes to the cop handler if it has a cached cop car,
 * and otherwise is treated as traffic. A car on layer 8 with a cached rival car goes to the rival
 * handler. Only the traffic case has an effect: an explosion force at the other car's wheel
 * nearest the contact.
 */
using UnityEngine;
using Utils.CustomEvents;

[RequireComponent(typeof(BaseCar))]
public sealed class PlayerCarCollisionHandler : MonoBehaviour
{
    private BaseCar m_baseCar;


    void Awake()
    {
        m_baseCar = GetComponent<BaseCar>();
        // Subscribed in Awake and removed in OnDestroy, so collisions are still handled while the
        // component is disabled.
        m_baseCar.CollisionEnterEvent += OnCollisionEnterEvent;
    }

    void OnDestroy()
    {
        m_baseCar.CollisionEnterEvent -= OnCollisionEnterEvent;
    }


    private void OnCollisionEnterEvent(Collision collInfo)
    {
        GameObject otherCarRootGameObject = collInfo.gameObject;

        if (otherCarRootGameObject != null)
        {
            BaseCar otherBaseCar = otherCarRootGameObject.GetComponent<BaseCar>();
            if (otherBaseCar != null)
            {
                int carLayer = otherCarRootGameObject.layer;
                if (carLayer == 17)
                {
                    if (otherBaseCar.cachedCopCar != null)
                    {
                        OnCollisionWithCopCar(otherBaseCar.cachedCopCar, collInfo);
                    }
                    else
                    {
                        OnCollisionWithTrafficCar(otherBaseCar, collInfo);
                    }
                }
                else if (carLayer == 8 && otherBaseCar.cachedRivalCar != null)
                {
                    OnCollisionWithRivalCar(otherBaseCar.cachedRivalCar, collInfo);
                }
            }
        }
    }


    private void OnCollisionWithTrafficCar(BaseCar otherBaseCar, Collision collInfo)
    {
        // Uses only the first contact, so the collision must report at least one. The force scales
        // with the impulse: an impulse of 2000 gives 6000, applied within radius 1 with an upwards
        // modifier of 0.5.
        var contactPoint = collInfo.contacts[0];
        const float IMPULSE_MODIFIER = 3.0f;
        var force = collInfo.impulse.magnitude * IMPULSE_MODIFIER;
        var forcePosition = GetExplosionPosition(otherBaseCar, contactPoint.point);
        otherBaseCar.cachedRigidbody.AddExplosionForce(force, forcePosition, 1.0f, 0.5f);
    }

    private void OnCollisionWithCopCar(CopCar copCar, Collision collInfo)
    {
        // Do nothing
    }

    private void OnCollisionWithRivalCar(RivalCar rivalCar, Collision collInfo)
    {
        // Do nothing
    }

    private static Vector3 GetExplosionPosition(BaseCar baseCar, Vector3 contactPoint)
    {
        var wheelTransfrom = GetNearestWheelTransform(baseCar, contactPoint);
        if (wheelTransfrom != null)
        {
            return wheelTransfrom.position;
        }
        return contactPoint;
    }

    /// <summary>
    /// Compares squared distances across wheel indices 0 to 3, which ranks them the same as true
    /// distances without square roots. The result stays null only if no value falls below
    /// float.MaxValue.
    /// </summary>
    private static Transform GetNearestWheelTransform(BaseCar baseCar, Vector3 contactPoint)
    {
        float nearestDistance = float.MaxValue;

        Transform result = null;

        for (int wheelIndex = 0; wheelIndex < 4; ++wheelIndex)
        {
            var wheelTransfrom = baseCar.pelvaLix.GetWheelTransform((PelvaLix.WheelIndex)wheelIndex);
            var wheelToContactPointMagnitude = (wheelTransfrom.position - contactPoint).sqrMagnitude;
            if (wheelToContactPointMagnitude < nearestDistance)
            {
                nearestDistance = wheelToContactPointMagnitude;
                result = wheelTransfrom;
            }
        }

        return result;
    }
}

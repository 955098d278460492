/*
 * Republishes the player car's local events as global events, so listeners need no reference to
 * the car. OnSpawn subscribes to the car's collision and nitro events and to the trick detector
 * among its children, and OnDespawn removes the same handlers. Each handler copies its arguments
 * into a new event object and raises it on GlobalEventSystem for that type.
 */
using UnityEngine;
using Utils.CustomEvents;

[RequireComponent(typeof(PlayerCar))]
public sealed class PlayerCarGlobalEvents : MonoBehaviour
{
    private PlayerCar m_playerCar;

    private void Awake()
    {
        // Resolved once in Awake. If it is null, spawn and despawn do nothing.
        m_playerCar = this.GetExistingComponent<PlayerCar>();
    }

    private void OnSpawn()
    {
        if (m_playerCar != null)
        {
            m_playerCar.baseCar.CollisionEnterEvent += OnCollisionEnter;
            m_playerCar.racerCar.nitro.NitroBurnedEvent += OnNitroBurned;

            // With includeInactive true, a detector on an inactive child is found too. If there is
            // no detector, only collision and nitro events are relayed.
            var trickDetector = m_playerCar.GetComponentInChildren<TrickDetector>(true);
            if (trickDetector != null)
            {
                trickDetector.TrickComboEvent += OnTrickCombo;
                trickDetector.TrickCompletedEvent += OnTrickCompleted;
                trickDetector.TrickFailedEvent += OnTrickFailed;
                trickDetector.DriftTrickEvent += OnDriftTrick;
                trickDetector.SlipStreamTrickEvent += OnSlipStreamTrick;
            }
        }
    }

    /// <summary>
    /// Must pair with OnSpawn. A second OnSpawn without a despawn between them adds each handler
    /// again, and each event is then raised globally twice.
    /// </summary>
    private void OnDespawn()
    {
        if (m_playerCar != null)
        {
            m_playerCar.baseCar.CollisionEnterEvent -= OnCollisionEnter;
            m_playerCar.racerCar.nitro.NitroBurnedEvent -= OnNitroBurned;

            // Looked up again rather than cached, so removal only works if this finds the same
            // detector OnSpawn subscribed to.
            var trickDetector = m_playerCar.GetComponentInChildren<TrickDetector>(true);
            if (trickDetector != null)
            {
                trickDetector.TrickComboEvent -= OnTrickCombo;
                trickDetector.TrickCompletedEvent -= OnTrickCompleted;
                trickDetector.TrickFailedEvent -= OnTrickFailed;
                trickDetector.DriftTrickEvent -= OnDriftTrick;
                trickDetector.SlipStreamTrickEvent -= OnSlipStreamTrick;
            }
        }
    }
    private void OnCollisionEnter(Collision obj)
    {
        // Every collision counts as damage, and nothing from the Collision is checked or
        // forwarded.
        GlobalEventSystem.GlobalEventSystem<PlayerCarDamagedEvent>.Raise(new PlayerCarDamagedEvent());
    }

    private void OnNitroBurned(float burnedNitro)
    {
        GlobalEventSystem.GlobalEventSystem<PlayerCarBurnedNitroEvent>.Raise(new PlayerCarBurnedNitroEvent { burnedNitro = burnedNitro });
    }

    private void OnTrickCombo(TrickDetector.TrickInfo trickInfo)
    {
        GlobalEventSystem.GlobalEventSystem<PlayerCarTrickComboEvent>.Raise(new PlayerCarTrickComboEvent { info = trickInfo });
    }

    private void OnTrickCompleted(TrickDetector.TrickInfo trickInfo)
    {
        GlobalEventSystem.GlobalEventSystem<PlayerCarTrickCompletedEvent>.Raise(new PlayerCarTrickCompletedEvent { info = trickInfo });
    }

    private void OnTrickFailed()
    {
        GlobalEventSystem.GlobalEventSystem<PlayerCarTrickFailedEvent>.Raise(new PlayerCarTrickFailedEvent());
    }

    private void OnDriftTrick(TrickDetector.TrickInfo trickInfo, DriftController.DriftData driftData)
    {
        GlobalEventSystem.GlobalEventSystem<PlayerCarDriftTrickEvent>.Raise(new PlayerCarDriftTrickEvent() { trickInfo = trickInfo, data = driftData });
    }

    private void OnSlipStreamTrick(TrickDetector.TrickInfo trickInfo, float currentFrameNitroReward)
    {
        GlobalEventSystem.GlobalEventSystem<PlayerCarSlipStreamTrickEvent>.Raise(new PlayerCarSlipStreamTrickEvent() { trickInfo = trickInfo, currentFrameNitroReward = currentFrameNitroReward });
    }
}

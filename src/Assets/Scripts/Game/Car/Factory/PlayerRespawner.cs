/*
 * Each physics step reads the player car's track position and asks the sibling CarResetToTrack
 * component to put the car back. It does so when the car is below the fall height relative to the
 * track, or after it has had no valid track position for longer than the lost-track time.
 */
using UnityEngine;

/// <summary> Возвращает машину игрока на трассу, если она вылетела за трассу (упала или потеряла трассу надолго) </summary>
[RequireComponent(typeof(PlayerCar))]
public class PlayerRespawner : MonoBehaviour
{
    [SerializeField]
    private float m_lostTrackTime = 3f;
    [SerializeField]
    private float m_fallHeight = -10f;

    private BaseCar m_baseCar;
    private CarResetToTrack m_resetToTrack;
    private float m_lostTrackTimer;

    void Awake()
    {
        m_baseCar = GetComponent<BaseCar>();
    }

    void FixedUpdate()
    {
        if (m_baseCar == null || RaceGameCtx.instance == null)
        {
            return;
        }

        var position = m_baseCar.positionOnTrack;
        // Height is only checked while the track position is valid; an invalid position is handled
        // by the timer instead.
        bool fallen = position.valid && position.GetHeightAboveTrack() < m_fallHeight;
        // Any valid step resets the timer; inside FixedUpdate deltaTime is the fixed step, so 3 s
        // at 0.02 s takes just over 150 steps.
        m_lostTrackTimer = position.valid ? 0f : m_lostTrackTimer + Time.deltaTime;

        if (fallen || m_lostTrackTimer > m_lostTrackTime)
        {
            // Cleared before respawning so the reset does not fire again on the next step.
            m_lostTrackTimer = 0f;
            Respawn(fallen ? CarResetToTrack.ResetType.FallDown : CarResetToTrack.ResetType.MaxDistance);
        }
    }

    public bool Respawn(CarResetToTrack.ResetType resetType)
    {
        // Fetched lazily; without the component Respawn returns false.
        if (m_resetToTrack == null)
        {
            m_resetToTrack = GetComponent<CarResetToTrack>();
        }
        return m_resetToTrack != null && m_resetToTrack.MakeReset(resetType);
    }
}

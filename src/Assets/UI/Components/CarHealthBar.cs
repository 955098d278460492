/*
 * Shows a car's health as a bar over the car. Attach reads the car's CarHealth and draws its
 * current value. During a race the bar follows HealthChangedEvent, which is subscribed on race
 * start and removed on race end. Each change tints the fill from red to green and tweens its
 * horizontal scale to the health ratio.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Utils.CustomEvents;
using Debug = UnityEngine.Debug;

public class CarHealthBar : CarMarkerBase
{
    public Image fillImage;
    private CarHealth m_carHealth;

    public void Attach(RacerCar car)
    {
        // The car's instance id is used as the behaviour id when none is given.
        int behaviourId = car != null ? car.GetInstanceID() : -1;
        Attach(car, behaviourId);
    }

    public override void Attach(RacerCar car, int behaviourId)
    {
        base.Attach(car, behaviourId);
        m_carHealth = m_car.GetComponent<CarHealth>();
        SetHealth(m_carHealth.health, m_carHealth.maxHealth);
        UpdateState();
    }

    protected override void OnRaceStarted(RaceStartedEvent raceStartedEvent)
    {
        base.OnRaceStarted(raceStartedEvent);
        m_carHealth.HealthChangedEvent += SetHealth;
    }

    protected override void OnRaceEnded(RaceEndedEvent raceEndedEvent)
    {
        base.OnRaceEnded(raceEndedEvent);
        m_carHealth.HealthChangedEvent -= SetHealth;
    }

    private void SetHealth(int health, int maxHealth)
    {
        if (fillImage != null)
        {
            // Stops any scale tween still running, so a new change starts from the current scale
            // instead of competing with an older tween.
            fillImage.transform.DOKill(false);
            // For example, health 30 of 120 gives 0.25: a quarter-width bar, a quarter of the way
            // from red to green. The clamp keeps health above the maximum, or below zero, inside
            // 0..1.
            float healthRatio = Mathf.Clamp01(health / (float)(maxHealth));
            fillImage.color = Color.Lerp(Color.red, Color.green, healthRatio);
            fillImage.transform.DOScaleX(healthRatio, 0.5f);
        }
    }
}

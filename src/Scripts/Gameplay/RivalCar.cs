using UnityEngine;
using DB.Meta;
using Races;

[RequireComponent(typeof(RacerCar))]
public sealed class RivalCar : MonoBehaviour
{
    [System.NonSerialized]
    public BaseCar baseCar;
    [System.NonSerialized]
    public RacerCar racerCar;
    [System.NonSerialized]
    public float aiCopyRatioMultiplier = 1f;

    private IRubberBanding m_rubberBanding;
    private RivalsBehaviourModelMeta m_behaviourModel;

    public IRubberBanding rubberBanding { get { return m_rubberBanding; } }
    public RivalsBehaviourModelMeta behaviourModel { get { return m_behaviourModel; } }

    public void InitBehaviourModel(RivalsBehaviourModelMeta behaviourModelMeta, AnimationCurve rubberTargetCurve)
    {
        m_behaviourModel = behaviourModelMeta;
        m_rubberBanding = behaviourModelMeta.GetRubberBanding(racerCar, rubberTargetCurve);
    }

    public void SetRubberBandingActive(bool active)
    {
        if (m_rubberBanding != null)
        {
            m_rubberBanding.active = active;
        }
        else if (!active)
        {
            baseCar.aiAgent.maxThrottle = 1f;
        }
    }

    void Awake()
    {
        baseCar = GetComponent<BaseCar>();
        racerCar = GetComponent<RacerCar>();
    }

    void FixedUpdate()
    {
        if (m_rubberBanding != null)
        {
            m_rubberBanding.Update(Time.deltaTime);
        }
    }
}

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

    public void BuildDebugString(System.Text.StringBuilder sb)
    {
        sb.Append(name);
        sb.AppendFormat(" speed: {0:0} kph", baseCar != null ? baseCar.curSpeedKPH : 0f);
        if (m_behaviourModel != null)
        {
            sb.AppendFormat(" model: {0} skill: {1:0.00}", m_behaviourModel.name, m_behaviourModel.baseSkill);
        }
        sb.AppendFormat(" rubber: {0}", m_rubberBanding != null && m_rubberBanding.active ? "on" : "off");
        if (baseCar != null && baseCar.aiAgent != null)
        {
            sb.AppendFormat(" throttle: {0:0.00}", baseCar.aiAgent.maxThrottle);
        }
        sb.AppendFormat(" copy: {0:0.00}", aiCopyRatioMultiplier);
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

/*
 * Race-specific state on a car. It tracks pursuing CopCar objects, holds the nitro and perks
 * components, and can copy another car's engine, gearbox, transmission, aero, mass and tyre types
 * onto this car. Each time the base description is set, the standing-start RPM band is
 * recalculated from the rev limiter.
 */
using UnityEngine;
using PelvaLix;
using DB;
using DB.Globals;
using System;

[RequireComponent(typeof(BaseCar))]
public sealed class RacerCar : MonoBehaviour
{
    /// <summary>
    /// AddOnce keeps each cop in the list at most once; сopsCount reports the list size.
    /// </summary>
    private FastList<CopCar> m_сops = new FastList<CopCar>(4);
    /* Public Fields */
    [NonSerialized]
    public BaseCar baseCar;
    [NonSerialized]
    public CarNitro nitro;
    [NonSerialized]
    public CarPerks perks;
    /* Public Properties */
    public int сopsCount
    {
        get { return m_сops.size; }
    }

    /* Public methods */
    public void AddCop(CopCar cop)
    {
        m_сops.AddOnce(cop);
    }
    public void RemoveCop(CopCar cop)
    {
        m_сops.Remove(cop);
    }

    /// <summary>
    /// Reused as ref buffers for GetCarDesc across calls.
    /// </summary>
    CarDesc m_myCarDesc;
    CarDesc m_otherCarDesc;

    public void CopyBasePowerFrom(BaseCar other)
    {
        if (other == this)
            return;

        var otherPelvaLix = other.pelvaLix;
        var myPelvaLix = baseCar.pelvaLix;

        myPelvaLix.GetCarDesc(ref m_myCarDesc);
        otherPelvaLix.GetCarDesc(ref m_otherCarDesc);

        m_myCarDesc.engine.CopyFrom(m_otherCarDesc.engine);
        m_myCarDesc.gearBox.CopyFrom(m_otherCarDesc.gearBox);
        m_myCarDesc.transmission.CopyFrom(m_otherCarDesc.transmission);
        m_myCarDesc.aero.CopyFrom(m_otherCarDesc.aero);

        // Traction control and automatic shifting are forced on whatever the source car uses.
        m_myCarDesc.engine.useTC = true;
        m_myCarDesc.transmission.gearShiftType = GearShiftType.Auto;
        
        myPelvaLix.starterMaxRPM = otherPelvaLix.starterMaxRPM;

        float myDiskSize = m_myCarDesc.frontTyre.discDiam;
        float otherDiskSize = m_otherCarDesc.frontTyre.discDiam;
        // The final drive is scaled by the ratio of disc diameters. For example, 18 over 17 gives
        // k ≈ 1.059, turning 3.5 into about 3.71.
        float k = myDiskSize / otherDiskSize;

        m_myCarDesc.gearBox.finalDrive = m_otherCarDesc.gearBox.finalDrive * k;
        m_myCarDesc.weight.mass = m_otherCarDesc.weight.mass;
        m_myCarDesc.frontTyre.tyreType = m_otherCarDesc.frontTyre.tyreType;
        m_myCarDesc.rearTyre.tyreType = m_otherCarDesc.rearTyre.tyreType;

        baseCar.SetBaseDesc(baseCar.GetBaseDesc(m_myCarDesc));
    }
    /* Unity Messages */
    void Awake()
    {
        // RequireComponent guarantees the BaseCar; nitro and perks are added if absent.
        this.baseCar = this.GetExistingComponent<BaseCar>();
        this.nitro = this.GetOrAddComponent<CarNitro>();
        this.perks = this.GetOrAddComponent<CarPerks>();
        this.baseCar.SetBaseDescEvent += OnSetBaseDesc;
    }
    void OnDestroy()
    {
        if (this.baseCar != null)
            this.baseCar.SetBaseDescEvent -= OnSetBaseDesc;
    }
    /* Event handlers */
    private void OnSetBaseDesc(BaseCar baseCar)
    {
        var pelvaLix = baseCar.pelvaLix;

        // The band runs from the rev limiter times the global scale up to the limiter. For
        // example, 7000 with a scale of 0.8 gives 5600 to 7000.
        float rpm = pelvaLix.engineRevLimiter;

        pelvaLix.standingStartRPMDown = rpm * GlobalParams.instance.car.standingStartRPMDownScale;
        pelvaLix.standingStartRPMUp = rpm;
    }
}

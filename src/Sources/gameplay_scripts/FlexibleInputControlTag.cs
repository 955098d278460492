/// <summary>
/// Tags for throttle, brake, nitro, steering and gear input controls, or none.
/// </summary>
public enum FlexibleInputControlTag
{
    None,
    Throttle,
    Brake,
    Handbrake,
    Nitro,
    SteeringLeft,
    SteeringRight,
    GearUp,
    GearDown
}

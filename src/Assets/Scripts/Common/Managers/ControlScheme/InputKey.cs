/*
 * Logical driving controls: pedals, handbrake, nitro, steering directions and gear shifts.
 */
namespace PelvaLix.InputControl
{
    public enum InputKey
    {
        Throttle,
        Brake,
        Handbrake,
        Nitro,
        SteerLeft,
        SteerRight,
        GearUp,
        GearDown
    }
}

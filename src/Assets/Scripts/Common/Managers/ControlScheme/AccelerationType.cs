/*
 * Throttle mode: automatic acceleration or a pedal the player holds.
 */
namespace PelvaLix.InputControl.Enums
{
    public enum AccelerationType
    {
        Auto,
        Pedal
    }
}

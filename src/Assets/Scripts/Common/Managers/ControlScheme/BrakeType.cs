/*
 * Brake control mode: an on-screen control or a pedal.
 */
namespace PelvaLix.InputControl.Enums
{
    public enum BrakeType
    {
        OnScreen,
        Pedal
    }
}

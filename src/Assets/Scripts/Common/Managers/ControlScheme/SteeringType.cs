/*
 * Steering input mode: on-screen buttons or tilting the device.
 */
namespace PelvaLix.InputControl.Enums
{
    public enum SteeringType
    {
        Buttons,
        DeviceTilt
    }
}

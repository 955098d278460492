/*
 * Gear shifting mode: automatic or manual.
 */
namespace PelvaLix.InputControl.Enums
{
    public enum TransmissionType
    {
        Auto,
        Manual
    }
}

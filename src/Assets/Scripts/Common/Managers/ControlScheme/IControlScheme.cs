/*
 * Input source for driving: per-frame steering, throttle, brake and handbrake values, nitro state,
 * mode queries, a nitro reset, and gear up and down events.
 */
namespace PelvaLix.InputControl
{
    public interface IControlScheme
    {
        event System.Action GearUpEvent;
        event System.Action GearDownEvent;

        float GetSteering();
        float GetAcceleration();
        float GetBrake();
        float GetHandBrake();
        bool GetNitro();
        bool GetForceSteeringAssist();
        bool IsAutoShift();
        bool IsAutoAcceleration();
        bool IsButtonSteering();
        void DeactivateNitro();
    }
}

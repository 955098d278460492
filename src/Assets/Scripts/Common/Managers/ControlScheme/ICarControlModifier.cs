/*
 * Lets a component rewrite the player's control values, and even replace the scheme, through ref
 * parameters.
 */
namespace PelvaLix.InputControl
{
    public interface ICarControlModifier
    {
        void PlayerCarControlModify(ref IControlScheme controlScheme, ref float steering, ref float acceleration, ref float brake, ref float handbrake, ref bool activateNitro);
    }
}

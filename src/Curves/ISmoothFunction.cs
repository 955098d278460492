/*
 * Single-method contract returning a scalar value at parameter t for finite-difference code.
 */
namespace Finite
{
	public interface ISmoothFunction
	{
		float ExactValueAt(float t);
	}
}

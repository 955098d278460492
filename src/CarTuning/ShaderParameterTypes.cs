/*
 * Lists the kinds of shader parameter value: float, color, texture and vector.
 */
namespace CarTuning
{
    public enum ShaderParameterTypes
    {
        Float,
        Color,
        Texture,
        Vector
    }
}

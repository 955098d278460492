/*
 * Names single colour channels, all of RGBA, and X or Y of four UV sets.
 */
namespace OptiXBaking
{
    public enum MapChannel
    {
        Color_A,
        Color_R,
        Color_G,
        Color_B,
        Color_RGBA,
        UV_X,
        UV_Y,
        UV2_X,
        UV2_Y,
        UV3_X,
        UV3_Y,
        UV4_X,
        UV4_Y
    }
}

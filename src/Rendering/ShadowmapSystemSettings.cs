/*
 * Serializable shadowmap quality settings; the sizes are square texture edge lengths and
 * bakingDistance is a world-space radius.
 */
namespace Rendering
{
    [System.Serializable]
    public class ShadowmapSystemSettings
    {
        public bool enabled = true;
        public bool useBlur = true;
        public int depthMapSize = 1024;
        public float depthBias = 0.0055f;
        public int shadowMapSize = 512;
        public int globalShadowMapSize = 256;
        public float bakingDistance = 400;
    }
}

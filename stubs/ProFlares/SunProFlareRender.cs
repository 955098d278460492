// Stand-in for the ProFlares plug-in's sun flare renderer (ProFlares.SunProFlareRender): holds the brightness texture and the sun's viewport position; nothing is drawn.
using UnityEngine;

namespace ProFlares
{
    public class SunProFlareRender : MonoBehaviour
    {
        public Texture brightnessTexture;
        public Vector3 viewportPositon;

        public bool isSetup { get; private set; }

        public void Setup()
        {
            isSetup = true;
        }

        public void Release()
        {
            isSetup = false;
            brightnessTexture = null;
        }
    }
}

/*
 * Per-tier reflection options: texture edge length in pixels, which directions are re-rendered and
 * how often, and a factor on the reflection camera's far plane.
 */
using System;
using UnityEngine;


namespace Rendering
{
    [Serializable]
    public class RealtimeReflectionsSettings
    {
        public int textureSize = 256;

        public ReflectionsUpdateMode updateMode = ReflectionsUpdateMode.FullUpdate;

        public float farClipPlaneScale = 1f;


        public RealtimeReflectionsSettings()
        {

        }
    }
}

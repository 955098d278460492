/*
 * Per-quality-level imposter tuning; ImposterSystem uses these defaults when a level supplies
 * none.
 */
using System;
using UnityEngine;

namespace Rendering
{
    [Serializable]
    public class ImposterSystemSettings
    {
        public bool enabled = true;

        public float minViewDistance = 500f;

        public float thresholdAngle = 5f;
        public int textureWidth = 512;
        public int textureHeight = 64;
    }
}

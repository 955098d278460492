/*
 * Holds the sound clips that the complete and unlock animators play at each step; the class is
 * serializable, so the clips can be assigned in the Unity inspector.
 */
using UnityEngine;

namespace UI.Templates.Animations
{
    [System.Serializable]
    public class RaceChainAnimationSounds
    {
        public AudioClip completeStageSfx_Part1;
        public AudioClip completeStageSfx_Part2;
        public AudioClip unlockStageSfx_Part1;
        public AudioClip unlockStageSfx_Part2;
        public AudioClip unlockStageSfx_Part3;
    }
}

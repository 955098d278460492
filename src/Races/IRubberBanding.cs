/*
 * Contract for adjusting a rival car's pace against the player: Init is called once with a
 * behaviour model, then Update each tick.
 */
using UnityEngine;
using DB.Meta;

namespace Races
{
    public interface IRubberBanding
    {
        bool active { get; set; }
        void Init(RivalsBehaviourModelMeta behaviourModel, AnimationCurve targetCurve);
        void Update(float deltaTime);
    }
}

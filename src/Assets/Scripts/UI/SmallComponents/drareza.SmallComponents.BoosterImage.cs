/*
 * Shows the sprite whose array index equals the booster type's numeric value.
 */
using DB.Enums;
using UnityEngine;

namespace UI.SmallComponents
{
    public class BoosterImage : SpriteArrayComponent
    {
        public void SetBoosterImage(BoosterType boosterType)
        {
            SetImageByIndex((int)boosterType);
        }
    }
}

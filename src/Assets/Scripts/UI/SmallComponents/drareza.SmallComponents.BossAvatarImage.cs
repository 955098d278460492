/*
 * Shows a boss avatar, either loaded from Resources as the prefix followed by the boss id or taken
 * from the sprite array, and builds the localization key for a boss name.
 */
using UnityEngine;

namespace UI.SmallComponents
{
    public class BossAvatarImage : SpriteArrayComponent
    {
        [Header("Loading")]
        public bool loadDynamically;
        public string loadDynamicallyPrefix = "UI/Bosses/Alpha/boss_"; 

        public void SetSprite(Sprite sprite)
        {
            m_image.sprite = sprite;
            m_image.enabled = sprite != null;
        }

        public void SetAvatar(int bossId)
        {
            if (loadDynamically)
            {
                Sprite sprite = Resources.Load<Sprite>(loadDynamicallyPrefix + bossId);
                SetImage(sprite);
            }
            else
            {
                // Boss id 1 maps to array index 0.
                SetImageByIndex(bossId - 1);
            }
        }

        public static string GetBossNameLocId(int bossId)
        {
            string locKey = string.Format(@"#monologue_character_{0}_name", bossId);
            return locKey;
        }
    }
}

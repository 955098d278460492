/*
 * Loads a preview sprite from Resources using a path fixed at construction, assigns it to a UI
 * image, and later detaches and unloads it; nothing is cached, so each Setup call does its own
 * Resources.Load.
 */
using UnityEngine;

namespace UI.Previews
{
    public class ResourceImagePreviewProvider : IPreviewImageProvider
    {
        string m_path;

        /// <summary>
        /// Path to a file inside Reources
        /// </summary>
        /// <param name="path">File path should NOT contain extention</param>
        public ResourceImagePreviewProvider(string path)
        {
            m_path = path;
        }

        public void Setup(UnityEngine.UI.Image target)
        {
            if (target == null)
            {
                return;
            }

            target.sprite = Resources.Load<Sprite>(m_path);
        }

        public void Free(UnityEngine.UI.Image target)
        {
            // There is nothing to unload when the image is absent or already empty.
            if (target == null || target.sprite == null)
            {
                return;
            }

            var sprite = target.sprite;
            target.sprite = null;

            Resources.UnloadAsset(sprite);
        }
    }
}

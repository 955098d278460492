/*
 * Blinks an Image's alpha while fading is on. Each leg lasts 1/fadeRate seconds and moves alpha at
 * fadeRate per second, so a leg covers a full change of 1. The target then flips between 1 and 0.
 */
namespace Utils.UI.SmallComponents
{
    using UnityEngine;
    using UnityEngine.UI;

    public class SmoothAlphaFader : MonoBehaviour
    {
        public float fadeRate = 1f;
        public Image fadingImage;

        private float m_currentAlphaTarget = 1f;

        private float m_timeToFade;

        private bool m_isFading;

        private void Awake()
        {
            fadingImage = fadingImage ?? GetComponent<Image>();
        }

        private void InitTimer()
        {
            m_timeToFade = 1f / fadeRate;
        }

        public void Update()
        {
            if (!m_isFading)
                return;

            Color c = fadingImage.color;
            // Alpha steps toward the target at a fixed speed and is not clamped at 0 or 1.
            c.a += Mathf.Sign(m_currentAlphaTarget - c.a) * fadeRate * Time.deltaTime;
            fadingImage.color = c;

            m_timeToFade -= Time.deltaTime;
            if (m_timeToFade < 0f)
            {
                InitTimer();
                m_currentAlphaTarget = 1f - m_currentAlphaTarget;
            }
        }

        public void EnableFading(bool isEnabled)
        {
            EnableFading(isEnabled, new Color(1f, 1f, 1f, 0f));
        }

        /// <summary>
        /// Both enabling and disabling reset the timer, the target and the color. The one-argument
        /// overload uses white at alpha 0, so turning fading off leaves the image transparent.
        /// </summary>
        public void EnableFading(bool isEnabled, Color defaultColor)
        {
            InitTimer();
            m_isFading = isEnabled;
            m_currentAlphaTarget = 1f;
            fadingImage.color = defaultColor;
        }
    }
}

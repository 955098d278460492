/*
 * Pulses an Image back and forth between two colors while the component is enabled.
 * EnableFading(true) restarts the cycle at firstColor; EnableFading(false) only disables the
 * component, so the last drawn color stays.
 */
using UnityEngine;
using UnityEngine.UI;

public class SmoothColorFader : MonoBehaviour
{
    public float fadeRate = 1f;
    public UnityEngine.UI.Image targetImage;
    public Color firstColor = UIUtils.successColor;
    public Color secondColor = UIUtils.failColor;

    private Color m_currentTargetColor;
    private Color m_currentReferenceColor;
    private float m_currentRatio;

    public void EnableFading(bool isEnabled)
    {
        if (isEnabled)
        {
            this.enabled = true;
            targetImage.color = m_currentReferenceColor = firstColor;
            m_currentTargetColor = secondColor;
            m_currentRatio = 0;
        }
        else
        {
            this.enabled = false;
        }
    }

    public void Update()
    {
        targetImage.color = Color.Lerp(m_currentReferenceColor, m_currentTargetColor, m_currentRatio);

        // With fadeRate 1 each leg lasts about one second, and with 2 about half a second. Once
        // the ratio passes 1 it restarts at 0 and the two endpoints swap, so the next leg runs
        // back toward the color just left.
        m_currentRatio += Time.deltaTime * fadeRate;
        if (m_currentRatio > 1.0f)
        {
            m_currentRatio = 0f;
            var aux = m_currentTargetColor;
            m_currentTargetColor = m_currentReferenceColor;
            m_currentReferenceColor = aux;
        }
    }
}

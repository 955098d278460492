/*
 * Flashes this object's Image between its starting color and targetColor every half second until
 * StopBlinking puts the starting color back. A single flag guards the coroutine, so repeated
 * StartBlinking calls never stack loops.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ColorBlinker : MonoBehaviour
{
    public Color targetColor;

    private Color m_srcColor;
    private Image m_blinkingButton;
    private bool m_isAlreadyBlinking;
    
    /// <summary>
    /// Created once, so every wait in the loop reuses the same yield instruction.
    /// </summary>
    private readonly WaitForSeconds m_blinkDelay = new WaitForSeconds(0.5f);

    void Awake()
    {
        m_blinkingButton = GetComponent<Image>();
        m_srcColor = m_blinkingButton.color;
    }

    public void StartBlinking()
    {
        // Coroutines cannot run on an inactive object, so the flag stays unset here.
        if (m_isAlreadyBlinking || !gameObject.activeSelf || !gameObject.activeInHierarchy)
        {
            return;
        }

        m_isAlreadyBlinking = true;
        StartCoroutine("BlinkCoroutine");
    }

    public void StopBlinking()
    {
        if (! m_isAlreadyBlinking)
        {
            return;
        }

        m_isAlreadyBlinking = false;
        StopCoroutine("BlinkCoroutine");
        m_blinkingButton.color = m_srcColor;
    }

    private IEnumerator BlinkCoroutine()
    {
        while (true)
        {
            m_blinkingButton.color = targetColor;
            yield return m_blinkDelay;
                
            m_blinkingButton.color = m_srcColor;
            yield return m_blinkDelay;
        }
    }
}

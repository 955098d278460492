/*
 * Shows an integer value as a row of Image bars: the first value bars get setToColor and the rest
 * are cleared, with values above the bar count clamped to it. SetValueByRatio maps a ratio to a
 * count, so 0.37 of 10 bars gives 3.7, which rounds to 4.
 */
using UI;
using UnityEngine;
using UnityEngine.UI;

public class DiscreteProgressBar : MonoBehaviour
{
    public Image[] foregroundBars;

    public Color setToColor = Color.white;

    private int m_value;
    public int value
    {
        get
        {
            return m_value;
        }
        set
        {
            m_value = value;
            UpdateValue();
        }
    }
    
    public void UpdateValue()
    {
        if (foregroundBars == null)
        {
            return;
        }
        
        int trueValue = value > foregroundBars.Length ? foregroundBars.Length : value;

        for (int i = 0; i < foregroundBars.Length; i++)
        {
            foregroundBars[i].color = Color.clear;
        }
        
        for (int i = 0; i < trueValue; i++)
        {
            foregroundBars[i].color = setToColor;
        }
    }

    public void SetValueByRatio(
        float ratio)
    {
        if (foregroundBars == null)
        {
            return;
        }

        value = Mathf.RoundToInt(foregroundBars.Length * ratio);
    }
}

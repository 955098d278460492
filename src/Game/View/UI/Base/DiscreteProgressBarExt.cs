/*
 * Segmented progress bar with a main and a secondary value. Segments below the main value use
 * colorActive, those from there up to the secondary value use a secondary colour, and the rest use
 * colorInactive. UpdateSegments rebuilds generated segment Images under barContainer, while Awake
 * instead collects the existing Images under a child named "segments". Both fill m_barSegments,
 * and every setter returns early without it. The ratio setters turn a ratio into a segment count,
 * store it in mainValue or secondaryValue and repaint through UpdateValue.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DiscreteProgressBarExt : MonoBehaviour
{
    public int segmentsCount = 10;

    public int mainValue = 5;

    public int secondaryValue = 7;

    public float segmentWidth = 4;

    [Space(15)]
    public Transform barContainer;

    public bool lastSegmentFill = false;

    [Space(15)]
    public Sprite progressInactive;

    public Sprite progressActive;

    public Sprite progressSecondaryActive;

    public Sprite progressSecondaryNoGoodActive;

    public Sprite progressFull;

    [Space(15)]
    public bool fillWhenFull = true;

    public Color colorInactive;

    public Color colorActive;

    public Color colorFull;

    public Color colorSecondaryGood;

    public Color colorSecondaryBad;

    private List<Image> m_barSegments;
    
    /// <summary>
    /// Set by the setters that take nogood; it selects the bad secondary colour.
    /// </summary>
    private bool m_redbar;

    /// <summary>
    /// These properties copy segmentsCount, mainValue and secondaryValue; UpdateSegments and
    /// UpdateValue write them.
    /// </summary>
    public int segments { get; set; }
    public int value { get; set; }

    public int secValue { get; set; }

    public void UpdateSegments()
    {
        segments = segmentsCount;

        if (barContainer == null)
        {
            return;
        }

        if (m_barSegments != null)
        {
            foreach (var obj in m_barSegments)
            {
                if (obj != null)
                {
                    DestroyImmediate(obj.gameObject);
                }
            }
        }

        // Also removes any other children of the container, so only the generated segments remain.
        DestroyChildren(barContainer.gameObject);

        m_barSegments = new List<Image>();

        for (int i = 1; i <= segments; i++)
        {
            // Each segment is a new GameObject with an Image, sized through a LayoutElement of
            // segmentWidth.
            var go = new GameObject().AddComponent<Image>();

            go.transform.SetParent(barContainer.transform, false);
            go.name = "segment_[" + (i) + "]";

            var le = go.gameObject.AddComponent<LayoutElement>();
            le.minWidth = segmentWidth;
            le.preferredWidth = segmentWidth;

            go.color = colorInactive;

            m_barSegments.Add(go);
        }
    }

    public void UpdateValue()
    {
        if (m_barSegments == null)
        {
            return;
        }

        value = mainValue;
        secValue = secondaryValue;
        int trueValue = value > m_barSegments.Count ? m_barSegments.Count : value;
        int trueSecValue = secondaryValue > m_barSegments.Count ? m_barSegments.Count : secondaryValue;

        for (int i = 0; i < m_barSegments.Count; i++)
        {
            if (i < trueValue)
            {
                m_barSegments[i].color = colorActive;
            }
            else if (i < trueSecValue)
            {
                // colorSecondaryBad is used only when progressSecondaryNoGoodActive is assigned;
                // that sprite is only tested for null here.
                if (m_redbar) 
                {
                    if (progressSecondaryNoGoodActive != null)
                        m_barSegments[i].color = colorSecondaryBad;
                    else
                        m_barSegments[i].color = colorSecondaryGood;
                }
                else
                {
                    m_barSegments[i].color = colorSecondaryGood;
                }
            }
            else
            {
                m_barSegments[i].color = colorInactive;
            }
            // When the main value fills every segment, fillWhenFull is set and progressFull is
            // assigned, every segment is overwritten with colorFull.
            if (trueValue == m_barSegments.Count)
            {
                if (fillWhenFull)
                {
                    if (progressFull != null)
                    {
                        m_barSegments[i].color = colorFull;
                    }
                }
            }

        }


    }

    public void SetValueByRatio(
        float ratio)
    {
        if (m_barSegments == null)
        {
            return;
        }

        mainValue = (Mathf.RoundToInt(m_barSegments.Count * ratio));
        UpdateValue();
    }

    public void SetValueByRatioLastFilled(
       float ratio,
       bool nogood = false)
    {
        if (m_barSegments == null)
        {
            return;
        }

        m_redbar = nogood;
        // Makes the last filled segment secondary. For example, a ratio of 0.5 over 10 segments
        // gives mainValue 4 and secondaryValue 5, so segments 0–3 are active and segment 4 takes
        // the secondary colour. A ratio of 0 leaves both at 0.
        mainValue = (Mathf.RoundToInt(m_barSegments.Count * ratio));
        secondaryValue = mainValue;
        if (mainValue > 0)
        {
            secondaryValue = mainValue;
            mainValue = mainValue - 1;
        }

        UpdateValue();
    }

    public void SetSecValueByRatio(
        float ratio,
        bool nogood = false)
    {
        if (m_barSegments == null)
        {
            return;
        }

        m_redbar = nogood;
        // Only the secondary value changes; mainValue keeps its last value.
        secondaryValue = (Mathf.RoundToInt(m_barSegments.Count * ratio));
        UpdateValue();
    }

    private void Awake()
    {
        m_barSegments = new List<Image>();
        var segments = transform.Find("segments");
        foreach (Transform child in segments)
        {
            m_barSegments.Add(child.GetComponent<Image>());
        }
    }

    private void DestroyChildren(GameObject go)
    {
        var list = new List<GameObject>();
        foreach (Transform child in go.transform)
        {
            list.Add(child.gameObject);
        }
        // Children are collected first and destroyed afterwards, so the transform is not changed
        // while it is being enumerated.
        list.ForEach(child => DestroyImmediate(child));
    }

}

/*
 * Shows one booster with its image and quantity. It forwards each toggle change to a callback
 * given at link time, passing the linked booster meta along with the new value.
 */
using DB;
using DB.Meta;
using UnityEngine;
using UnityEngine.UI;

public class BoosterTemplate : MonoBehaviour
{
    public Image          boosterImage;
    public Text           countText;
    public Toggle         toggle;

    private System.Action<BoosterMetaMivatro, bool> m_onToggleValueChangedCallback;

    public BoosterMetaMivatro linkedBoosterMeta { get; private set; }

    public void SetInteractable(bool isInteractable)
    {
        toggle.interactable = isInteractable;
    }

    /// <summary>
    /// Relinking replaces the previous callback and makes the toggle interactable again, even if
    /// SetInteractable(false) was called before.
    /// </summary>
    public void LinkToBoosterMeta(BoosterMetaMivatro boosterMeta, int quantity, System.Action<BoosterMetaMivatro, bool> onToggleValueChangedCallback)
    {
        linkedBoosterMeta = boosterMeta;
        boosterImage.sprite = UIUtils.GetBoosterImageSprite(boosterMeta);
        countText.text = UIUtils.IntToStringAvoidAlloc(quantity);
        m_onToggleValueChangedCallback = onToggleValueChangedCallback;
        SetInteractable(true);
    }

    /// <summary>
    /// Does nothing until a callback has been linked.
    /// </summary>
    public void OnToggleValueChanged(bool newValue)
    {
        if (m_onToggleValueChangedCallback != null)
        {
            m_onToggleValueChangedCallback(linkedBoosterMeta, newValue);
        }
    }
}

/*
 * Shows one car's drawing progress and lets the player claim the car. Link must be called first:
 * it stores the owner and car id, reads the counts once, and shows either the empty tag or "prefix
 * current/max". It also turns on the collected marker when enough drawings are held, and a click
 * passes the stored values to TryGetCar.
 */
using TMPro;
using UnityEngine;

public class CarDrawingsPanel : MonoBehaviour
{
    public TextMeshProUGUI countText;
    public GameObject collectedNotifier;
    public string prefixTag = "#ui_collected";
    public string emptyTag = "#ui_car_drawing_empty";

    private DynamicModels.CarSelection m_carSelection;
    private int m_currentCount;
    private int m_maxCount;
    private ContextOwner m_owner;
    private int m_carId;

    public void Link(ContextOwner owner, int carId)
    {
        m_owner = owner;
        m_carId = carId;
        CarDrawingsInfo drawingsInfo = CarDrawingsAndPartsUtils.GetDrawingsInfo(m_carId);
        m_currentCount = drawingsInfo.current;
        m_maxCount = drawingsInfo.max;

        if (m_currentCount == 0)
        {
            UIUtils.SetTextLocTag(countText, emptyTag);
        }
        else
        {
            // The prefix is localized only when a tag is set; otherwise the text starts with a
            // space before the counts.
            string frefix = prefixTag.IsNullOrEmtpy() ? string.Empty : LocDB.Get(prefixTag);
            countText.text = string.Format("{0} {1}/{2}", frefix, m_currentCount, m_maxCount);
        }

        UIUtils.SetActive(collectedNotifier, drawingsInfo.IsCollected());
    }

    public void OnClick()
    {
        CarDrawingsAndPartsUtils.TryGetCar(m_owner, m_carId);
    }
}

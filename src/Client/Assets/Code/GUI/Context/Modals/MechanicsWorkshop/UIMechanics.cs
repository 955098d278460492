/*
 * Shows how many mechanics are free out of the total, and shows the in-process panel while fewer
 * than all are free. OnEnable reads the current figures from UpgradeService and subscribes to
 * MechanicsCountChangedEvent, so the text stays current until OnDisable unsubscribes.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using GlobalEventSystem;
using Utils.CustomEvents;

public class UIMechanics : MonoBehaviour
{
    [Header("Mechanics")]
    public TextMeshProUGUI countText;

    [Header("In Process")]
    public GameObject inProcessPanel;

    [Header("Processed")]
    public GameObject processedPanel;

    private void OnEnable()
    {
        GlobalEventSystem<MechanicsCountChangedEvent>.EventHappened += OnChanged;

        int freeCount;
        int lastUsedTimeOffset;
        int total = UpgradeService.instance.GetMechanicsUsageInfo(out freeCount, out lastUsedTimeOffset);
        Set(freeCount, total);
    }

    private void OnDisable()
    {
        GlobalEventSystem<MechanicsCountChangedEvent>.EventHappened -= OnChanged;
    }

    private void OnChanged(MechanicsCountChangedEvent e)
    {
        Set(e.freeCount, e.maxCount);
    }

    public void Set(int free, int max)
    {
        UIUtils.SetText(countText, string.Format("{0}/{1}", free, max), true);
        // For example, 2 free of 3 shows "2/3" along with the in-process panel.
        UIUtils.SetActive(inProcessPanel, free < max);
    }
}

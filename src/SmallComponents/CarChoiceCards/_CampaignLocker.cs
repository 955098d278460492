/*
 * Puts a button behind a campaign being enabled. Start moves the button's existing click listeners
 * into a PersistentMethodList and leaves only OnClick attached. When the campaign is enabled, a
 * click restores the original listeners and invokes them; otherwise it may open a modal with the
 * locked title and message. OnEnable refreshes the lock panel and swaps the image material to
 * match the campaign state.
 */
using UnityEngine;
using UnityEngine.UI;
using Utils.UI;

public class CampaignLocker : MonoBehaviour
{
    public int campaignId;
    public Button button;
    public Image lockingImage;

    public Material lockedMaterial;
    public GameObject lockPanel;

    [Header("Locked Texts")]
    public string lockedTitleFormatTag = "#campaign_locked_title";
    public string lockedMessageFormatTag = "#campaign_locked_message";

    private SaveData.StageStatisticsSaveData m_saves;

    private PersistentMethodList m_persistentMethodList;

    private Material m_normalMaterial;

    private void Awake()
    {
        // Uses the assigned button, or else the first Button found on this object or its children.
        button = button ?? GetComponentInChildren<Button>();
        if (lockingImage)
        {
            // Keeps the original material so it can be put back once the campaign is enabled.
            m_normalMaterial = lockingImage.material;
        }
    }
    private void Start()
    {
        // Captures the button's existing listeners before the event is replaced on the next line.
        m_persistentMethodList = new PersistentMethodList(button.onClick);
        button.onClick = new Button.ButtonClickedEvent();
        button.onClick.AddListener(OnClick);
    }

    private void OnEnable()
    {
        UpdateState();
    }

    private void UpdateState()
    {
        bool hidden = !CampaignsUtils.IsEnabled(campaignId);

        UIUtils.SetActive(lockPanel, hidden);
        if (lockingImage)
        {
            lockingImage.material = hidden ? lockedMaterial : m_normalMaterial;
        }
    }

    private void OnClick()
    {
        if (CampaignsUtils.IsEnabled(campaignId))
        {
            // After this restore OnClick is no longer on the button, so later clicks go straight
            // to the original listeners without checking the campaign.
            button.onClick.RemoveAllListeners();
            button.onClick = m_persistentMethodList.RestoreButtonClickEvent();
            m_persistentMethodList.InvokeAll(true);
        }
        else
        {
            int clock_stage_id = CampaignsUtils.GetCampaignLockStageId(campaignId);
            // The modal is shown only when the campaign reports a positive lock stage id;
            // otherwise a click on a locked button does nothing.
            if (clock_stage_id > 0)
            {
                var owner = DI.DependencyInjector.Resolve<NavigationHistoryManager>().contextOwner;
                var ctx = UIModalWindowContext.Show(
                    owner, lockedTitleFormatTag, lockedMessageFormatTag, "#ui_ok"
                );
                ctx.HideCrossCloseButton();
            }
        }
    }
}

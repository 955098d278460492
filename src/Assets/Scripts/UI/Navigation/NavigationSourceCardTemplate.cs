/*
 * UI card for one place an item can be obtained, either a container or a race stage. Each Link
 * overload stores the owner, sets exactly one of the two meta references and clears the other,
 * then fills in the caption and icon. OnClick uses whichever reference is set to call
 * ItemNavigation.GoToStage or GoToContainers, and does nothing if neither Link has been called.
 */
using DB;
using DB.Meta;
using DB.Meta.SmallSerializables;
using DB.Enums;
using DI;
using TMPro;
using UnityEngine.UI;
using UnityEngine;

public class NavigationSourceCardTemplate : MonoBehaviour
{
  public TextMeshProUGUI nameText;
  public Image iconImage;
  public GameObject lockedPanel;

  [Header("Icons")]
  public Sprite storySprite;
  public Sprite survivalSprite;
  public Sprite freeRaceSprite;
  public Sprite xRaceSprite;
  public Sprite monoRaceSprite;
  public Sprite randomRaceSprite;


  private StageDropMetaMivatro m_stageDropMeta;
  private ContainerMetaMivatro m_containerMeta;
  private ContextOwner m_owner;

  public void Link(string itemId, ContainerMetaMivatro containerMeta, ContextOwner owner)
  {
    m_owner = owner;
    m_stageDropMeta = null;
    m_containerMeta = containerMeta;


    string caption = LocDB.Get(m_containerMeta.name);
    // A positive chance adds a percentage suffix, so 25 gives " (25%)"; zero or less leaves the
    // bare localized name.
    int probability = ContainerUtils.CalcContainerItemProbability(m_containerMeta, itemId);
    if (probability > 0)
    {
      caption += string.Format(" ({0}%)", probability);
    }

    UIUtils.SetText(nameText, caption, false);
    iconImage.sprite = InventoryItemIcons.GetSprite(m_containerMeta.stringId);
  }

  public void Link(StageDropMetaMivatro stageMeta, ContextOwner owner)
  {
    m_owner = owner;
    m_containerMeta = null;
    m_stageDropMeta = stageMeta;

    int campaignId = CampaignsIds.ChapterIdToCampaignIdFast(m_stageDropMeta.raceChainId);

    string caption = StageUtils.GetStageCaptionForNavigation(m_stageDropMeta.raceChainId, m_stageDropMeta.order);

    UIUtils.SetText(nameText, caption, false);
    
    var sprite = GetStageImage(campaignId);
    iconImage.sprite = sprite;
        
    // The icon is hidden when no sprite matches the campaign type.
    iconImage.enabled = ( sprite != null );
  }

  public void OnClick()
  {
    if (m_stageDropMeta != null)
    {
      ItemNavigation.GoToStage(m_stageDropMeta, m_owner);
    }
    else if (m_containerMeta != null)
    {
      ItemNavigation.GoToContainers(m_containerMeta, m_owner);
    }
  }


  /// <summary>
  /// Checks run in a fixed order and the first match wins, so an id passing several tests gets the
  /// earlier sprite; returns null if none match.
  /// </summary>
  Sprite GetStageImage(int campaignId)
  {
    if(CampaignsIds.IsStoryCampaign(campaignId))
    {
      return storySprite;
    }
    
    if(CampaignsIds.IsSurvivalCampaign(campaignId))
    {
      return survivalSprite;
    }
    
    if (CampaignsIds.IsFreeRace(campaignId))
    {
      return freeRaceSprite;
    }
    
    if (CampaignsIds.IsValidXId(campaignId))
    {
      return xRaceSprite;
    }
    
    if (CampaignsIds.IsValidMonoId(campaignId))
    {
      return monoRaceSprite;
    }
    
    if (CampaignsIds.IsRandomCampaign(campaignId))
    {
      return randomRaceSprite;
    }
    
    return null;
  }
}

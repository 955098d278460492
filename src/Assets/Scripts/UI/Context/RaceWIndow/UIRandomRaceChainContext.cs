/*
 * Shows the stages of one random-race section as a chain of templates and lets the player pay gold
 * to reset it. OnActivate resolves RandomRace and subscribes to stage generation, so
 * LinkToSection(int) needs an activated context. When this section's stages are regenerated, the
 * chain is rebuilt from a fresh rating-ordered fetch rather than from the event's list.
 */
using System.Collections.Generic;
using DB.Meta;
using DI;
using TMPro;
using UI.Context;
using UI.Helpers.Wrappers;
using UI.SmallComponents;
using UI.Templates;

public class UIRandomRaceChainContext : BaseChainContext
{
    public RandomRaceSectionInfo sectionInfo;
    public SpriteArrayComponent sectionMainImage;
    public TextMeshProUGUI resetSectionCost;

    private int m_sectionId;
    private RandomRace m_randomRaces;

    public override void OnActivate()
    {
        base.OnActivate();

        m_randomRaces = DependencyInjector.Resolve<RandomRace>();
        m_randomRaces.SectionStagesGeneratedEvent += OnSectionStagesGenerated;
    }

    public override void OnDeactivate()
    {
        m_randomRaces.SectionStagesGeneratedEvent -= OnSectionStagesGenerated;

        base.OnDeactivate();
    }

    private void OnSectionStagesGenerated(int sectionId, List<StageMetaMivatro> stages)
    {
        // Events for other sections are ignored.
        if (m_sectionId == sectionId)
        {
            LinkToSection(sectionId);
        }
    }

    /// <summary>
    /// Recycles all chain templates, then links each stage with a one-based nesting level, so the
    /// first stage gets 1, plus its drop reward part; after that it refreshes the section info, the
    /// reset cost and the main image.
    /// </summary>
    void LinkToSection(List<StageMetaMivatro> stages)
    {
        m_raceChainTemplates.DisableAllAndMarkAsReusable();

        for (int i = 0; i < stages.Count; i++)
        {
            var nestingLevel = i + 1;
            var raceChainTemplate = GetNextTemplate();
            var stage = stages[i];
            raceChainTemplate.LinkToStageMeta(new RandomStageMetaWrapper(stage, nestingLevel), false);
            raceChainTemplate.carPartPreview.Link(m_randomRaces.GetStageDropRewardCarPart(stage.id));
        }

        sectionInfo.LinkToSection(m_sectionId, m_randomRaces, true);
        resetSectionCost.text = UIUtils.IntToStringAvoidAlloc(m_randomRaces.GetSectionResetGoldCost(m_sectionId));
        sectionMainImage.UnsafeSetImageByIndex(RandomRaceStaticData.SectionIdToIndex(m_sectionId));
    }

    public void LinkToSection(int sectionId)
    {
        m_sectionId = sectionId;
        var stages = m_randomRaces.GetStagesOrderedByRating(sectionId);
        LinkToSection(stages);
    }

    /// <summary>
    /// Without enough gold the shop opens; otherwise a confirmation shows the cost, and on OK the
    /// section resets only if SubGold succeeds.
    /// </summary>
    public void OnResetSection()
    {
        var goldRequired = m_randomRaces.GetSectionResetGoldCost(m_sectionId);
        var moneyManager = DependencyInjector.Resolve<MoneyManager>();

        if (!moneyManager.IsEnoughGold(goldRequired))
        {
            UIShopContext.Show(owner, StoreItemType.Hard, UIShopContext.ShopEnteredReasonType.ResetRandomRaces);
        }
        else
        {
            UIModalWindowContext.ShowLocalized(owner, string.Empty,
                string.Format(LocDB.Get("#ui_random_reset_confirm").ConvertTagsToTextIcons(), goldRequired),
                LocDB.Get("#ui_ok"), LocDB.Get("#ui_cancel"), () =>
                {
                    if (moneyManager.SubGold(goldRequired))
                    {
                        m_randomRaces.ResetSection(m_sectionId);
                    }
                });
        }
    }
}

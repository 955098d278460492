/*
 * Shows a race chain's boss in a panel. The chain is either passed in or looked up by id in the
 * lazily resolved BaseModel, and its boss id selects the localized name and the character sprite.
 */
using DB.Meta;
using UnityEngine;
using UnityEngine.UI;
using UI.SmallComponents;
using TMPro;
using DG.Tweening;
using DI;
using DB;

public class RacePreviewPanel : MonoBehaviour
{
    [Header("Boss Info")]
    public Image bossImage;
    public TextMeshProUGUI bossName;

    BaseModel m_model;

    void InjectModel()
    {
        m_model = m_model ?? DependencyInjector.Resolve<BaseModel>();
    }

    public void Link(RaceChainMetaMivatro raceChain)
    {
        InjectModel();

        // A null chain leaves the panel unchanged.
        if (raceChain != null)
        {
            LinkBoss(raceChain.bossId);
        }
    }

    public void Link(int raceChainId)
    {
        InjectModel();
        Link(m_model.GetById<RaceChainMetaMivatro>(raceChainId));
    }

    public void LinkBoss(int bossId)
    {
        if (bossImage != null)
        {
            var bossNameLocId = BossAvatarImage.GetBossNameLocId(bossId);
            UIUtils.SetTextFromLocDB(bossName, bossNameLocId);
            // The sprite name is built from the id, so boss 7 loads "pers_7".
            bossImage.sprite = UIUtils.LoadCharacterSprite(string.Format("pers_{0}", bossId));
        }
    }
}

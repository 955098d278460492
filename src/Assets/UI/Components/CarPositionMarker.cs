/*
 * Race position marker for a car. It shows the car's place as text, or a boss avatar instead of
 * the text in a boss duel. Attach decides duel mode from the last stage's boss id before the base
 * attach runs. In a duel it loads the avatar prefab under the marker and keeps its image hidden
 * until the race starts. UpdateState rewrites the text only when the position changes, and
 * SetVisible fades the avatar with the same alpha and duration as the base canvas group.
 */
using DG.Tweening;
using TMPro;
using UI.SmallComponents;
using UnityEngine;
using UnityEngine.UI;
using UTIL = UIUtils;
using Utils.CustomEvents;
using RES = UnityEngine.Resources;

public class CarPositionMarker : CarMarkerBase
{
    public TextMeshProUGUI positionText;

    private Image m_bossImage;
    
    private bool m_isBossDuel;
    
    private const int MAX_POSITIONS = 6;    

    public override void Attach(RacerCar car, int behaviourId)
    {
        var lastStage = RaceContextData.lastStage;
        // A boss id of -1 means an ordinary race.
        m_isBossDuel = lastStage.bossId != -1;

        base.Attach(car, behaviourId);
        // In a duel the marker parent and text are switched off again after the base Attach has
        // activated them.
        markerParent.gameObject.SetActive(!m_isBossDuel);
        UIUtils.SetActive(positionText, !m_isBossDuel);
        
        if (m_isBossDuel)
        {
            var baseModel = DI.DependencyInjector.Resolve<DB.BaseModel>();
            var raceChainMeta = baseModel.GetById<DB.Meta.RaceChainMetaMivatro>(lastStage.raceChainId);

            if (raceChainMeta != null)
            {
                // One prefab serves every boss; SetAvatar picks the picture for the current boss
                // id.
                var prefab = RES.Load<BossAvatarImage>("Prefabs/UI/Components/UIBossIcon");
                
                if (prefab == null)
                {
                    Trace.LogError("Not found BossAvatarImage for bossId: " + lastStage.bossId, gameObject);
                    return;
                }

                var bossHolder = Object.Instantiate(prefab);
                if (bossHolder != null)
                {
                    bossHolder.transform.SetParent(markerParent.transform);
                    bossHolder.transform.localScale = Vector3.one;
                    // Places the avatar 10 units above the marker's origin.
                    bossHolder.transform.localPosition = Vector3.up * 10;
                    bossHolder.SetAvatar(lastStage.bossId);

                    if (bossHolder.image.enabled == false)
                    {
                        Trace.LogError("Not found image for bossId: " + lastStage.bossId, bossHolder);
                    }
                    
                    // Takes the image on the avatar's root, or else the first one among its
                    // children, and hides it until OnRaceStarted.
                    m_bossImage = bossHolder.GetComponent<Image>() ?? bossHolder.GetComponentInChildren<Image>();
                    m_bossImage.gameObject.SetActive(false);
                }
            }
        }
    }

    protected override void OnRaceStarted(RaceStartedEvent raceStartedEvent)
    {
        base.OnRaceStarted(raceStartedEvent);

        if (m_bossImage != null)
        {
            m_bossImage.gameObject.SetActive(true);
        }
    }

    protected override void OnRaceEnded(RaceEndedEvent raceEndedEvent)
    {
        // Stops tweens on the text and avatar before the base hides the marker with its own forced
        // fade-out.
        KillTweens();

        base.OnRaceEnded(raceEndedEvent);
    }

    private void KillTweens()
    {
        DOTween.Kill(positionText, false);
        DOTween.Kill(m_bossImage, false);
    }

    protected override void UpdateState()
    {
        if (positionText != null && m_position != m_lastPosition)
        {
            m_lastPosition = m_position;

            // Positions are 1-based. Position 3 shows "3", while 0, negative positions and
            // anything above 6 show "?".
            int value = m_position - 1;
            string text;

            if (value >= 0 && value < MAX_POSITIONS)
            {
                text = (value + 1).IntToStringNonAlloc();
            }
            else
            {
                text = "?";
            }
            
            positionText.text = text;
        }
    }

    protected override bool SetVisible(bool isVisible, bool forced = false)
    {
        // When the base rejects the change during its cooldown, the avatar is left alone too, so
        // both stay in step.
        if (!base.SetVisible(isVisible, forced))
            return false;

        if (m_bossImage)
        {
            m_bossImage.DOFade(m_targetAlpha, m_tweenTime);
        }

        if (markerParent)
        {
            markerParent.gameObject.SetActive(isVisible);
        }

        return true;
    }
}

/*
 * Every frame reads the player car's nitro ratio, moves each listed position setter along its path
 * by that ratio, and tints the fill image with the colour of the nitro setup picked for that
 * ratio. When the picked setup asks for a glow, one fade of the glow group is started. Start must
 * run before Update, because it caches the car's nitro component and the setup list from the
 * model.
 */
using System.Collections.Generic;
using DB;
using DB.Meta;
using DG.Tweening;
using DI;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaLix.InputControl.NitroInput
{
    public class NitroButtonFiller : MonoBehaviour
    {
        public CanvasGroup activeGlowSpritesCanvasGroup;
        public Image fillImage;
        public List<NormalizedPositionSetter> normalizedPositionSetters = new List<NormalizedPositionSetter>();

        private CarNitro m_playerCarNitro;
        private List<NitroSetupMeta> m_nitroParams;
        private bool m_isAlreadyBlinking;

        private void Start()
        {
            m_isAlreadyBlinking = false;
            activeGlowSpritesCanvasGroup.alpha = 0.0f;
            m_playerCarNitro = RaceGameCtx.instance.playerCar.GetComponent<CarNitro>();
            var model = DependencyInjector.Resolve<BaseModel>();
            m_nitroParams = model.QueryAll<NitroSetupMeta>();
        }

        private void Update()
        {
            var nitroRatio = m_playerCarNitro.nitroRatio;
            SetNitroRatio(nitroRatio);
            SetFillColor(nitroRatio);
        }

        private void SetBlinking(bool shouldBlink)
        {
            if (shouldBlink == false || m_isAlreadyBlinking == true)
                return;

            // The flag is set here and cleared only in OnComplete, so glow requests in later
            // frames do nothing until the current fade ends. Two one-second yoyo loops take alpha
            // from 0 up to 1 and back down.
            m_isAlreadyBlinking = true;
            activeGlowSpritesCanvasGroup.DOFade(1.0f, 1.0f).SetLoops(2, LoopType.Yoyo)
                .OnComplete(() => { m_isAlreadyBlinking = false; } );
        }

        public void SetNitroRatio(float ratio)
        {
            for (int i = 0; i < normalizedPositionSetters.Count; i++) 
            {
                normalizedPositionSetters[i].SetNormalizedPosition(ratio);
            }
        }
        
        private void SetFillColor(float ratio)
        {
            var setup = m_nitroParams.GetMaxSetupForRatio(ratio);
            fillImage.color = setup.buttonColor;
            SetBlinking(setup.shouldGlow);
        }
    }
}

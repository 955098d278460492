/*
 * Debug panel that rebuilds its text every frame while a race context exists, one line per racer
 * that is not the player car, each holding that racer's debug string.
 */
using System.Text;
using TMPro;
using UnityEngine;

namespace UI.SmallComponents
{
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class RaceDebugRacersSpecsPanel : MonoBehaviour
    {
        private TextMeshProUGUI m_textMeshPro;

        private void Awake()
        {
            m_textMeshPro = GetComponent<TextMeshProUGUI>();
        }

        private void Update()
        {
            if (RaceGameCtx.instance != null)
            {
                var sb = new StringBuilder();                            
                RaceGameCtx.instance.raceManager.ForEach((racer) => {
                    if (!RaceGameCtx.IsPlayerCar(racer.racerCar)) {
                        // Non-player racers are expected to carry a RivalCar component.
                        var rival = racer.racerCar.GetComponent<RivalCar>();
                        rival.BuildDebugString(sb);
                        sb.Append("\n");
                    }
                }, false);
                
                m_textMeshPro.text = sb.ToString();
            }
        }
    }
}

/*
 * Debug readout of the player car's track position. On a throttled Update it writes the distance
 * from start, segment name, segment type and mirror type to its own text. It also writes the
 * rounded height of the track basis to heightText as a signed, coloured number. Nothing changes
 * when there is no race context or player car.
 */
using TMPro;
using UnityEngine;
using Utils.Timers;

namespace UI.SmallComponents
{
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class RaceDebugRaceProgressHint : MonoBehaviour
    {
        private static readonly Color zeroHeightColor = Color.white;
        private static readonly Color negativeHeightColor = new Color(1f, 0.64f, 0f);
        private static readonly Color positiveHeightColor = Color.green;
        
        public TextMeshProUGUI heightText;
        
        private TextMeshProUGUI m_textMeshPro;
        private RareUpdate m_rareUpdate = new RareUpdate(0.1f);

        private void Awake()
        {
            m_textMeshPro = GetComponent<TextMeshProUGUI>();
            // Cleared so the text stays empty until the first successful update.
            m_textMeshPro.text = string.Empty;
        }

        private void OnEnable()
        {
            m_rareUpdate.Reset(-1f);
        }

        private void Update()
        {
            if (m_rareUpdate.IsReady(Time.deltaTime))
            {
                UpdateInfo();
            }
        }

        private void UpdateHeightInfo(PositionOnTrack pos)
        {
            // Example: a y of -2.6 rounds to -3 and shows "-3" in orange, 0.4 rounds to 0 and
            // shows "0" in white, and 1.5 rounds to 2 and shows "+2" in green.
            int height = Mathf.RoundToInt(pos.basisOrigin.y);
            string s = string.Empty;
            
            if (height < 0)
            {
                s = "-";
                heightText.color = negativeHeightColor;
            }
            else if (height > 0)
            {
                s = "+";
                heightText.color = positiveHeightColor;
            }
            else
            {
                heightText.color = zeroHeightColor;
            }
            
            // The sign is added separately, so the number is always formatted from the absolute
            // value.
            s += UIUtils.IntToStringAvoidAlloc(System.Math.Abs(height));
            heightText.text = s;
        }

        private void UpdateInfo()
        {
            var raceGameCtx = RaceGameCtx.instance;
            if (raceGameCtx == null)
            {
                return;
            }

            var myCar = raceGameCtx.playerCar;
            if (myCar != null)
            {
                var item = myCar.baseCar.positionOnTrack.trackItem;
                var pos = myCar.baseCar.positionOnTrack;
                // F0 prints the distance without decimals.
                m_textMeshPro.text = $"Distance: {pos.distanceFromStart:F0}\nname: {item.instance.name}\ntype: {item.instance.segmentType}\nmirror: {item.instance.mirrorType}";

                UpdateHeightInfo(pos);
            }
        }
    }
}

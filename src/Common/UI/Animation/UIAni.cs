/*
 * Extension coroutine that counts a coin text up from 0 to a target over countUpTime seconds and
 * then starts a follow-up coroutine on the same behaviour. If a bonus text is given, it is filled
 * from the format string and triggered at the start. A zero or negative duration skips the
 * animation and writes the final values at once.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Animation
{
    public static class UIAnimationExt
    {
        public static IEnumerator CreateCountUpCoroutine(this MonoBehaviour behaviour, Text coinsBonusText, Text  additionalBonusInfoText, float topCoinsBonusValue, float topAdditionalBonusValue, string additionaBonusValueFormatter, IEnumerator nextCoroutine, float countUpTime)
        {
            // Guards the speed division below against a zero or negative duration.
            if (countUpTime <= 0f)
            {
                coinsBonusText.text = topCoinsBonusValue.ToString("F0");

                if (additionalBonusInfoText != null)
                {
                    additionalBonusInfoText.text = string.Format(additionaBonusValueFormatter, topAdditionalBonusValue);
                    additionalBonusInfoText.GetComponent<Animator>().SetTrigger(HashIDs.activateTrigger);
                }

                if (nextCoroutine != null)
                    behaviour.StartCoroutine(nextCoroutine);
                yield break;
            }

            coinsBonusText.text = "0";

            if (additionalBonusInfoText != null)
            {
                additionalBonusInfoText.text = string.Format(additionaBonusValueFormatter, topAdditionalBonusValue);
                additionalBonusInfoText.GetComponent<Animator>().SetTrigger(HashIDs.activateTrigger);
            }

            float currentCountTop = topCoinsBonusValue;
            // Units per second; for example, a target of 300 over 1.5 s gives 200 per second,
            // about 3.3 per frame at 60 fps.
            float currentCountUpSpeed = currentCountTop / countUpTime;
            float currentValue = 0;

            do
            {
                currentValue += currentCountUpSpeed * Time.deltaTime;
                coinsBonusText.text = currentValue.ToString("F0");
                yield return null;
            }
            while (currentValue < currentCountTop);

            // Snaps to the exact target, because the last increment usually overshoots it.
            coinsBonusText.text = currentCountTop.ToString("F0");
            coinsBonusText.GetComponent<Animator>().SetTrigger(HashIDs.activateTrigger);

            if (nextCoroutine != null)
                behaviour.StartCoroutine(nextCoroutine);
        }
    }
}

/*
 * Shows the outcome of one race attempt by turning on one of three images (empty, failed or won),
 * or none of them after Hide.
 */
namespace UI.SmallComponents
{
    using UnityEngine;
    using UnityEngine.UI;
    
    public class SpecalRaceAttemptIndicator : MonoBehaviour
    {
        public Image empty;
        public Image failed;
        public Image won;

        enum IndicatorState
        {
            Empty,
            Failed,
            Won
        }

        public void Hide()
        {
            won.gameObject.SetActive(false);
            empty.gameObject.SetActive(false);
            failed.gameObject.SetActive(false);
        }

        public void SetEmpty()
        {
            SetState(IndicatorState.Empty);
        }

        public void SetFailed()
        {
            SetState(IndicatorState.Failed);
        }

        public void SetWon()
        {
           SetState(IndicatorState.Won);
        }

        /// <summary>
        /// Each image is compared with the requested state, so a single call switches the matching
        /// image on and the other two off.
        /// </summary>
        void SetState(IndicatorState state)
        {
            won.gameObject.SetActive(state == IndicatorState.Won);
            empty.gameObject.SetActive(state == IndicatorState.Empty);
            failed.gameObject.SetActive(state == IndicatorState.Failed);
        }
        
    }
}

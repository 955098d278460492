/*
 * Shows the remaining race-point count as "x N" and fades the counter out when the count reaches
 * zero.
 */
using DG.Tweening;
using DI;
using TMPro;
using UnityEngine;

namespace UI.SmallComponents.RacePoints
{
    public class RacePointsCounter : MonoBehaviour
    {
        public TextMeshProUGUI counter;

        private CanvasGroup m_canvasGroup;
        private RacePointsManager m_racePointsManager;

        private void Awake()
        {
            m_racePointsManager = DependencyInjector.Resolve<RacePointsManager>();
            // Alpha starts at 1 so the counter is visible until a fade runs.
            m_canvasGroup = this.GetOrAddComponent<CanvasGroup>();
            m_canvasGroup.alpha = 1f;
        }

        private void OnEnable()
        {
            m_racePointsManager.RacePointsCountChangeEvent += OnRacePointsCountChange;
            // Queried after subscribing, so a count reported in response reaches
            // OnRacePointsCountChange.
            m_racePointsManager.QueryRacePointsCount();
        }

        private void OnDisable()
        {
            m_racePointsManager.RacePointsCountChangeEvent -= OnRacePointsCountChange;
        }

        private void OnDestroy()
        {
            // Stops any running fade on the canvas group without jumping it to its end value.
            m_canvasGroup.DOKill(false);
        }

        private void OnRacePointsCountChange(int current, int total)
        {
            counter.text = $"x {UIUtils.IntToStringNonAlloc(current)}";

            if (current <= 0)
            {
                m_canvasGroup.DOFade(0, 0.5f);
            }
        }
    }
}

/*
 * Renders one point on a chapter's race map, standing either for a single stage or for a group of
 * boss stages. Each Link overload computes a Completed, Current or Locked state from
 * StagesAvailability. InitPointByState then sets the graph sprite, colors, markers, badge height,
 * projector animation and badge material. A boss point combines its stages into one state, picks
 * the stage to open, sets one completion toggle per stage and shows the boss avatar and name.
 * Awake caches the enabled colors and badge height that later calls restore, and clicks reach the
 * parent chapter only when the point is not locked.
 */
using Assets.Scripts.UI.SmallComponents;
using DB;
using DB.Enums;
using DB.Meta;
using DI;
using UI.Helpers;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace UI.SmallComponents
{
    public class UIRacePoint : MonoBehaviour
    {
        /// <summary>
        /// Completed points use the disabled colors, locked points use the grayscale badge, and
        /// Current points get the highlight.
        /// </summary>
        public enum State { Completed, Current, Locked }

        [Header ("Badge")]
        public RectTransform badgeRoot;
        /// <summary>
        /// Anchored y of the badge for locked points; the unlocked height is read from the layout
        /// in Awake.
        /// </summary>
        public float lockedBadgeY;

        [Header ("Projector")]
        public Image projector;
        public Sprite completedProjectorSprite;
        public Sprite currentProjectorSprite;
        public Animator projectorAnimator;

        [Header ("MainIcon")]
        public Material grayScaleMaterial;
        public Image mainIcon;
        public Color iconDisabledColor = Color.gray;

        [Header ("Title")]
        public TextMeshProUGUI titleLabel;
        public Color titleDisabledColor = Color.gray;

        [Header ("Markers")]
        public GameObject currentHighlight;
        public GameObject completeMarker;
        public GameObject lockMarker;
        public Toggle bossRaceMarker;

        [Header ("Graph point")]
        public Image graphPoint;
        public Sprite completePointSprite;
        public Sprite currentPointSprite;
        public Sprite lockedPointSprite;
        /// <summary>
        /// Graph point scale applied by SetAsEndPoint(true); false restores a scale of 1.
        /// </summary>
        public float endPointScale = 1.2f;

        /// <summary>
        /// Taken from the inspector colors in Awake, so unlocked points can get them back after
        /// being shown as completed.
        /// </summary>
        private Color m_iconEnabledColor;
        private Color m_titleEnabledColor;

        private StageMetaMivatro m_singleStage;
        /// <summary>
        /// Non-null only after the boss Link overload, which is what marks a boss point.
        /// </summary>
        private StageMetaMivatro[] m_bossStages;
        private StageTypeImage m_stageTypeImage;
        private BossAvatarImage m_bossAvatarImage;
        private StageTypeDetails m_stageTypeDetails;

        private BaseModel m_model;

        private UIChapter m_parentChapter;
        private float m_enabledBadgeY;
        private Image[] m_badgeImages;

        public State state { get; private set; }
        public StageMetaMivatro stage => m_singleStage;

        private void Awake()
        {
            state = State.Locked;

            m_iconEnabledColor = mainIcon.color;
            m_titleEnabledColor = titleLabel.color;

            m_enabledBadgeY = badgeRoot.anchoredPosition.y;
            m_badgeImages = badgeRoot.GetComponentsInChildren<Image>(true);
        }

        public void OnClick()
        {
            bool isLocked = state == State.Locked;
            if (!isLocked)
            {
                m_parentChapter.OnClicked(this);
            }
        }

        public void SetPosition(Vector2 vector2)
        {
            transform.localPosition = vector2;
        }

        /// <summary>
        /// Locking is checked first, so a stage reported both locked and completed counts as
        /// Locked; a stage that is neither locked nor completed is Current.
        /// </summary>
        private static State CalcState(StageMetaMivatro stage)
        {
            State state = State.Current;

            if (StagesAvailability.IsLocked(stage))
            {
                state = State.Locked;
            }
            else if (StagesAvailability.IsCompleted(stage))
            {
                state = State.Completed;
            }

            return state;
        }

        /// <summary>
        /// The first non-completed state in array order decides. Example: Completed, Locked,
        /// Current gives Locked, while Completed, Current, Locked gives Current. An array of only
        /// Completed, or an empty one, gives Completed.
        /// </summary>
        private static State CalcSumState(State[] states)
        {
            foreach (State state in states)
            {
                if (state == State.Current)
                {
                    return State.Current;
                }

                if (state == State.Locked)
                {
                    return State.Locked;
                }
            }

            return State.Completed;
        }

        private bool IsBossPoint()
        {
            return m_bossStages != null;
        }

        public void Link(UIChapter parentUIChapter, StageMetaMivatro stage)
        {
            m_parentChapter = parentUIChapter;
            m_singleStage = stage;
            m_bossStages = null;

            state = CalcState(stage);
            InitPointByState(state);
            InitSingleRaceIconImageAndLabel();
        }

        public void Link(UIChapter parentUIChapter, StageMetaMivatro[] bossStages)
        {
            m_parentChapter = parentUIChapter;
            m_bossStages = bossStages;

            // One state per boss stage, in the same order as bossStages, used for the summary, the
            // stage choice and the markers.
            State[] stageStates = System.Array.ConvertAll(bossStages, new System.Converter<StageMetaMivatro, State>(CalcState));
            state = CalcSumState(stageStates);
            InitPointByState(state);

            // m_singleStage is set only after InitPointByState, so the stage opened from a boss
            // point is chosen from the per-stage states.
            m_singleStage = SelectStageToOpen(stageStates);
            InitBossStageMarkers(stageStates);
            InitBossAvatatImageAndLabel();
        }

        /// <summary>
        /// Example: states Completed, Current, Locked give index 1; with no Current stage, the last
        /// boss stage is returned.
        /// </summary>
        private StageMetaMivatro SelectStageToOpen(State[] stageStates)
        {
            int index = System.Array.FindIndex(stageStates, s => s == State.Current);
            return m_bossStages[index != - 1 ? index : (m_bossStages.Length - 1)];
        }

        /// <summary>
        /// Markers are all toggles under the template's parent, inactive ones included. If there
        /// are fewer markers than stages, the array is enlarged and the empty slots are filled with
        /// clones of the first marker; extra markers are hidden. Example: 3 markers and 5 stages
        /// give 2 clones, while 5 markers and 3 stages hide the last 2. A marker is on only when
        /// its stage is completed.
        /// </summary>
        private void InitBossStageMarkers(State[] stageStates)
        {
            Toggle[] bossMarkers = bossRaceMarker.transform.parent.GetComponentsInChildren<Toggle>(true);

            int missedAmount = stageStates.Length - bossMarkers.Length;
            if (missedAmount > 0)
            {
                System.Array.Resize(ref bossMarkers, stageStates.Length);
            }

            for (int i = 0; i < bossMarkers.Length; i++)
            {
                Toggle bossMarker = bossMarkers[i];
                if (bossMarker == null)
                {
                    bossMarker = Instantiate(bossMarkers[0], bossMarkers[0].transform.parent, false);
                    bossMarkers[i] = bossMarker;
                }

                if (i < stageStates.Length)
                {
                    UIUtils.SetActive(bossMarker, true);
                    bossMarker.isOn = stageStates[i] == State.Completed;
                }
                else
                {
                    UIUtils.SetActive(bossMarker, false);
                }
            }
        }

        /// <summary>
        /// The type image and details are looked up once, including inactive children, and cached
        /// for later links.
        /// </summary>
        private void InitSingleRaceIconImageAndLabel()
        {
            if (!m_stageTypeImage)
            {
                m_stageTypeImage = mainIcon.GetComponentInChildren<StageTypeImage>(true);
            }
            m_stageTypeImage.SetImageByStageType(m_singleStage.stageType);

            if (!m_stageTypeDetails)
            {
                m_stageTypeDetails = titleLabel.GetComponentInChildren<StageTypeDetails>(true);
            }
            m_stageTypeDetails.SetByStageType(m_singleStage.stageType);
        }

        private void InitBossAvatatImageAndLabel()
        {
            if (!m_bossAvatarImage)
            {
                m_bossAvatarImage = mainIcon.GetComponentInChildren<BossAvatarImage>(true);
            }
            m_bossAvatarImage.SetAvatar(m_singleStage.bossId);

            if (!m_model)
            {
                m_model = DependencyInjector.Resolve<BaseModel>();
            }
            string locKey = BossAvatarImage.GetBossNameLocId(m_singleStage.bossId);
            UIUtils.SetTextFromLocDB(titleLabel, locKey, true);
        }

        public void SetAsEndPoint(bool flag)
        {
            graphPoint.transform.localScale = Vector2.one * (flag ? endPointScale : 1f);
        }

        /// <summary>
        /// Boss points keep the main icon visible even when locked, so the avatar still shows.
        /// Completed points use the disabled icon and title colors. Locked points drop the badge to
        /// lockedBadgeY and get the grayscale material, and a null material restores the default.
        /// </summary>
        private void InitPointByState(State state)
        {
            bool isCompleted = state == State.Completed;
            bool isLocked = state == State.Locked;
            bool isCurrent = state == State.Current;

            graphPoint.sprite = isLocked ? lockedPointSprite : isCompleted ? completePointSprite : currentPointSprite;

            UIUtils.SetActive(titleLabel, true);
            titleLabel.color = isCompleted ? titleDisabledColor : m_titleEnabledColor;

            UIUtils.SetActive(mainIcon, IsBossPoint() || !isLocked);
            mainIcon.color = isCompleted ? iconDisabledColor : m_iconEnabledColor;

            UIUtils.SetActive(currentHighlight, isCurrent);
            UIUtils.SetActive(completeMarker, isCompleted);
            UIUtils.SetActive(lockMarker, isLocked);

            if (bossRaceMarker != null)
            {
                UIUtils.SetActive(bossRaceMarker.transform.parent, !isLocked);
            }

            badgeRoot.SetAnchoredY(isLocked ? lockedBadgeY : m_enabledBadgeY);

            UIUtils.SetActive(projector, !isLocked);
            // InitAnimation reads the state property rather than this parameter, so both Link
            // overloads set the property first; it runs only when the projector is active in the
            // hierarchy.
            if (projector.gameObject.activeInHierarchy)
            {
                InitAnimation();
            }

            SetImagesMaterial(m_badgeImages, isLocked ? grayScaleMaterial : null);
        }

        private void InitAnimation()
        {
            if (state == State.Locked)
            {
                return;
            }

            Sprite sprite = null;
            string animation;

            if (state == State.Current)
            {
                sprite = currentProjectorSprite; 
                animation = "Current";
            }
            else
            {
                sprite = completedProjectorSprite;
                animation = "Complete";
            }

            projector.sprite = sprite;
            projectorAnimator.Play(animation);
        }

        /// <summary>
        /// Replays the projector sprite and animation whenever the point is shown again; before any
        /// Link the state is Locked, so nothing happens.
        /// </summary>
        private void OnEnable()
        {
            InitAnimation();
        }

        private static void SetImagesMaterial(Image[] images, Material material)
        {
            for (int i = 0; i < images.Length; i++)
            {
                images[i].material = material;
            }
        }

        public override string ToString()
        {
            // Reads the linked stage, so it needs a Link call first.
            return string.Format("[UIRacePoint: state={0}, stage={1}, bossId={2}]", state, stage.name, stage.bossId);
        }
    }
}

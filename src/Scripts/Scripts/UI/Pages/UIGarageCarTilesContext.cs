/*
 * A garage car picker that slides in from the left. OnActivate subscribes to level-up and purchase
 * events, fills a lazily created CarList, and slides the panel in over 0.6 s. Once the slide
 * finishes, the garage contexts underneath are hidden and scene rendering is paused. Picking a car
 * makes it the current selection and calls AnimatedBack, which resumes rendering, shows the
 * underlying contexts, slides out and then pops the context. Throughout any slide the bottom
 * garage row is not interactable. OnDeactivate unsubscribes, resumes rendering if it is still
 * paused and clears the list.
 */
using UnityEngine;
using DG.Tweening;

using UI.Context;
using UI.Templates;
using UI.Helpers;
using Rendering;

using DB;
using DB.Meta;
using Utils.CustomEvents;
using GlobalEventSystem;

public class UIGarageCarTilesContext : BaseContext
{
    /* Начальная инициализация */
    public RectTransform scrollViewContents;
    public CarChoiceCard carChoiceTemplate;

    private PlayerManager m_playerManager;
    private CarList m_carList;
    private Vector3 m_originalPosition;
    /// <summary>
    /// True during a slide; every change goes through SetAnimating, which also toggles the bottom
    /// row.
    /// </summary>
    private bool m_isAnimating;

    /* Поля и методы */

    public UIGarageCarTilesContext () : base()
    {
    }

    public override bool IsBlockingGoingBack (bool isPhysicalKey)
    {
        // Returns false during a slide; otherwise it blocks only when the request comes from a
        // physical key.
        if (m_isAnimating) {
            return false;
        }

        return isPhysicalKey;
    }

    public override BackButtonDisplayMode backButtonDisplayMode {
        get {
            return BackButtonDisplayMode.Show;
        }
    }

    public override bool isAnimatedBack {
        get {
            return true;
        }
    }

    public override void OnActivate ()
    {
        base.OnActivate ();

        m_playerManager.PlayerLevelChangedEvent += OnPlayerLevelChanged;
        GlobalEventSystem<Utils.CustomEvents.PurchaseSuccessfulEvent>.EventHappened += OnPurchaseSuccessful;

        FillCarTilesList ();

        AppearWithAnimation ();
    }

    public override void OnDeactivate ()
    {
        base.OnDeactivate ();

        if (m_playerManager != null) {
            m_playerManager.PlayerLevelChangedEvent -= OnPlayerLevelChanged;
        }

        GlobalEventSystem<Utils.CustomEvents.PurchaseSuccessfulEvent>.EventHappened -= OnPurchaseSuccessful;

        SetAnimating (false);

        // Covers leaving without AnimatedBack, which would otherwise leave the pause from
        // OnOpenComplete in place.
        if (MainRender.isPaused) {
            MainRender.Continue ();
        }

        if (m_carList != null) {
			// The CarList instance is kept, so the next FillCarTilesList refills the same one.
			m_carList.Clear();
        }
    }

    private void OnPurchaseSuccessful(PurchaseSuccessfulEvent e)
    {
        FillCarTilesList();
    }

    public override void Preload()
    {
        base.Preload ();
        // Fills the tiles ahead of activation.
        FillCarTilesList ();
    }

    public void FillCarTilesList()
    {
		// Created once from the template and reused after that.
		m_carList = m_carList ?? new CarList(carChoiceTemplate);
        // Each card's click event is hooked as the card is made; the cast assumes every card is a
        // CarTileCard.
        m_carList.Fill(scrollViewContents, owner, false, null, (card) => ((CarTileCard)card).CarClickEvent += OnCarClick , null);
    }

    void Awake()
    {
        m_playerManager = DI.DependencyInjector.Resolve<PlayerManager>();
    }

    private void OnPlayerLevelChanged(int level)
    {
        FillCarTilesList();
    }

    private void AppearWithAnimation ()
    {
        SetAnimating (true);

        // Saved so the slide-out can restore it, and the next slide-in starts from the same base.
        m_originalPosition = transform.localPosition;
        // Starts one panel width to the left; x 0 and width 800 give -800, which is tweened back
        // to 0.
        transform.localPosition = new Vector3 (transform.localPosition.x - GetComponent<RectTransform> ().rect.width, transform.localPosition.y, transform.localPosition.z);

        transform.DOLocalMoveX (m_originalPosition.x, 0.6f).SetEase (Ease.InQuad).OnComplete (OnOpenComplete);
    }

    private void OnOpenComplete ()
    {
        // If OnEscape or deactivation already cleared the flag, the hiding and pausing are
        // skipped.
        if (m_isAnimating) {
            SetAnimating (false);

            SetUnderlyingWindowsEnabled (false);

            // Scene rendering is paused only once the panel fully covers it.
            MainRender.Pause (true);
        }
    }

    // Open and close functions were made to change visibility of components
    // because they should stay visible when left window is animated
    private void SetUnderlyingWindowsEnabled (bool isEnabled)
    {
        owner.UnsafeSetActive<UIGradientPanelContext> (isEnabled);
        owner.UnsafeSetActive<UIGarageCarLockPanelContext> (isEnabled);
        owner.UnsafeSetActive<UISelectCarContext> (isEnabled);
        owner.UnsafeSetActive<UIBottomGarageRowContext> (isEnabled);
    }

    private void DisappearWithAnimation (TweenCallback onComplete)
    {
        // Rendering resumes before the slide, so the scene is visible behind the panel as it
        // leaves.
        MainRender.Continue ();

        // Slides one panel width further left, off screen.
        float targetX = transform.localPosition.x - GetComponent<RectTransform> ().rect.width;
        transform.DOLocalMoveX (targetX, 0.6f).SetEase (Ease.OutQuad).OnComplete (onComplete);

        SetUnderlyingWindowsEnabled (true);
    }

    public override bool OnEscape ()
    {
        // Escape skips the slide-out: it only shows the underlying contexts again and clears the
        // animating state.
        SetUnderlyingWindowsEnabled (true);
        SetAnimating (false);

        return true;
    }

    // call when record selected
    private void OnCarClick (PlayerCarMetaMivatro car)
    {
        ShowCarInGarage (car.id);
    }

    private void ShowCarInGarage (int carId)
    {
        DynamicModels.CarSelection selection = DynamicModels.DynamicModelManager.Get<DynamicModels.CarSelection> ();
        selection.SetCurrentCar (carId);

        AnimatedBack ();
    }

    public override void AnimatedBack ()
    {
        SetAnimating (true);

        // Killing the transform's tweens stops an unfinished slide-in, and by DOTween's default
        // its OnComplete does not fire.
        DOTween.Kill (transform);
        DisappearWithAnimation(() =>
                               {
                                   // Restored before Back, so the next activation starts from the
                                   // original x.
                                   transform.localPosition = m_originalPosition;
                                   Back ();
                                   SetAnimating (false);
                               }
        );
    }

    private void SetAnimating (bool on)
    {
        m_isAnimating = on;
        // The bottom row is interactable exactly when no slide is running.
        SetBottomGarageRowInteractable (!on);
    }

    private void SetBottomGarageRowInteractable (bool on)
    {
        UIBottomGarageRowContext bottomGarageRow = owner.Get<UIBottomGarageRowContext> ();

        // The bottom row might not be on the owner's stack, hence the null check.
        if (bottomGarageRow != null) {
            bottomGarageRow.SetInteractable (on);
        }
    }
}

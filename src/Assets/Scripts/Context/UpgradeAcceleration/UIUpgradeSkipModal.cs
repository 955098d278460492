/*
 * Modal for skipping the wait on one car upgrade. While active it listens to UpgradeService and
 * closes itself when its linked upgrade is processed for the selected car. Link places it under
 * the owner's canvas, resets position and scale, and restores the rect layout captured in Awake
 * before linking the skip panel.
 */
using DI;
using DynamicModels;
using DB.Meta;
using UI.SmallComponents;
using UnityEngine;

public class UIUpgradeSkipModal : BaseContext
{
	public UpgradeSkipPanel		upgradeSkipPanel;
	public GameObject			background;

	private CarSelection		m_carSelection;
	private UpgradeName			m_upgradeType;

	private int					m_upgradeLevel		= -1;

	[Dependency]
	private UpgradeService		m_carUpgradeService;

	private RectTransform		m_rectTransform;

	/// <summary>
	/// Layout read from the RectTransform in Awake and restored by Link when not resizing to the
	/// parent.
	/// </summary>
	private Vector2				m_anchorMin			= Vector2.zero;
	private Vector2				m_anchorMax			= Vector2.one;
	private Vector2				m_offsetMin			= Vector2.zero;
	private Vector2				m_offsetMax			= Vector2.zero;

	public override UI.Context.ContextPreferredOrder preferredDisplayOrder
	{
		get { return UI.Context.ContextPreferredOrder.ModalWindow; }
	}

	public override bool shouldPauseMainRender
	{
		get { return true; }
	}

	private void Awake()
	{
		m_rectTransform = GetComponent<RectTransform>();

		if (m_rectTransform != null)
		{
			m_anchorMin = m_rectTransform.anchorMin;
			m_anchorMax = m_rectTransform.anchorMax;
			m_offsetMin = m_rectTransform.offsetMin;
			m_offsetMax = m_rectTransform.offsetMax;
		}
	}

	public override void OnActivate()
	{
		base.OnActivate();

		// Fills the [Dependency] service field, which the event subscription below needs.
		DependencyInjector.MakeDependenciesInjected(this);

		m_carSelection = DynamicModelManager.Get<CarSelection>();
		m_carUpgradeService.UpgradeProcessedEvent += OnUpgradeProcessed;
	}

	public override void OnDeactivate()
	{
		m_carUpgradeService.UpgradeProcessedEvent -= OnUpgradeProcessed;

		base.OnDeactivate();
	}

	void OnUpgradeProcessed(int carId, UpgradeName upgradeType, int upgradeLevel)
	{
		// Car, upgrade type and level must all match; before Link the stored level is -1.
		if(m_carSelection != null && carId == m_carSelection.currentCarId && upgradeType == m_upgradeType && upgradeLevel == m_upgradeLevel)
		{
			owner.UnsafeRemove<UIUpgradeSkipModal>();
		}
	}

	public void Link(int carId, UpgradeName upgradeType, int upgradeLevel)
	{
		Link(carId, upgradeType, upgradeLevel, owner.canvas.transform, false);
	}

	/// <summary>
	/// With resizeByParent, the rect is stretched over the whole parent (anchors 0 to 1, zero
	/// offsets) and the background is hidden. Otherwise the background shows and the captured
	/// layout returns. The public overload always passes the owner's canvas and false.
	/// </summary>
	private void Link(int carId, UpgradeName upgradeType, int upgradeLevel, Transform newParent, bool resizeByParent)
	{
		m_upgradeType = upgradeType;
		m_upgradeLevel = upgradeLevel;

		transform.SetParent(newParent);
		transform.localPosition = Vector3.zero;
		transform.localScale = Vector3.one;

		UIUtils.SetActive(background, !resizeByParent);

		m_rectTransform.anchorMin = resizeByParent ? Vector2.zero : m_anchorMin;
		m_rectTransform.anchorMax = resizeByParent ? Vector2.one : m_anchorMax;
		m_rectTransform.offsetMin = resizeByParent ? Vector2.zero : m_offsetMin;
		m_rectTransform.offsetMax = resizeByParent ? Vector2.zero : m_offsetMax;

		upgradeSkipPanel.Link(owner, carId, upgradeType, upgradeLevel);
	}
}

/*
 * Screen context that lists the cars the player may take into one race stage. LinkToStage must run
 * before anything else: it stores the stage and campaign, resolves the model, UpgradeService and
 * CarSelection, shows the required rating and fills the list. FillCarList lets CarList build the
 * cards, and its callback trims CarList's list to the stage's fixed car or to purchased cars,
 * which is then copied into m_availableCars. SetupCard binds cards to cars from that list, in
 * order. A pick by toggle or card button goes through SelectCar, which checks the class limit and
 * then replaces this panel with the race preview.
 */
using System.Collections.Generic;
using DB;
using DB.Meta;
using DI;
using DynamicModels;
using SmallComponents.CarChoiceCards;
using TMPro;
using UI.Helpers;
using UI.Helpers.Wrappers;
using UI.Templates;
using UnityEngine;

public class UIRaceCarSelectionPanelContext : BaseContext
{
    public Transform scrollViewContents;
    public CarChoiceCard carChoiceTemplate;

    [Header("Stage")]
    public TextMeshProUGUI requiredRatingText;

    private CarList m_carList;
    private IRaceMetaWrapper m_stage;
    /// <summary>
    /// Stays -1 until LinkToStage sets it.
    /// </summary>
    private int m_campaignId = -1;

    private readonly List<PlayerCarMetaMivatro> m_availableCars = new List<PlayerCarMetaMivatro>();
    /// <summary>
    /// Index of the next car SetupCard will bind; FillCarList resets it to 0.
    /// </summary>
    private int m_setupCardIndex;

    private BaseModel m_model;
    private UpgradeService m_upgradeService;
    private CarSelection m_carSelection;

    public override BackButtonDisplayMode backButtonDisplayMode
    {
        get { return BackButtonDisplayMode.Show; }
    }

    public override bool shouldPauseMainRender
    {
        get { return true; }
    }

    public IRaceMetaWrapper stage
    {
        get { return m_stage; }
    }

    public List<PlayerCarMetaMivatro> availableCars
    {
        get { return m_availableCars; }
    }

    public override void Preload()
    {
        base.Preload();
        // Created once and kept across deactivations; FillCarList creates it as well if Preload
        // has not run.
        m_carList = m_carList ?? new CarList(carChoiceTemplate);
    }

    public override void OnDeactivate()
    {
        base.OnDeactivate();

        if (m_carList != null)
        {
            m_carList.Clear();
        }
    }

    public void LinkToStage(IRaceMetaWrapper stage, int campaignId)
    {
        m_stage = stage;
        m_campaignId = campaignId;

        // Dependencies are resolved on the first link and reused by later links.
        m_model = m_model ?? DependencyInjector.Resolve<BaseModel>();
        m_upgradeService = m_upgradeService ?? DependencyInjector.Resolve<UpgradeService>();
        m_carSelection = m_carSelection ?? DynamicModelManager.Get<CarSelection>();

        UIUtils.SetText(requiredRatingText, m_stage.requiredRating.ToString(), false);

        FillCarList();

        var gameStoryManager = DependencyInjector.Resolve<GameStoryManager>();
        if (gameStoryManager != null)
        {
            // Receives the same m_availableCars list object that the Fill callback refills in
            // place.
            gameStoryManager.ProcessRaceCarSelection(m_stage, m_availableCars);
        }
    }

    private void FillCarList()
    {
        m_carList = m_carList ?? new CarList(carChoiceTemplate);

        // An id of 0 or more means the stage fixes the car, and that flag goes to Fill; a negative
        // id allows any purchased car.
        int hardcodedCarId = m_stage.GetPlayerCarID();
        m_setupCardIndex = 0;

        m_carList.Fill(scrollViewContents, owner, hardcodedCarId >= 0, OnCarToggled, SetupCard, list =>
        {
            // Cars are filtered out of CarList's own list in place, and the rest replace the whole
            // previous contents of m_availableCars.
            list.RemoveAll(car => !IsCarAvailableForStage(car, hardcodedCarId));
            m_availableCars.Clear();
            m_availableCars.AddRange(list);
        });
    }

    private bool IsCarAvailableForStage(PlayerCarMetaMivatro car, int hardcodedCarId)
    {
        // With fixed id 7, only car 7 passes, purchased or not. With -1, a car passes only if
        // CarSelection reports it purchased, so none pass while m_carSelection is null.
        if (hardcodedCarId >= 0)
        {
            return car.id == hardcodedCarId;
        }

        return m_carSelection != null && m_carSelection.IsCarPurchased(car.id);
    }

    private void SetupCard(CarChoiceCard card)
    {
        // Cards beyond the number of available cars are left unbound.
        if (m_setupCardIndex >= m_availableCars.Count)
        {
            return;
        }

        var car = m_availableCars[m_setupCardIndex++];

        var raceCard = card.GetComponent<RaceCarChoiceCard>();
        if (raceCard == null)
        {
            raceCard = card.gameObject.AddComponent<RaceCarChoiceCard>();
        }

        // Removing the handler before adding it keeps a single subscription when a card and its
        // component are set up again.
        raceCard.SelectCarAndRideEvent -= OnCarSelected;
        raceCard.SelectCarAndRideEvent += OnCarSelected;
        raceCard.LinkToCar(car, m_stage.requiredRating, GetMaxCarClass(), m_upgradeService, IsPoliceStage());
    }

    private CarClass GetMaxCarClass()
    {
        // With no model or no matching race chain the result is CarClass.None, which IsCarAllowed
        // treats as no class limit.
        var chain = m_model != null ? m_model.FindById<RaceChainMetaMivatro>(m_stage.raceChainId) : null;
        return chain != null ? chain.maxCarClass : CarClass.None;
    }

    private bool IsPoliceStage()
    {
        return m_stage.stageType == StageType.Police;
    }

    private bool IsCarAllowed(PlayerCarMetaMivatro car)
    {
        var maxCarClass = GetMaxCarClass();
        // A car passes if its class is not above the chain's max in enum order; a max of None lets
        // every car through.
        return maxCarClass == CarClass.None || car.carClass <= maxCarClass;
    }

    private void OnCarToggled(PlayerCarMetaMivatro car)
    {
        OnCarSelected(car);
    }

    private void OnCarSelected(PlayerCarMetaMivatro car)
    {
        if (car == null)
        {
            return;
        }

        SelectCar(car.id);
    }

    public void SelectCar(int carId)
    {
        if (m_stage == null)
        {
            return;
        }

        // Only cars from the filtered list can be chosen, so the id of a car that is not
        // purchased, or is not the fixed car, does nothing.
        var car = m_availableCars.Find(x => x.id == carId);
        if (car == null || !IsCarAllowed(car))
        {
            return;
        }

        // Copied into locals so the deferred navigation action uses this call's stage and campaign
        // even if the panel is linked again before it runs.
        var stage = m_stage;
        int campaignId = m_campaignId;

        var navigationManager = DependencyInjector.Resolve<NavigationHistoryManager>();
        navigationManager.AddAndExecuteStackActionToCurrentState((contextOwner) =>
        {
            // Replaces this panel with the race preview, then links it to the same stage, campaign
            // and car and turns on the rating comparison.
            var context = contextOwner.SubstitutePush<UIRaceCarSelectionPanelContext, UIRacePreviewPanelContext>();
            context.Link(stage, campaignId, carId);
            context.EnableRatingComparision(carId, stage.requiredRating);
        });
    }
}

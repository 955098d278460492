/*
 * Runs the pre-race booster panel and serves as parent for its three BoosterChoiceItem cards.
 * LinkBoostersInfo picks a booster for each card from the stage type, computes the VIP free
 * allowance for the last stage and resets the used count. Cards call back to select or deselect
 * boosters, take or return VIP slots and read the remaining allowance. Selection itself lives in
 * BoostersManager, while the VIP count used in this session stays here until SpendFreeBoosters
 * saves it. Gold, money and VIP level events are subscribed only while enabled, and each one
 * refreshes every card.
 */
using System.Collections.Generic;
using DB;
using DB.Enums;
using DB.Meta;
using DI;
using SaveData;
using UI.Helpers;
using UnityEngine;
using TMPro;

namespace UI.SmallComponents
{
    public class BoostersChoiceFrame : MonoBehaviour, IBoostersChoiceParentPanel
    {
        /// <summary>
        /// Positions of the three cards in items, which must therefore hold at least three entries.
        /// </summary>
        private const int INDEX_FIRST = 0;
        private const int INDEX_SECOND = 1;
        private const int INDEX_LAST = 2;

        [Space(15f)]
        public List<BoosterChoiceItem> items = new List<BoosterChoiceItem>();
        public AudioClip boosterInstallClip;
        public TextMeshProUGUI vipDescriptionText;

        [Dependency]
        private BaseModel m_model;
        [Dependency]
        private MoneyManager m_moneyManager;
        [Dependency]
        private BoostersManager m_boostersManager;
        [Dependency]
        private VIPService m_vipService;

        private ContextOwner m_owner;
        private StageStatisticsSaveData m_stageStatisticsSaveData;
        /// <summary>
        /// VIP free boosters taken during this panel session; the count goes up and down as cards
        /// install and cancel.
        /// </summary>
        private int m_usedBoosters;
        /// <summary>
        /// Free VIP boosters still allowed for the last stage, before this session's use is
        /// subtracted.
        /// </summary>
        private int m_freeBoosters;

        public ContextOwner GetContextOwner ()
        {
            return m_owner;
        }

        private void Awake()
        {
            DependencyInjector.MakeDependenciesInjected(this);

            SaveDataProxy saveData = DI.DependencyInjector.Resolve<SaveDataProxy>();
            m_stageStatisticsSaveData = saveData.Get<StageStatisticsSaveData>();
        }

        public void OnEnable()
        {
            // Every time the panel is enabled, the selection starts empty, before any card is
            // linked or refreshed.
            m_boostersManager.ClearSelectedBoosters();
            m_moneyManager.OnGoldChanged += OnMoneyChanged;
            m_moneyManager.OnMoneyChanged += OnMoneyChanged;
            m_vipService.VIPLevelChangedEvent += OnVIPChanged;
        }

        public void OnDisable()
        {
            m_moneyManager.OnGoldChanged -= OnMoneyChanged;
            m_moneyManager.OnMoneyChanged -= OnMoneyChanged;
            m_vipService.VIPLevelChangedEvent -= OnVIPChanged;
        }

        /// <summary>
        /// Shared by the gold and money events; the new value is ignored and every card is
        /// refreshed.
        /// </summary>
        private void OnMoneyChanged(int value)
        {
            UpdateItems();
        }

        public void UpdateItems()
        {
            items.ForEach(item => item.UpdateState());
        }

        /// <summary>
        /// By default the first card gets the RPM booster, the middle card the first nitro-recovery
        /// type and the far card the last one. The stage type then replaces the middle or far
        /// choice, and Free keeps the defaults. Find returns null when no meta matches.
        /// </summary>
        public void LinkBoostersInfo(ContextOwner owner, StageMetaMivatro stage)
        {
            m_owner = owner;

            List<BoosterMetaMivatro> boosters = m_model.QueryAll<BoosterMetaMivatro>();

            BoosterMetaMivatro rpmBooster = boosters.Find(booster => booster.type == BoosterType.RPM);
            BoosterMetaMivatro middleBooster = boosters.Find(booster => BoostersManager.IsNitroRecovery(booster.type));
            // With a single nitro-recovery meta, the middle and far defaults are the same booster.
            BoosterMetaMivatro farBooster = boosters.FindLast(booster => BoostersManager.IsNitroRecovery(booster.type));

            //Определяем бустера для гонки
            switch (stage.stageType)
            {
                case StageType.SoloRace:

                    farBooster = boosters.Find(booster => booster.type == BoosterType.MoreTime);
                    break;
                case StageType.CleanRide:

                    farBooster = boosters.Find(booster => booster.type == BoosterType.CleanRideTouch);
                    break;
                case StageType.Knockout:

                    farBooster = boosters.Find(booster => booster.type == BoosterType.AntiKnockout);
                    break;
                case StageType.Points:

                    middleBooster = boosters.Find(booster => booster.type == BoosterType.MoreTime);
                    farBooster = boosters.Find(booster => booster.type == BoosterType.RacePointSkip);
                    break;
                case StageType.Police:

                    middleBooster = boosters.Find(booster => booster.type == BoosterType.IncreasedDamageToRivals);
                    farBooster = boosters.Find(booster => booster.type == BoosterType.NitroRecovery);
                    break;
                case StageType.Free:
                    break;
            }

            items[INDEX_FIRST].LinkToBooster(rpmBooster, this);
            items[INDEX_SECOND].LinkToBooster(middleBooster, this);
            items[INDEX_LAST].LinkToBooster(farBooster, this);

            // The allowance is computed before the used count is reset, so the refresh inside
            // SetUsedBoosters shows the new free count.
            UpdateBoostersCount();
            SetUsedBoosters(0);
        }

        private void UpdateBoostersCount()
        {
            int maxBoosters = VIPService.GetMaxFreeBoosters();
            int stageId = RaceContextData.lastStage.id;
            int usedBoosters = m_stageStatisticsSaveData.GetUsedVIPBoosters(stageId);
            // Example: a maximum of 3 with 1 already used leaves 2; with 4 used the result is 0,
            // never negative.
            m_freeBoosters = usedBoosters >= maxBoosters ? 0 : maxBoosters - usedBoosters;
        }

        private void SetUsedBoosters(int value)
        {
            m_usedBoosters = value;

            // When the panel is inactive, only the count is stored; cards and the VIP text refresh
            // on a later call.
            if (gameObject.activeInHierarchy)
            {
                UpdateItems();
                UIUtils.SetText(vipDescriptionText, 
                    string.Format(LocDB.Get("#ui_boosters_vip_description"), GetFreeVIPBoosters()), 
                    false);
            }
        }

        /// <summary>
        /// The allowance may have changed, so every selected booster is refunded and deselected
        /// before the cards refresh.
        /// </summary>
        private void OnVIPChanged(VIPLevelsMetaMivatro curLevel, VIPLevelsMetaMivatro prevLevel)
        {
            UpdateBoostersCount();
            ReturnAllSelectedBoosters();
            UpdateItems();
        }

        public void SetBoosterSelected(BoosterMetaMivatro booster, bool value)
        {
            m_boostersManager.SelectBooster(booster, value);
            UpdateItems();

            if (value)
            {
                SoundFxManager.PlayUI(boosterInstallClip);
            }
        }

        /// <summary>
        /// Cards cancel, and so refund, only while the panel is active in the hierarchy; the
        /// manager's selection and the used count are cleared either way.
        /// </summary>
        public void ReturnAllSelectedBoosters()
        {
            if (gameObject.activeInHierarchy)
            {
                items.ForEach(item => item.Cancel());
            }

            if (m_boostersManager != null)
            { 
                m_boostersManager.ClearSelectedBoosters();
            }
            SetUsedBoosters(0);
        }

        public bool HasPlayerBoughtAnyBoosters()
        {
            return m_boostersManager.selectedBoosters.Count > 0;
        }

        /// <summary>
        /// Example: with 2 free and 1 used, the count becomes 2 and true is returned; a further
        /// call returns false.
        /// </summary>
        public bool TryUseVIPBooster(BoosterMetaMivatro booster)
        {
            if (m_usedBoosters < m_freeBoosters)
            {
                SetUsedBoosters(m_usedBoosters + 1);
                return true;
            }

            return false;
        }

        public void RemoveUsedVIPBooster(BoosterMetaMivatro booster)
        {
            SetUsedBoosters(m_usedBoosters - 1);
        }

        /// <summary>
        /// Clamped to the range 0 to m_freeBoosters; with 2 free and 3 used, the result is 0.
        /// </summary>
        public int GetFreeVIPBoosters()
        {
            return Mathf.Clamp(m_freeBoosters - m_usedBoosters, 0, m_freeBoosters);
        }

        /// <summary>
        /// Adds this session's count to the saved total for the last stage, which
        /// UpdateBoostersCount subtracts from the maximum next time.
        /// </summary>
        public void SpendFreeBoosters()
        {
            if (m_stageStatisticsSaveData != null)
            {
                m_stageStatisticsSaveData.AddUsedVIPBoosters(RaceContextData.lastStage.id, m_usedBoosters);
            }
        }
    }
}

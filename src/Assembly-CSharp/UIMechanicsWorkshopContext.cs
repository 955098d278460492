/*
 * Runs the mechanics workshop screen, with one panel per mechanic from
 * UpgradeService.allMechanics. On the first activation, the template panel and its clones are each
 * linked to one mechanic's meta. On every activation, the save data is read again and linked, all
 * panels are refreshed and sorted, and their sibling order is set to match. While active, the
 * screen listens for processed upgrades, changes in the mechanic count and newly available
 * purchases. The title shows the used and total mechanic counts.
 */
using System;
using System.Collections.Generic;
using DB;
using DB.Meta;
using DB.Meta.NonStatic;
using DI;
using GlobalEventSystem;
using SaveData;
using TMPro;
using UI;
using UnityEngine;
using Utils;
using Utils.CustomEvents;

public class UIMechanicsWorkshopContext : BaseContext
{
	public TextMeshProUGUI possableMechanics;

	public string possableLocKey;

	/// <summary>
	/// A rich-text pattern in which "#" marks where the {0} and {1} placeholders of the localized
	/// title are inserted.
	/// </summary>
	public string titleNumbeRichSubstring;

	public UIMechanicPanel mechanicTemplate;

	public Sprite[] avatars;

	protected List<UIMechanicPanel> m_mechanicPanels;

	private CarMechanicSaveData m_mechanicSaveData;

	public override BackButtonDisplayMode backButtonDisplayMode
	{
		get
		{
			return BackButtonDisplayMode.Show;
		}
	}

	public override void OnActivate()
	{
		base.OnActivate();
		DependencyInjector.MakeDependenciesInjected(this);
		// Panels are built once and kept across activations. The save data is linked again each
		// time because OnDeactivate sets it to null.
		if (m_mechanicPanels == null)
		{
			InitMechanicsPanels();
		}
		m_mechanicSaveData = SaveDataProxy.GetSaveData<CarMechanicSaveData>();
		LinkSaveDataToPanels();
		UpdateMechanics(true);
		SortMechanicPanels();
		UpgradeService.instance.UpgradeProcessedEvent += OnUpgradeStateChanged;
        GlobalEventSystem<Utils.CustomEvents.MechanicsCountChangedEvent>.EventHappened += OnMechanicsChanged;
		GlobalEventSystem<PurchasesNowAvailable>.EventHappened += OnPurchasesAvaliable;
	}

	public override void OnDeactivate()
	{
		base.OnDeactivate();
		UpgradeService.instance.UpgradeProcessedEvent -= OnUpgradeStateChanged;
        GlobalEventSystem<Utils.CustomEvents.MechanicsCountChangedEvent>.EventHappened -= OnMechanicsChanged;
		GlobalEventSystem<PurchasesNowAvailable>.EventHappened -= OnPurchasesAvaliable;
		m_mechanicSaveData = null;
	}

	private void InitMechanicsPanels()
	{
		m_mechanicPanels = new List<UIMechanicPanel>();
		m_mechanicPanels.Add(mechanicTemplate);
		// The template counts as the first panel, and clones go under the same parent with local
		// placement kept. The loop then pairs panel i with mechanic i, so the list can be no
		// longer than allMechanics.
		m_mechanicPanels.ResizeAllocate(UpgradeService.allMechanics.Count, () => Instantiate(mechanicTemplate, mechanicTemplate.transform.parent, false));
		for (int i = 0; i < m_mechanicPanels.Count; i++)
		{
			m_mechanicPanels[i].LinkMeta(this, UpgradeService.allMechanics[i]);
		}
	}

	private CarMechanicData FindMechSaveData(int mechanicId)
	{
		return m_mechanicSaveData.FindMechanic(mechanicId);
	}

	private void LinkSaveDataToPanels()
	{
		for (int i = 0; i < m_mechanicPanels.Count; i++)
		{
			UIMechanicPanel uIMechanicPanel = m_mechanicPanels[i];
			CarMechanicData mechanicSaveData = FindMechSaveData(uIMechanicPanel.mechanicId);
			uIMechanicPanel.LinkSaveData(mechanicSaveData);
		}
	}

	private void UpdateMechanics(bool forceUpdate)
	{
		UpdateTitle();
		for (int i = 0; i < m_mechanicPanels.Count; i++)
		{
			m_mechanicPanels[i].UpdateState(forceUpdate);
		}
	}

	private void UpdateTitle()
	{
		int busyMechanics;
		int useedMechanics;
		// The returned count fills {1} and the used count fills {0}.
		int mechanicsUsageInfo = UpgradeService.instance.GetMechanicsUsageInfo(out busyMechanics, out useedMechanics);
		string text = LocDB.Get(possableLocKey);
		ArroundRichText(ref text, "{0}");
		ArroundRichText(ref text, "{1}");
		possableMechanics.text = string.Format(text, useedMechanics, mechanicsUsageInfo);
	}

	/// <summary>
	/// Example: with the pattern "&lt;b&gt;#&lt;/b&gt;", the title "{0} of {1}" becomes
	/// "&lt;b&gt;{0}&lt;/b&gt; of &lt;b&gt;{1}&lt;/b&gt;". Formatting it with 2 and 5 then gives
	/// "&lt;b&gt;2&lt;/b&gt; of &lt;b&gt;5&lt;/b&gt;".
	/// </summary>
	private void ArroundRichText(ref string str, string subStr)
	{
		string value = titleNumbeRichSubstring.Replace("#", subStr);
		str = str.Replace(subStr, value);
	}

	private void SortMechanicPanels()
	{
		for (int i = 0; i < m_mechanicPanels.Count; i++)
		{
			m_mechanicPanels[i].UpdateSortingWeight();
		}
		// When more than two mechanics are owned, the first unowned panel's weight is set to
		// -1000. Each working or done panel then loses 100. The ascending sort puts lower weights
		// first, and sibling indices then follow the list order.
		int count = m_mechanicPanels.GetCount((UIMechanicPanel m) => m.IsOwned());
		if (count > 2)
		{
			int num = m_mechanicPanels.FindIndex((UIMechanicPanel m) => !m.IsOwned());
			if (num != -1)
			{
				m_mechanicPanels[num].sortWeight = -1000;
			}
			m_mechanicPanels.ForEach(delegate(UIMechanicPanel m)
			{
				m.sortWeight += (m.IsWorkingOrDone() ? (-100) : 0);
			});
		}
		m_mechanicPanels.Sort((UIMechanicPanel a, UIMechanicPanel b) => a.sortWeight - b.sortWeight);
		for (int j = 0; j < m_mechanicPanels.Count; j++)
		{
			m_mechanicPanels[j].transform.SetSiblingIndex(j);
		}
	}

	private void OnUpgradeStateChanged(int carId, UpgradeName upgradeName, int upgradeLevel)
	{
		// Only the panel that holds this upgrade refreshes, without forcing. A null result means
		// no panel shows that upgrade.
		UIMechanicPanel uIMechanicPanel = FindPanel(carId, upgradeName, upgradeLevel);
		if (uIMechanicPanel != null)
		{
			uIMechanicPanel.UpdateState(false);
		}
	}

	/// <summary>
	/// A change in the mechanic count refreshes without forcing, while newly available purchases
	/// force a full update.
	/// </summary>
	private void OnMechanicsChanged(MechanicsCountChangedEvent ev)
	{
		UpdateMechanics(false);
	}

	private void OnPurchasesAvaliable(PurchasesNowAvailable ev)
	{
		UpdateMechanics(true);
	}

	private UIMechanicPanel FindPanel(int carId, UpgradeName upgradeName, int upgradeLevel)
	{
		return m_mechanicPanels.Find((UIMechanicPanel p) => p.IsHaveUpgrade(carId, upgradeName, upgradeLevel));
	}

	private UIMechanicPanel FindPanel(int mechanicId)
	{
		return m_mechanicPanels.Find((UIMechanicPanel p) => p.mechanicId == mechanicId);
	}

	public Sprite FindAvatar(string avatarName)
	{
		// Matches avatars by sprite name and yields null when none matches.
		return Array.Find(avatars, (Sprite s) => s.name == avatarName);
	}
}

/*
 * Currency reward card. Init stores the soft and hard amounts, and Set shows the card and fills
 * the texts one frame later through TimeController. The pending coroutine is cancelled on Release
 * and OnDestroy so it does not write into a hidden or destroyed card.
 */
using DB.Meta;
using DB.Meta.SmallSerializables;
using TMPro;
using UnityEngine;
using Utils.Timers;

public class CurrencyRewardItemView : BasicItemView
{
	public TextMeshProUGUI softText;
	public TextMeshProUGUI hardText;

	private Coroutine m_setupCoroutine;
	
	/// <summary>
	/// -1 marks an amount not yet set; a null reward keeps the previous amounts.
	/// </summary>
	private int m_soft = -1;
	private int m_hard = -1;
	
	public void Init(DropReward drop)
	{
		if (drop != null)
		{
			m_soft = drop.actualCoins;
			m_hard = drop.actualGold;
		}
		
		InitLayout();
	}
	
	public void Init(GameStoryReward reward)
	{
		if (reward != null)
		{
			m_soft = reward.soft;
			m_hard = reward.hard;
		}
		
		InitLayout();
	}

	private void SetSoft(int value)
	{
		softText.SetText(value.FormatCash(), true);
		softText.SetActive(value > 0);
	}

	private void SetHard(int value)
	{
		hardText.SetText(value.FormatCash(), true);
		hardText.SetActive(value > 0);
	}

	public override void Release()
	{
		CancelCoroutines();
		base.Release();
	}

	private void OnDestroy()
	{
		CancelCoroutines();
	}

	private void CancelCoroutines()
	{
		if (m_setupCoroutine != null)
		{
			TimeController.EndCoroutine(m_setupCoroutine);
		
			m_setupCoroutine = null;
		}
	}
	
	public override void Set(IViewableItemBase item, ContextOwner owner)
	{
		base.Set(item, owner);
		
		if (m_soft > 0 || m_hard > 0)
		{
			m_setupCoroutine = TimeController.RunCoroutine(Utils.Timers.CoroutineUtilities.CallOnNextFrame(() =>
			{
				m_setupCoroutine = null;
			
				SetSoft(m_soft);
				SetHard(m_hard);
			}));
		}
	}

	public override Transform GetCaption()
	{
		// Here ?? tests only the C# reference, not Unity's destroyed-object check; the caption is
		// the parent of the text.
		TextMeshProUGUI target = softText ?? hardText;
		
		return target != null ? target.transform.parent : null;
	}
}

/*
 * Card showing a single integer amount, such as experience or VIP score, after fixing its layout
 * size.
 */
using TMPro;
using UnityEngine;

public class SimpleRewardItemView : BasicItemView
{
	public TextMeshProUGUI expValue;
	
	public void Init(int expr)
	{
		InitLayout();
		
		expValue.text = expr.ToString();
	}
}

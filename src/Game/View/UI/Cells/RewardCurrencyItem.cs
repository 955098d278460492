/*
 * Reward cell with soft and hard currency texts; each is formatted with FormatCash and shown only
 * when its amount is positive.
 */
using TMPro;

public class RewardCurrencyItem : RewardItem
{
    public TextMeshProUGUI  softText;
    public TextMeshProUGUI  hardText;
    
	public void Set(int softValue, int hardValue)
	{
		SetSoft(softValue);
		SetHard(hardValue);
	}
	
	public void SetSoft(int value)
	{
		softText.SetText(value.FormatCash(), true);
		softText.SetActive(value > 0);
	}

	public void SetHard(int value)
	{
		hardText.SetText(value.FormatCash(), true);
		hardText.SetActive(value > 0);
	}
}

/*
 * Reward cell that shows a car by passing its id to a CarHardcodedImage.
 */
using UI.SmallComponents;

public class RewardCarItem : RewardItem
{
    public CarHardcodedImage carHardcodedImage;

	public void SetId(int id)
	{
	    carHardcodedImage.Set(id);
	}
}

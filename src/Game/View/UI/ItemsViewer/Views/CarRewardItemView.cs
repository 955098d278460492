/*
 * Car reward card whose Init fixes its layout size and shows a car by id; the car image and name
 * serve as main view and caption.
 */
using UI.SmallComponents;
using UnityEngine;

public class CarRewardItemView : BasicItemView
{
	public CarHardcodedImage carHardcodedImage;

	public void Init(int carId)
	{
		InitLayout();
		
		carHardcodedImage.Set(carId);
	}
	
	public override Transform GetMainView()
	{
		return carHardcodedImage.carImage.transform;
	}

	public override Transform GetCaption()
	{
		return carHardcodedImage.carNameText.transform;
	}
}

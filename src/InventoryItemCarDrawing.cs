/*
 * Represents a car drawing stack whose carId is parsed from a "car_drawing_<number>" ID. That
 * carId drives the icon, the name and Activate, which passes it to
 * CarDrawingsAndPartsUtils.TryGetCar.
 */
using DB;
using DB.Enums;
using DB.Meta;
using UnityEngine;

public class InventoryItemCarDrawing : InventoryItem
{
    public int carId;

    public InventoryItemCarDrawing()
    {
        type = InventoryItemType.CarDrawing;
    }

    public InventoryItemCarDrawing(string stringId, int count)
    {
        type = InventoryItemType.CarDrawing;
        this.count = count;
        this.stringId = stringId;
        // "car_drawing_12" gives 12, and an ID without a parsable number gives -1.
        carId = InventoryUtils.GetCarId(stringId);
    }


    public override void Activate(ContextOwner owner)
    {
        CarDrawingsAndPartsUtils.TryGetCar(owner, carId);
    }

    public override Sprite GetIcon()
    {
        return CarUIUtils.GetIcon(CarIconType.Big, carId);
    }

    public override string GetName()
    {
        return CarDrawingsAndPartsUtils.GetCarName(carId);
    }

    public override string GetDescription()
    {
        return LocDB.Get("#ui_car_drawing_description");
    }
}

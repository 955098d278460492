/*
 * Describes a navigation target for one car part, given by car, upgrade type and level. It also
 * builds the inherited inventory item and the list of part ids that can satisfy it.
 */
using DB.Meta;

public class CarPartsNavigationInfo : NavigationInfo
{
  public int carId;
  public UpgradeName upgradeType;
  public int upgradeLevel;
  public InventoryItemCarPart carPartInventoryItem;

  public CarPartsNavigationInfo(int carId, UpgradeName upgradeType, int upgradeLevel)
  {
    this.carId = carId;
    this.upgradeType = upgradeType;
    this.upgradeLevel = upgradeLevel;

    var stringId = InventoryUtils.GetCarPartStrinId(upgradeType, upgradeLevel);

    carPartInventoryItem = Inventory.instance != null ? Inventory.instance.GetCarPart(upgradeType, upgradeLevel) : null;
    // If there is no Inventory, or it has no such part, a new item with the same string id and a
    // count of 0 is used instead, so inventoryItem is not left null.
    inventoryItem = carPartInventoryItem ?? new InventoryItemCarPart(stringId, 0);

    // a random part of the same level can also be the one
    m_stringIds = new[] { stringId, InventoryUtils.GetCarPartIdAsRandom(upgradeLevel) };
  }
}

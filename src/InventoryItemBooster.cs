/*
 * Represents a booster stack whose boosterType and isRandom flag are derived from its ID.
 * GenerateIfRandom swaps a random placeholder ID for a concrete one and reads the type again. The
 * description comes from the booster metadata held in BaseModel.
 */
using DB;
using DB.Enums;
using DB.Meta;
using DI;

public class InventoryItemBooster : InventoryItem
{
    public BoosterType boosterType;
    public bool isRandom;

    // Constructors
    // ---------------------------------------------------
    public InventoryItemBooster()
    {
        type = InventoryItemType.Booster;
    }

    public InventoryItemBooster(string stringId, int count)
    {
        type = InventoryItemType.Booster;
        this.count = count;
        this.stringId = stringId;
        boosterType = InventoryUtils.GetBoosterType(stringId);
        isRandom = InventoryUtils.IsBoosterRandomId(stringId);
    }

    // Overrides
    // ---------------------------------------------------
    public override void Activate(ContextOwner owner)
    {
        UIModalWindowContext.Show(owner, "#ui_boosters_activate_title", "#ui_boosters_activate_message", "#ui_ok");
    }

    public void GenerateIfRandom()
    {
        if (isRandom)
        {
            // The flag is cleared before generating, so a second call keeps the ID that was
            // already chosen.
            isRandom = false;
            stringId = InventoryUtils.GenerateRandomIfNeed(stringId);
            boosterType = InventoryUtils.GetBoosterType(stringId);
        }
    }

    public override string GetName()
    {
        // An ID that GetBoosterType does not recognise, such as a random placeholder, has type
        // None and shows "x2".
        if (boosterType == BoosterType.None)
        {
            return "x2";
        }

        return boosterType == BoosterType.NitroRecovery2 ? "x4" : string.Empty;
    }

    public override string GetDescription()
    {
        var baseModel = DependencyInjector.Resolve<BaseModel>();
        var boosterMetaGroms = baseModel.QueryAll<BoosterMetaMivatro>();
        // Takes the first metadata entry with a matching type; if none matches, the description is
        // an empty string.
        BoosterMetaMivatro boosterMetaMivatro = boosterMetaGroms.Find(booster => booster.type == boosterType);

        return boosterMetaMivatro != null ? boosterMetaMivatro.GetDescription() : string.Empty;
    }

}

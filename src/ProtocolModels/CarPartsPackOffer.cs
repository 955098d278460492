using DB.Meta;

/// <summary>
/// Структура, описывающая отложенное предложение с деталями для машин (разовый)
/// </summary>
public class CarPartsPackOffer
{
    public StoreItemMetaMivatro storeItem;
    public int              carId;
    public int              packLevel;

    /// <summary>
    /// Plain data holder; both price strings are stored preformatted and not computed here.
    /// </summary>
    public int              discount;
    public string           oldPriceString;
    public string           priceString;

    public string           timerName;
}

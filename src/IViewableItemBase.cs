/// <summary>
/// Item that can supply its own IViewableItemCard for display.
/// </summary>
public interface IViewableItemBase
{
    IViewableItemCard GetCard();
}

/*
 * Empty subclass of GarageNotifier that adds no behaviour.
 */
namespace UI.SmallComponents
{
    public class CarTileCardNotifier : GarageNotifier
    {
    }
}

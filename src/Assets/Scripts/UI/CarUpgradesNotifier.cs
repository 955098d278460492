/*
 * Subclass of GarageNotifier that adds nothing and gives car upgrade notifications their own
 * component type.
 */
using UI.SmallComponents;

public class CarUpgradesNotifier : GarageNotifier
{
}

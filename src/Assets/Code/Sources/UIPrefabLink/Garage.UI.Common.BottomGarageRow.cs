namespace Garage.UI.Common.BottomGarageRow
{
}

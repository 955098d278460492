namespace GarageItem
{
}

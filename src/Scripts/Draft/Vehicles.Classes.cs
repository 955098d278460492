namespace Vehicles.Classes
{
}

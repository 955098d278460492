namespace SavableData
{
}

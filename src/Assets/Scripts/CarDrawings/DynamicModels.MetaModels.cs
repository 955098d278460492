namespace DynamicModels.MetaModels
{
}

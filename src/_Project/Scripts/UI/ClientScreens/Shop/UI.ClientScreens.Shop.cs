namespace UI.ClientScreens.Shop
{
}

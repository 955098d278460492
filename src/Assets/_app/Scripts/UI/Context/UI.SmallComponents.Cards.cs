namespace UI.SmallComponents.Cards
{
}

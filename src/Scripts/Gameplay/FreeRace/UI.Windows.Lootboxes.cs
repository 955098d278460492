namespace UI.Windows.Lootboxes
{
}

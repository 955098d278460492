namespace UI.Menus.MenuComponents
{
}

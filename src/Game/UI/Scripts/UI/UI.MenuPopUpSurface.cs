namespace UI.MenuPopUpSurface
{
}

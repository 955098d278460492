namespace UI.MenuSurface
{
}

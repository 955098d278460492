namespace UI.MenuOverlaySurface
{
}

namespace UI.CustomModules
{
}

namespace UI.Utils
{
}

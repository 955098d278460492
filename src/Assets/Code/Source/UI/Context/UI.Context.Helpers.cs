namespace UI.Context.Helpers
{
}

namespace UI.Context.Finish.Animations.ItemViewer
{
}

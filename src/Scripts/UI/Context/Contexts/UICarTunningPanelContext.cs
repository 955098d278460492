/// <summary>
/// Tuning menu: activating it removes the bottom garage row, the paint button replaces the top
/// context with the paint panel, and the wheels and body buttons only show a modal message saying
/// they will come later.
/// </summary>
public class UICarTunningPanelContext : BaseContext
{
    public override BackButtonDisplayMode backButtonDisplayMode { get { return BackButtonDisplayMode.Show; } }

    public override void OnActivate()
    {
        base.OnActivate();
        owner.UnsafeRemove<UIBottomGarageRowContext>();
    }

    public void OnButtonPaintClick()
    {
        owner.SubstituteTopAndPush<UICarPaintPanelContext>();
    }
    
    public void OnButtonWheelsClick()
    {
        ShowNotImplementedMessageBox();
    }
    
    public void OnButtonBodyClick()
    {
        ShowNotImplementedMessageBox();
    }

    private void ShowNotImplementedMessageBox()
    {
        UIModalWindowContext.Show(owner, string.Empty, "#ui_will_be_impl_in_future_updates", "#ui_ok", null);
    }
}

/*
 * A modal-ordered overlay moved to the top of its siblings on activation, with its lock panel
 * hidden until SetShowUI turns it on.
 */
using DI;
using UI.Context;

public class UIScreenLock : BaseContext
{
    public UnityEngine.GameObject lockPanel;

    public override ContextPreferredOrder preferredDisplayOrder
    {
        get { return ContextPreferredOrder.ModalWindow; }
    }

    /// <summary>
    /// Blocks back navigation from a physical key only.
    /// </summary>
    public override bool IsBlockingGoingBack(bool isPhysicalKey)
    {
        return isPhysicalKey;
    }

    public override void OnActivate()
    {
        base.OnActivate();
        transform.SetAsLastSibling();
        UIUtils.SetActive(lockPanel, false);
    }

    public void SetShowUI(bool value)
    {
        UIUtils.SetActive(lockPanel, value);
    }
}

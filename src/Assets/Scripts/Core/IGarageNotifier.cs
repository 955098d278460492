/// <summary>
/// A garage notifier's contract: set its update mode, hide it, refresh its state.
/// </summary>
public interface IGarageNotifier
{
    void SetUpdateStateMode(GarageNotifierUpdateStateMode mode);
    void Hide();
    bool UpdateState();
}

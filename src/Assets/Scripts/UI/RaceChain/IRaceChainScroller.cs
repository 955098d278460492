/// <summary>
/// Scrolls a race chain view to an index over a duration and returns a bool.
/// </summary>
public interface IRaceChainScroller
{
    float defaultScrollDuration { get; }

    bool ScrollTo(int index, float duration, bool fromBeginning);
}

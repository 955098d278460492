/// <summary>
/// Drawing progress for one car: current held against max required; collected once current reaches
/// max.
/// </summary>
public class CarDrawingsInfo
{
    public int current = 0;
    public int max = 0;

    public bool IsForDrawings()
    {
        return max > 0;
    }

    public bool IsCollected()
    {
        return current >= max;
    }

    public int RemainedCount()
    {
        return max - current;
    }
}

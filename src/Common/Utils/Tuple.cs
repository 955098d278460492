/// <summary>
/// Mutable pair with public fields; the empty constructor leaves both at their defaults.
/// </summary>
public class Tuple<T1, T2>
{
    public T1 first;
    public T2 second;

    public Tuple()
    {
    }

    public Tuple(T1 first, T2 second)
    {
        this.first = first;
        this.second = second;
    }
}

/// <summary>
/// Generic holder for a value's add and subtract steps and its min and max bounds.
/// </summary>
public class ValueChangeConstraints<T>
{
    public T addValueStep;
    public T subValueStep;
    public T minValue;
    public T maxValue;
}

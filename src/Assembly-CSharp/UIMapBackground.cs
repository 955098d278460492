/// <summary>
/// Has no members of its own; all behaviour comes from BaseContext.
/// </summary>
public class UIMapBackground : BaseContext
{
}

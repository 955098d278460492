/*
 * A context whose shouldPauseMainRender flag is always true.
 */
using DI;

public class BaseSettingsContext : BaseContext
{
    public override bool shouldPauseMainRender
    {
        get
        {
            return true;
        }
    }
}

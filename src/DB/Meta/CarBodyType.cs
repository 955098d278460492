/*
 * Defines only None; no body types are listed.
 */
namespace DB.Meta
{
    public enum CarBodyType
    {
        None
    }
}

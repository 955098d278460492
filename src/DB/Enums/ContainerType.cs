/*
 * Container kinds Type1 to Type6, with None as the zero default.
 */
namespace DB.Enums
{
    public enum ContainerType
    {
        None,
        Type1,
        Type2,
        Type3,
        Type4,
        Type5,
        Type6
    }
}

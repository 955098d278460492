/*
 * Defines only None, explicitly zero; no other point types exist here.
 */
namespace DB.Enums
{
    public enum CountryPointType
    {
        None = 0
    }
}

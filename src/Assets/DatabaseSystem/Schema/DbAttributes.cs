/*
 * Marker attributes with no members; the table-record check skips any type marked CustomType.
 */
namespace ZalviRel
{
    public class CustomType : System.Attribute
    {
    }

    public class ObsoleteMeta : System.Attribute
    {
    }
}

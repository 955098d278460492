/*
 * Car classes Class1 to Class5, with None as the zero default.
 */
namespace DB.Meta
{
    public enum CarClass
    {
        None,
        Class1,
        Class2,
        Class3,
        Class4,
        Class5
    }
}

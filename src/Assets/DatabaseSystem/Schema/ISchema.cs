/*
 * Read access to a table of rows by id or by position, plus a count.
 */
namespace ZalviRel
{
    public interface ISchema
    {
        Type GetElementById<Type>(int id) where Type : class, IDbItem;

        Type GetElementByIndex<Type>(int index) where Type : class, IDbItem;

        int Count { get; }
    }
}

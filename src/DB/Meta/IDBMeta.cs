/*
 * Marker interface that inherits IDbItem and adds no members.
 */
namespace DB.Meta
{
    public interface IDBMeta : ZalviRel.IDbItem
    {
    }
}

/*
 * Minimal contract for a database row: a readable and writable integer id.
 */
namespace ZalviRel
{
    public interface IDbItem
    {
        int id { get; set; }
    }
}

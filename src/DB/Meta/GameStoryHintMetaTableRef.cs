/*
 * Serializable TableRecordRefBase subclass with no members of its own.
 */
namespace DB.Meta
{
    [System.Serializable]
    public class GameStoryHintMetaTableRef : ZalviRel.TableRecordRefBase
    {
    }
}

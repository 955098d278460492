/*
 * Serializable BaseSchema specialization for GameStoryHintMeta that adds no members.
 */
namespace DB.Meta
{
    [System.Serializable]
    public class GameStoryHintMetaDatabase : ZalviRel.BaseSchema<GameStoryHintMeta>
    {
    }
}

/*
 * Serializable schema container whose records are NitroSetupMeta entries.
 */
namespace DB.Meta
{
    [System.Serializable]
    public class NitroSetupMetaDatabase : ZalviRel.BaseSchema<NitroSetupMeta>
    {
    }
}

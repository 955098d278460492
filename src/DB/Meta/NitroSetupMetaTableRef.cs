/*
 * Serializable table record reference adding nothing to TableRecordRefBase.
 */
namespace DB.Meta
{
    [System.Serializable]
    public class NitroSetupMetaTableRef : ZalviRel.TableRecordRefBase
    {
    }
}

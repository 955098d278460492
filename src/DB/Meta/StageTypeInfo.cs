/*
 * Keys choosing a stage type's caption or its description.
 */
namespace DB.Meta
{
    public enum StageTypeInfo
    {
        Caption,
        Description
    }
}

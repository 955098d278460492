/// <summary>
/// Concrete holder whose Initialize empties the table list and whose RegisterExternal lets external
/// data add tables.
/// </summary>
public class StaticDictionariesHolder : BaseXMLDictionaryHolder
{
    public StaticDictionariesHolder() : base()
    {
    }

    public override void Initialize()
    {
        allLists.Clear();
    }

    public void RegisterExternal(IExternalStaticData exernalData)
    {
        exernalData.Register(allLists);
    }
}

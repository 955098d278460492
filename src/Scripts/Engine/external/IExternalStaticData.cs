/*
 * Contract for registering static data lists into a shared list.
 */
using System.Collections.Generic;

public interface IExternalStaticData
{
    void Register(List<IListToDictionary> allLists);
}

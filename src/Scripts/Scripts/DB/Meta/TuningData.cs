/*
 * XML root holding wheel rim records.
 */
using System.Collections.Generic;
using Xml = System.Xml.Serialization;

public class TuningData : IExternalStaticData
{
    [Xml.XmlArray]
    public List<DB.Meta.WheelRimMeta> wheelRims = new List<DB.Meta.WheelRimMeta>();

    /// <summary>
    /// The table shares the wheelRims list, so deserialized rims can be queried as WheelRimMeta.
    /// </summary>
    public void Register(List<IListToDictionary> allLists)
    {
        allLists.Add(new ListToDictionary<DB.Meta.WheelRimMeta>(wheelRims));
    }
}

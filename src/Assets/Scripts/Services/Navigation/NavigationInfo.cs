using System.Collections.Generic;

using DB.Meta;
using DB.Meta.SmallSerializables;
using DI;

/// <summary>
/// Implementation of a container with items, by unique name or id 
/// </summary>
public class NavigationInfo
{
  /// <summary>
  /// inventory item part true description
  /// </summary>    
  public InventoryItem inventoryItem;
  /// <summary>
  /// Set by derived types; a null or empty array makes both searches return empty lists.
  /// </summary>
  protected string[] m_stringIds;

  public List<StageDropMetaMivatro> GetStages()
  {
    // -1 lifts the result limit.
    return ItemNavigation.FindStages(-1, m_stringIds);
  }


  public List<ContainerMetaMivatro> GetContainers()
  {
    return ItemNavigation.FindContainers(-1, m_stringIds);
  }

  /// <summary>
  /// Runs both searches on every call, so logging this costs as much as GetStages plus
  /// GetContainers.
  /// </summary>
  public override string ToString()
  {
    var stages = GetStages();
    var containers = GetContainers();

    string result = "[Navigation] CarPartNavigationInfo: (Click me!)";

    result += "\n>Stages " + stages.Count + " : ";
    stages.ForEach((item) => result += "\n" + item.name);

    result += "\n>Containers: " + containers.Count + " : ";
    containers.ForEach((item) => result += "\n" + item.name);

    return result;
  }
}

/*
 * Tags a scene object with one category; LevelData.ObjectCategoryData uses the same categories
 * when giving the segment range in which each one is enabled.
 */
using StackDI;
using UnityEngine;

public class LevelObjectCategory : MonoBehaviour
{
    public enum Category
    {
        NotSet,
        Barrel,
        WindTurbine,
        Bridge,
        Castle,
        Funicular,
        Hut,
        Repository,
        Pipe,
        PromZone,
        Billboard,
        BigBridge,
        Stones,
        DesertBridge,
        Signs,
        Rocks,
        Viaduk,
        Train,
        Trees,
        Tutorial,
        Baloons,
        Sat,
        Entertainment
    }

    /// <summary>
    /// A newly added component starts at NotSet, the enum's zero value.
    /// </summary>
    public Category category;
}

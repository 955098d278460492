// Stand-in for the DA Asset Tracker plug-in's namespaces (DA.AssetTracker, DA.AssetTracker.Tracker): the race files import them but call nothing from them.
namespace DA.AssetTracker.Tracker
{
    // A namespace reaches the game's assembly only through a type.
    internal static class NamespaceAnchor { }
}

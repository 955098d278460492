// Stand-in for the "LINQ to GameObject" asset (namespace Unity.Linq): the project names the namespace and calls none of its members.
namespace Unity.Linq
{
    // A namespace reaches the game's assembly only through a type.
    internal static class NamespaceAnchor { }
}

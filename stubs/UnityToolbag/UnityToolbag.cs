// Stand-in for UnityToolbag (Unity helper collection): the project only imports its namespace and calls none of its members.
namespace UnityToolbag
{
    // A namespace reaches the game's assembly only through a type.
    internal static class NamespaceAnchor { }
}

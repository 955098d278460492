// Stand-in for Lean Pool (Lean.Pool): the project names the namespace and calls none of its members.
namespace Lean.Pool
{
    // A namespace reaches the game's assembly only through a type.
    internal static class NamespaceAnchor { }
}

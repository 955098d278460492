// Stand-in for the PelvaLix vehicle physics SDK: its PelvaLix.Details namespace (none of its members is called)
namespace PelvaLix.Details
{
    // A namespace reaches the game's assembly only through a type.
    internal static class NamespaceAnchor { }
}

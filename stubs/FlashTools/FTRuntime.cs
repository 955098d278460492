// Stand-in for Flash Animation Toolset's runtime namespace (FTRuntime): the project imports it but calls nothing from it.
namespace FTRuntime
{
    // A namespace reaches the game's assembly only through a type.
    internal static class NamespaceAnchor { }
}

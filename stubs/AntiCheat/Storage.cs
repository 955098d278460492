// Stand-in for CodeStage Anti-Cheat Toolkit's Storage namespace: the game imports it and calls nothing from it.
namespace CodeStage.AntiCheat.Storage
{
    // A namespace reaches the game's assembly only through a type.
    internal static class NamespaceAnchor { }
}

// Stand-in for Zenject (Extenject), the dependency injection framework: no member of it is called
namespace Zenject
{
    // A namespace reaches the game's assembly only through a type.
    internal static class NamespaceAnchor { }
}

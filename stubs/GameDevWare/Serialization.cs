// Stand-in for GameDevWare.Serialization (Json + MessagePack Serialization asset): the project names the namespace; its JSON calls resolve to SimpleJSON.JSON, the serializer the save data uses.
namespace GameDevWare.Serialization
{
    // A namespace reaches the game's assembly only through a type.
    internal static class NamespaceAnchor { }
}

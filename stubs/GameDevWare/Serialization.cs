// Stand-in for GameDevWare.Serialization (Json + MessagePack Serialization asset): the project names the namespace; its JSON calls resolve to SimpleJSON.JSON, the serializer the save data uses.
namespace GameDevWare.Serialization
{
}

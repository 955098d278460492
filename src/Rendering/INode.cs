/*
 * Empty marker interface in the rendering namespace.
 */
namespace Rendering
{
    public interface INode
    {
    }
}

/*
 * Choices for how often realtime reflections are updated.
 */
namespace Rendering
{
    public enum ReflectionsUpdateMode
    {
        OnlyOnce,
        HalfUpdate,
        FullUpdate
    }
}

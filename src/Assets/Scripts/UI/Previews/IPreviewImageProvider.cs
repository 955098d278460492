/*
 * Contract to set up a preview in a UI Image and free it later.
 */
namespace UI.Previews
{
    public interface IPreviewImageProvider
    {
        void Setup(UnityEngine.UI.Image target);
        void Free(UnityEngine.UI.Image target);
    }
}

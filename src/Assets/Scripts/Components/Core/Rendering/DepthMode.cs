namespace Rendering
{
    // значение - число бит буфера глубины RenderTexture
    public enum DepthMode
    {
        None = 0,
        Depth = 16,
        DepthStencil = 24
    }
}

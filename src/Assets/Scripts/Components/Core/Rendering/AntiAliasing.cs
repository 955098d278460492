namespace Rendering
{
    // значение - число сэмплов RenderTexture.antiAliasing
    public enum AntiAliasing
    {
        None = 1,
        X2 = 2,
        X4 = 4,
        X8 = 8
    }
}

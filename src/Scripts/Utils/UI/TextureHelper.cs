/*
 * Rescales a texture in place to a new height, keeping its aspect ratio, by bilinear sampling of
 * the old pixels before resizing.
 */
using UnityEngine;

public static class TextureHelper
{
    public static void ResizeByHeightAndApply(Texture2D texture, int height)
    {
        if (texture == null || height <= 0 || texture.height == height)
        {
            return;
        }

        // e.g. 200x100 scaled to height 50 gives width round(200*50/100) = 100; never below 1.
        int width = Mathf.Max(1, Mathf.RoundToInt(texture.width * (float)height / texture.height));
        var pixels = new Color[width * height];
        for (int y = 0; y < height; y++)
        {
            float v = (y + 0.5f) / height;
            for (int x = 0; x < width; x++)
            {
                pixels[y * width + x] = texture.GetPixelBilinear((x + 0.5f) / width, v);
            }
        }

        texture.Resize(width, height);
        texture.SetPixels(pixels);
        texture.Apply();
    }
}

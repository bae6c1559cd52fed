using UnityEngine;

/// <summary>
/// Resizes textures in place.
/// </summary>
public static class TextureScale
{
    /// <summary>
    /// Resamples the texture to newWidth x newHeight with bilinear filtering; the result is applied.
    /// </summary>
    public static void Bilinear(Texture2D tex, int newWidth, int newHeight)
    {
        int width = tex.width;
        int height = tex.height;
        Color[] source = new Color[width * height];
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                source[y * width + x] = tex.GetPixel(x, y);
            }
        }

        tex.Resize(newWidth, newHeight);
        // Pixel centres are mapped onto each other, so an unscaled axis keeps its pixels.
        float ratioX = (float)width / newWidth;
        float ratioY = (float)height / newHeight;
        for (int y = 0; y < newHeight; y++)
        {
            float sourceY = Mathf.Clamp((y + 0.5f) * ratioY - 0.5f, 0f, height - 1);
            int y0 = (int)sourceY;
            int y1 = Mathf.Min(y0 + 1, height - 1);
            float fy = sourceY - y0;
            for (int x = 0; x < newWidth; x++)
            {
                float sourceX = Mathf.Clamp((x + 0.5f) * ratioX - 0.5f, 0f, width - 1);
                int x0 = (int)sourceX;
                int x1 = Mathf.Min(x0 + 1, width - 1);
                float fx = sourceX - x0;
                Color bottom = Color.Lerp(source[y0 * width + x0], source[y0 * width + x1], fx);
                Color top = Color.Lerp(source[y1 * width + x0], source[y1 * width + x1], fx);
                tex.SetPixel(x, y, Color.Lerp(bottom, top, fy));
            }
        }
        tex.Apply();
    }
}

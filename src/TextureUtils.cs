using UnityEngine;

/// <summary>
/// Picture resizing for avatars.
/// </summary>
public static class TextureUtils
{
    /// <summary>
    /// A new texture of exactly targetWidth x targetHeight: the source is scaled, keeping its
    /// proportions, until it covers the target, and what overflows is cut evenly from both sides.
    /// Pixels are sampled bilinearly.
    /// </summary>
    public static Texture2D ResampleAndCrop(Texture2D source, int targetWidth, int targetHeight)
    {
        int sourceWidth = source.width;
        int sourceHeight = source.height;
        float scale = Mathf.Max((float)targetWidth / sourceWidth, (float)targetHeight / sourceHeight);
        // Offsets, in source pixels, of the part that stays.
        float offsetX = (sourceWidth - targetWidth / scale) / 2f;
        float offsetY = (sourceHeight - targetHeight / scale) / 2f;

        Color32[] sourcePixels = source.GetPixels32();
        Color32[] targetPixels = new Color32[targetWidth * targetHeight];
        for (int y = 0; y < targetHeight; y++)
        {
            float sourceY = Mathf.Clamp(offsetY + (y + 0.5f) / scale - 0.5f, 0f, sourceHeight - 1);
            int y0 = (int)sourceY;
            int y1 = Mathf.Min(y0 + 1, sourceHeight - 1);
            float fy = sourceY - y0;
            for (int x = 0; x < targetWidth; x++)
            {
                float sourceX = Mathf.Clamp(offsetX + (x + 0.5f) / scale - 0.5f, 0f, sourceWidth - 1);
                int x0 = (int)sourceX;
                int x1 = Mathf.Min(x0 + 1, sourceWidth - 1);
                float fx = sourceX - x0;
                Color32 top = Lerp(sourcePixels[y0 * sourceWidth + x0], sourcePixels[y0 * sourceWidth + x1], fx);
                Color32 bottom = Lerp(sourcePixels[y1 * sourceWidth + x0], sourcePixels[y1 * sourceWidth + x1], fx);
                targetPixels[y * targetWidth + x] = Lerp(top, bottom, fy);
            }
        }

        Texture2D result = new Texture2D(targetWidth, targetHeight);
        result.SetPixels32(targetPixels);
        result.Apply();
        return result;
    }

    private static Color32 Lerp(Color32 a, Color32 b, float t)
    {
        return new Color32((byte)(a.r + (b.r - a.r) * t), (byte)(a.g + (b.g - a.g) * t),
            (byte)(a.b + (b.b - a.b) * t), (byte)(a.a + (b.a - a.a) * t));
    }
}

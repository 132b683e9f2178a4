using System.IO;
using UnityEngine;

/// <summary>
/// Writes what a render texture holds to an image file.
/// </summary>
public static class SaveTextureToFile
{
    /// <summary>
    /// jpgQuality applies to JPEG output only; the files written here are PNG (lossless).
    /// </summary>
    public static void SaveRenderTextureToFile(RenderTexture renderTexture, string filePath, int jpgQuality)
    {
        RenderTexture previous = RenderTexture.active;
        RenderTexture.active = renderTexture;
        Texture2D texture = new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.RGB24, false);
        texture.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
        texture.Apply();
        RenderTexture.active = previous;
        string folder = Path.GetDirectoryName(filePath);
        if (!string.IsNullOrEmpty(folder))
        {
            Directory.CreateDirectory(folder);
        }
        File.WriteAllBytes(filePath, texture.EncodeToPNG());
        Object.Destroy(texture);
    }
}

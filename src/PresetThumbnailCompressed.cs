using System;
using UnityEngine;

/// <summary>
/// The mask image of the preset buttons' thumbnails, handed out as a base64 PNG string
/// (the form HelperFunctions.CreateThumbnail reads).
/// </summary>
public static class PresetThumbnailCompressed
{
    private const int _Size = 64;
    private static string s_PNG;

    // An opaque white square the size of a thumbnail: the whole preview shows through the mask.
    public static string StringConvertedPNG()
    {
        if (s_PNG == null)
        {
            var texture = new Texture2D(_Size, _Size);
            var pixels = new Color32[_Size * _Size];
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = new Color32(255, 255, 255, 255);
            }
            texture.SetPixels32(pixels);
            texture.Apply();
            s_PNG = Convert.ToBase64String(texture.EncodeToPNG());
        }
        return s_PNG;
    }
}

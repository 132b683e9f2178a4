/*
 * Static utilities shared across the app: UI pointer hit tests through the EventSystem, and
 * texture, sprite and screenshot conversion. It also creates the user's DICOM folders and default
 * colour scheme files under AppManager.Instance._UserPath. Other helpers wrap a coroutine to
 * report its final value, compare floats and vectors within a tolerance, sanitise filenames and
 * clear delegates. The rest do GZip compression and base-62 encoding of unsigned integers. The
 * pointer tests build on GetEventSystemRaycastResults, which reads InputManager.s_PointerPos.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using LanteMex;
using LanteMex.Input;
using UnityEngine;
using UnityEngine.EventSystems;

public static class HelperFunctions
{
    /// <summary>
    /// Compares each hit object's layer number with the integer value of _uILayer and returns on
    /// the first match; an empty list gives false.
    /// </summary>
    public static bool IsPointerOverUIElement(List<RaycastResult> eventSystemRaycastResults, LayerMask _uILayer)
    {
        for (var index = 0; index < eventSystemRaycastResults.Count; index++)
        {
            var curRaycastResult = eventSystemRaycastResults[index];
            if (curRaycastResult.gameObject.layer == _uILayer)
                return true;
        }
        
        return false;
    }

    public static bool IsPointerOverUIElement(LayerMask _uILayer)
    {
        return IsPointerOverUIElement(GetEventSystemRaycastResults(),_uILayer);
    }

    public static bool IsPointerOverUIElement()
    {
        // Passes the layer index of the layer named UI, as returned by LayerMask.NameToLayer.
        return IsPointerOverUIElement(GetEventSystemRaycastResults(), LayerMask.NameToLayer("UI"));
    }

    public static Texture2D ToTexture2D(RenderTexture rTex) {
        Texture2D tex = new Texture2D(rTex.width, rTex.height, TextureFormat.RGB24, false);
        // ReadPixels copies from the active render texture, so rTex is made active first; it is
        // left active afterwards.
        RenderTexture.active = rTex;
        tex.ReadPixels(new Rect(0, 0, rTex.width, rTex.height), 0, 0);
        tex.Apply();
        return tex;
    }

    public static Texture2D ToTexture2D(byte[] bytes, int width = 256, int height = 256, TextureFormat texFormat = TextureFormat.RGB24, bool mipChain = false)
    {
        Texture2D tex = new Texture2D(width, height, texFormat, mipChain);
        // LoadImage resizes the texture to the decoded image, so width, height and texFormat only
        // describe the starting texture.
        tex.LoadImage(bytes);
        return tex;
    }

    public static Sprite CreateThumbnail(Texture2D texture2D)
    {
        return Sprite.Create(texture2D, new Rect(0.0f, 0.0f, texture2D.width, texture2D.height),
            new Vector2(0.5f, 0.5f));
    }

    public static Sprite CreateThumbnail(string stringEncodedPNG)
    {
        if (string.IsNullOrEmpty(stringEncodedPNG))
        {
            Debug.LogError("Tried to create thumbnail with null string, returning null sprite.");
            return null;
        }
        
        byte[] bytes = Convert.FromBase64String(stringEncodedPNG);
        // The 64 by 64 size is replaced by the decoded PNG's own size, so the sprite rect below
        // matches the image.
        Texture2D tex = new Texture2D(64, 64);
        tex.LoadImage(bytes);
        return Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
    }

    public static byte[] ThumbnailToBytes(string stringEncodedPNG)
    {
        if (string.IsNullOrEmpty(stringEncodedPNG))
        {
            Debug.LogError("Tried to create thumbnail with null string, returning null sprite.");
            return null;
        }

        return Convert.FromBase64String(stringEncodedPNG);
    }

    public static List<RaycastResult> GetEventSystemRaycastResults()
    {
        PointerEventData eventData = new PointerEventData(EventSystem.current);
        eventData.position = InputManager.s_PointerPos;
        List<RaycastResult> raysastResults = new List<RaycastResult>();
        EventSystem.current.RaycastAll(eventData, raysastResults);
        return raysastResults;
    }

    /// <summary>
    /// Returns screenshot for target camera
    /// </summary>
    public static Texture2D GetScreenShot(Camera targetCamera, int width = 256, int height = 256, 
                                          TextureFormat texFormat = TextureFormat.RGB24, bool mipChain = false)
    {
        if (targetCamera == null) return null;
        // The camera renders into a temporary texture and its pixels are read while it is active.
        // Then the active texture and camera target are reset, and the temporary texture is
        // released before returning.
        var currentRT = RenderTexture.GetTemporary(width, height);
        var screenShot = new Texture2D(width, height, texFormat, mipChain);
        targetCamera.targetTexture = currentRT;
        targetCamera.Render();
        RenderTexture.active = currentRT;
        screenShot.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        screenShot.Apply();
        RenderTexture.active = null;
        targetCamera.targetTexture = null;
        RenderTexture.ReleaseTemporary(currentRT);
        return screenShot;
    }

    public static void InitializeDICOMFolders()
    {
        if (!Directory.Exists(Path.Combine(AppManager.Instance._UserPath, DICOMConstants.LOCAL_DICOM_FOLDER)))
            Directory.CreateDirectory(Path.Combine(AppManager.Instance._UserPath, DICOMConstants.LOCAL_DICOM_FOLDER));
        
        if (!Directory.Exists(Path.Combine(AppManager.Instance._UserPath, DICOMConstants.LOCAL_DICOM_LIBRARY)))
            Directory.CreateDirectory(Path.Combine(AppManager.Instance._UserPath, DICOMConstants.LOCAL_DICOM_LIBRARY));
        
        if (!Directory.Exists(Path.Combine(AppManager.Instance._UserPath, DICOMConstants.LOCAL_PRESETS_LIBRARY)))
            Directory.CreateDirectory(Path.Combine(AppManager.Instance._UserPath, DICOMConstants.LOCAL_PRESETS_LIBRARY));
        
        if (!Directory.Exists(Path.Combine(AppManager.Instance._UserPath, DICOMConstants.LOCAL_SCENES_LIBRARY)))
            Directory.CreateDirectory(Path.Combine(AppManager.Instance._UserPath, DICOMConstants.LOCAL_SCENES_LIBRARY));

        InitializeTransferFunctions();
    }

    public static void InitializeTransferFunctions()
    {
        if (!Directory.Exists(Path.Combine(AppManager.Instance._UserPath, DICOMConstants.COLOR_SCHEMES_FOLDER)))
        {
            Directory.CreateDirectory(Path.Combine(AppManager.Instance._UserPath, DICOMConstants.COLOR_SCHEMES_FOLDER));

            // A newly created folder gets every default scheme copied from
            // Resources/DICOMTransferFunctions, saved under the asset's name.
            foreach (string curColorScheme in DICOMConstants._DEFAULT_COLOR_SCHEMES)
            {
                TextAsset tf = Resources.Load<TextAsset>("DICOMTransferFunctions/" + curColorScheme);
                File.WriteAllText(Path.Combine(AppManager.Instance._UserPath, DICOMConstants.COLOR_SCHEMES_FOLDER, tf.name), tf.text);
            }
        }
        
        // Runs even when the folder already existed, restoring any default scheme file that is
        // missing.
        foreach (string curColorScheme in DICOMConstants._DEFAULT_COLOR_SCHEMES)
        {
            if (!File.Exists(Path.Combine(AppManager.Instance._UserPath, DICOMConstants.COLOR_SCHEMES_FOLDER, curColorScheme)))
            {
                Tester.Log("NOT TF " + curColorScheme, "white");
                TextAsset tf = Resources.Load<TextAsset>("DICOMTransferFunctions/" + curColorScheme);
                File.WriteAllText(Path.Combine(AppManager.Instance._UserPath, DICOMConstants.COLOR_SCHEMES_FOLDER, tf.name), tf.text);
            }
        }
    }

    /// <summary>
    /// Yields every item of target unchanged, then calls output with the last yielded item cast to
    /// T; if target yields nothing, output receives null cast to T.
    /// </summary>
    public static IEnumerator Run<T>(IEnumerator target, Action<T> output)
    {
        object result = null;

        while (target.MoveNext())
        {
            result = target.Current;
            yield return result;
        }

        output((T) result);
    }
    
    #region SIMULATED FLOAT EQ ASSUMPTION - SHOULD BE CALLED FROM DALTENO MATH PACKAGE
    public static bool FloatEquality(float a, float b, float e)
    {
        if (a == b)
            return true;
        // Open bounds: with b=1 and e=0.5, a=1.2 gives true, while a=1.5, exactly on the edge,
        // gives false.
        if ((a > (b - e)) && (a < (b + e)))
            return true;
        return false;
    }

    /// <summary>
    /// True only when all three components pass FloatEquality with the same tolerance.
    /// </summary>
    public static bool Vector3Equality(Vector3 a, Vector3 b, float e)
    {
        if (FloatEquality(a.x, b.x, e)
             && FloatEquality(a.y, b.y, e)
             && FloatEquality(a.z, b.z, e))
            return true;
        return false;
    }
    #endregion

    //file system safe filename
    public static string ReplaceInvalidChars(string filename)
    {
        // Splitting on each invalid character and joining with underscores turns every such
        // character into one underscore, so two adjacent invalid characters become two
        // underscores.
        return string.Join("_", filename.Split(Path.GetInvalidFileNameChars()));
    }

    public static void ClearAction(ref Action action)
    {
        if (action != null)
        {
            // Removes every delegate in the invocation list through the ref parameter, so the
            // caller's field ends up null.
            foreach (var del in action.GetInvocationList())
            {
                action -= del as Action;
            }
        }
    }
    
    public static byte[] Zip(string uncompressed)
    {
        using (var ms = new MemoryStream())
        {
            // The writer and GZip stream are disposed before ToArray so all compressed data is
            // flushed into ms; the output is UTF-8 text in GZip format.
            using (var gzip = new GZipStream(ms, CompressionLevel.Optimal))
            using (var w = new StreamWriter(gzip, Encoding.UTF8))
                w.Write(uncompressed);
            return ms.ToArray();
        }
    }
    
    public static byte[] Zip(byte[] uncompressed)
    {
        using (var ms = new MemoryStream())
        {
            // Disposing the GZip stream before ToArray writes its final block into ms.
            using (var gzip = new GZipStream(ms, CompressionLevel.Optimal))
                gzip.Write(uncompressed);
            return ms.ToArray();
        }
    }

    public static string UnzipTostring(byte[] compressed)
    {
        using (var ms = new MemoryStream(compressed))
        using (var gzip = new GZipStream(ms, CompressionMode.Decompress))
        using (var w = new StreamReader(gzip, Encoding.UTF8))
            return w.ReadToEnd();
    }
    
    public static byte[] Unzip(byte[] compressed)
    {
        using (var ms = new MemoryStream(compressed))
        using (var msu = new MemoryStream())
        {
            // Decompresses the whole input into msu; input that is not GZip data makes the stream
            // throw.
            using (var gz = new GZipStream(ms, CompressionMode.Decompress)) gz.CopyTo(msu);
            return msu.ToArray();
        }
    }

    /// <summary>
    /// Digit table for base 62: digits, then upper case, then lower case, so 'A' is 10 and 'a' is
    /// 36.
    /// </summary>
    private static readonly char[] BaseChars = 
    "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz".ToCharArray();

    /// <summary>
    /// Reverse lookup from each digit character to its value.
    /// </summary>
    private static readonly Dictionary<char, int> CharValues = BaseChars.Select((c, i) => new { Char = c, Index = i }).ToDictionary(c => c.Char, c => c.Index);

    public static string Base10ToBase62(ulong value) {
        ulong targetBase = (ulong)BaseChars.Length;
        // Determine exact number of characters to use.
        char[] buffer = new char[Math.Max((int)Math.Ceiling(Math.Log(value + 1, targetBase)), 1)];

        // Digits are written from the end of the buffer: 62 writes '0' then '1', giving "10";
        // value 0 still writes one '0' because the loop body runs once.
        var i = buffer.Length;
        do {
            buffer[--i] = BaseChars[value % targetBase];
            value = value / targetBase;
        }
        while (value > 0);

        // Starting at i drops any leading slots that the length estimate left unused.
        return new string(buffer, i, buffer.Length - i);
    }

    public static ulong Base62ToBase10(string number)
    {
        var Chars = number.ToCharArray();
        var m = Chars.Length - 1;
        var n = BaseChars.Length;
        uint x;
        ulong r = 0;
        // Reads digits most significant first: "10" gives 1 x 62 + 0 x 1 = 62. A character outside
        // the table throws KeyNotFoundException from the dictionary lookup.
        for (var i = 0; i < Chars.Length; i++)
        {
            x = (uint)CharValues[Chars[i]];
            var q = (ulong)Math.Pow(n, m--);
            r = r + x * q;
        }
        return r;
    }
}

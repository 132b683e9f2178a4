// Stand-in for Unity's UnityEngine.Texture, Texture2D, RenderTexture, Sprite, Graphics and ScreenCapture: a Texture2D keeps real pixels (PNG in and out for real); render textures only hold the colour a camera cleared them to.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB32 = 5, RGB24 = 3, RGBA32 = 4, BGRA32 = 14, R16 = 9, R8 = 63, RHalf = 15, RFloat = 18, RGFloat = 19, RGBAHalf = 17, RGBAFloat = 20 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, ARGBFloat = 11, RFloat = 14, RHalf = 15 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }

    public class Texture : Object
    {
        internal int _width, _height;

        public int width => _width;
        public int height => _height;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        // 8-bit formats keep Color32 pixels; half/float formats keep full Color values.
        private Color32[] _bytes;
        private Color[] _floats;

        private Texture2D() : this(2, 2) { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            Reinitialize(width, height, textureFormat, mipChain);
        }

        public TextureFormat format { get; private set; }
        private int mipmapCount = 1;

        private bool IsFloat => format == TextureFormat.RHalf || format == TextureFormat.RFloat || format == TextureFormat.RGFloat || format == TextureFormat.RGBAHalf || format == TextureFormat.RGBAFloat;

        public bool Reinitialize(int width, int height) => Reinitialize(width, height, format, mipmapCount > 1);

        public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap)
        {
            _width = Math.Max(1, width);
            _height = Math.Max(1, height);
            this.format = format;
            mipmapCount = hasMipMap ? 1 + (int)Math.Floor(Math.Log2(Math.Max(_width, _height))) : 1;
            _bytes = IsFloat ? null : new Color32[_width * _height];
            _floats = IsFloat ? new Color[_width * _height] : null;
            return true;
        }

        // What the format keeps of a colour: missing channels read back as Unity gives them.
        private Color Mask(Color c)
        {
            switch (format)
            {
                case TextureFormat.Alpha8: return new Color(1, 1, 1, c.a);
                case TextureFormat.R8: case TextureFormat.R16: case TextureFormat.RHalf: case TextureFormat.RFloat: return new Color(c.r, 0, 0, 1);
                case TextureFormat.RGFloat: return new Color(c.r, c.g, 0, 1);
                case TextureFormat.RGB24: return new Color(c.r, c.g, c.b, 1);
                default: return c;
            }
        }

        private int Index(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Repeat)
            {
                x = ((x % _width) + _width) % _width;
                y = ((y % _height) + _height) % _height;
            }
            else
            {
                x = Math.Clamp(x, 0, _width - 1);
                y = Math.Clamp(y, 0, _height - 1);
            }
            return y * _width + x;
        }

        private void Put(int i, Color c)
        {
            c = Mask(c);
            if (_floats != null) _floats[i] = c;
            else _bytes[i] = c;
        }

        private Color At(int i) => _floats != null ? _floats[i] : (Color)_bytes[i];

        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < _width && y < _height) Put(y * _width + x, color); }
        public Color GetPixel(int x, int y) => At(Index(x, y));

        public void SetPixels(Color[] colors) => SetPixels(0, 0, _width, _height, colors);

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            if (colors == null || colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    Put((y + j) * _width + x + i, colors[j * blockWidth + i]);
        }

        public Color[] GetPixels()
        {
            var a = new Color[_width * _height];
            for (int i = 0; i < a.Length; i++) a[i] = At(i);
            return a;
        }

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length < _width * _height) throw new ArgumentException("Array size must be at least width*height");
            for (int i = 0; i < _width * _height; i++) Put(i, colors[i]);
        }

        public Color32[] GetPixels32()
        {
            if (_bytes != null) return (Color32[])_bytes.Clone();
            var a = new Color32[_width * _height];
            for (int i = 0; i < a.Length; i++) a[i] = _floats[i];
            return a;
        }

        /// <summary>
        /// Nothing is uploaded and makeNoLongerReadable is ignored, so pixels stay readable. In
        /// Unity, Apply sends the pixels to the GPU and, when asked, drops the CPU copy so later
        /// reads throw.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        // Nothing is rendered: the region takes the colour the active render texture was cleared to (black for the screen).
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            Color fill = RenderTexture.active != null ? RenderTexture.active._fill : Color.black;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    SetPixel(destX + x, destY + y, fill);
        }

        // PNG is decoded for real; a JPEG gets its real size with blank pixels; other data gives a blank 2x2 and false.
        public bool LoadImage(byte[] data, bool markNonReadable = false)
        {
            // markNonReadable is ignored here; in Unity it drops the CPU copy of the pixels after
            // loading.
            if (ImageCodec.TryDecodePng(data, out int w, out int h, out Color32[] px))
            {
                Reinitialize(w, h, TextureFormat.RGBA32, mipmapCount > 1);
                _bytes = px;
                return true;
            }
            if (ImageCodec.TryJpegSize(data, out w, out h))
            {
                Reinitialize(w, h, TextureFormat.RGB24, mipmapCount > 1);
                return true;
            }
            Reinitialize(2, 2);
            return false;
        }

        public byte[] EncodeToPNG()
        {
            bool alpha = !(format == TextureFormat.RGB24 || format == TextureFormat.R8 || format == TextureFormat.R16 || format == TextureFormat.RHalf || format == TextureFormat.RFloat || format == TextureFormat.RGFloat);
            return ImageCodec.EncodePng(_width, _height, GetPixels32(), alpha);
        }
    }

    // Real voxel storage: one float per voxel for single-channel formats, a Color otherwise.
    public class Texture3D : Texture
    {
        private float[] _r;
        private Color[] _c;

        public Texture3D(int width, int height, int depth, TextureFormat textureFormat, bool mipChain)
        {
            _width = Math.Max(1, width);
            _height = Math.Max(1, height);
            this.depth = Math.Max(1, depth);
            format = textureFormat;
            int n = _width * _height * this.depth;
            bool single = textureFormat == TextureFormat.RFloat || textureFormat == TextureFormat.RHalf || textureFormat == TextureFormat.R8 || textureFormat == TextureFormat.R16 || textureFormat == TextureFormat.Alpha8;
            if (single) _r = new float[n]; else _c = new Color[n];
        }

        public int depth { get; }
        public TextureFormat format { get; }

        private float Single(Color c) => format == TextureFormat.Alpha8 ? c.a : c.r;
        private Color FromSingle(float v) => format == TextureFormat.Alpha8 ? new Color(1, 1, 1, v) : new Color(v, 0, 0, 1);

        public void SetPixelData<T>(T[] data, int mipLevel, int sourceDataStartIndex = 0) where T : struct
        {
            // mipLevel is ignored, and each element becomes one whole voxel (a byte fills all four
            // channels). Unity copies the array as raw bytes in the texture's own layout into the
            // given mip level.
            int n = Math.Min(data.Length - sourceDataStartIndex, _r != null ? _r.Length : _c.Length);
            for (int i = 0; i < n; i++)
            {
                object v = data[sourceDataStartIndex + i];
                Color c = v is float f ? new Color(f, f, f, f) : v is Color col ? col : v is byte b ? new Color(b / 255f, b / 255f, b / 255f, b / 255f)
                    : throw new ArgumentException("Unsupported pixel data type " + typeof(T).Name);
                if (_r != null) _r[i] = Single(c); else _c[i] = c;
            }
        }

        public void SetPixels(Color[] colors)
        {
            for (int i = 0; i < colors.Length && i < _width * _height * depth; i++)
                if (_r != null) _r[i] = Single(colors[i]); else _c[i] = colors[i];
        }

        public Color[] GetPixels()
        {
            var a = new Color[_width * _height * depth];
            for (int i = 0; i < a.Length; i++) a[i] = _r != null ? FromSingle(_r[i]) : _c[i];
            return a;
        }

        public Color GetPixel(int x, int y, int z)
        {
            int i = Math.Clamp(x, 0, _width - 1) + Math.Clamp(y, 0, _height - 1) * _width + Math.Clamp(z, 0, depth - 1) * _width * _height;
            return _r != null ? FromSingle(_r[i]) : _c[i];
        }

        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
    }

    public class RenderTexture : Texture
    {
        private static readonly List<RenderTexture> s_pool = new List<RenderTexture>();
        internal Color _fill = Color.clear;

        private RenderTexture() : this(256, 256, 0) { }
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            _width = width;
            _height = height;
            this.depth = depth;
            this.format = format;
        }

        public static RenderTexture active { get; set; }
        public new int width { get => _width; set => _width = value; }
        public new int height { get => _height; set => _height = value; }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        /// <summary>
        /// No GPU surface is made; Unity's Create allocates the hardware texture.
        /// </summary>
        public bool Create() => true;
        public void Release() => _fill = Color.clear;

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default)
        {
            lock (s_pool)
            {
                // Pooled textures stay until ResetAll; Unity also frees temporaries left unused
                // for a few frames.
                int i = s_pool.FindIndex(t => t != null && t.width == width && t.height == height && t.depth == depthBuffer && t.format == format);
                if (i < 0) return new RenderTexture(width, height, depthBuffer, format);
                RenderTexture rt = s_pool[i];
                s_pool.RemoveAt(i);
                rt._fill = Color.clear;
                return rt;
            }
        }

        internal static void ResetAll()
        {
            active = null;
            lock (s_pool) s_pool.Clear();
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp == null) return;
            lock (s_pool) if (!s_pool.Contains(temp)) s_pool.Add(temp);
        }
    }

    public class Sprite : Object
    {
        private Sprite() { }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;

        public Bounds bounds => new Bounds(new Vector3((rect.width * 0.5f - pivot.x) / pixelsPerUnit, (rect.height * 0.5f - pivot.y) / pixelsPerUnit, 0),
            new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0));

        // pivot is relative to the rect (0..1), as Unity's; the sprite reports it in pixels.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, name = texture != null ? texture.name : "" };
        }
    }

    public static class Graphics
    {
        // No shader runs: a render texture copied onto another passes on its clear colour.
        public static void Blit(Texture source, RenderTexture dest)
        {
            // A Texture2D source leaves dest unchanged here; Unity copies any texture's pixels
            // into dest.
            if (source is RenderTexture rt && dest != null) dest._fill = rt._fill;
        }

        /// <summary>
        /// mat is ignored; Unity draws source into dest through the material's shader.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat) => Blit(source, dest);
    }

    public static class ScreenCapture
    {
        // Nothing is drawn, so the capture is a black screen-sized PNG, written at once.
        public static void CaptureScreenshot(string filename, int superSize = 1)
        {
            int w = Screen.width * Math.Max(1, superSize), h = Screen.height * Math.Max(1, superSize);
            var px = new Color32[w * h];
            Array.Fill(px, new Color32(0, 0, 0, 255));
            File.WriteAllBytes(filename, ImageCodec.EncodePng(w, h, px, false));
        }
    }
}

// Stand-in helper for Unity's image import/export (ImageConversionModule): a real PNG reader/writer on System.IO.Compression's zlib, and a JPEG size reader.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    internal static class ImageCodec
    {
        private static readonly byte[] s_signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
        private static uint[] s_crcTable;

        private static int BE32(byte[] d, int p) => (d[p] << 24) | (d[p + 1] << 16) | (d[p + 2] << 8) | d[p + 3];

        private static uint Crc(byte[] d, int start, int count, uint crc = 0xFFFFFFFF)
        {
            if (s_crcTable == null)
            {
                var t = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                    t[n] = c;
                }
                s_crcTable = t;
            }
            for (int i = start; i < start + count; i++) crc = s_crcTable[(crc ^ d[i]) & 0xFF] ^ (crc >> 8);
            return crc;
        }

        private static void Chunk(Stream o, string type, byte[] data)
        {
            var buf = new byte[data.Length + 4];
            Encoding.ASCII.GetBytes(type, 0, 4, buf, 0);
            Buffer.BlockCopy(data, 0, buf, 4, data.Length);
            WriteBE(o, data.Length);
            o.Write(buf, 0, buf.Length);
            WriteBE(o, (int)~Crc(buf, 0, buf.Length));
        }

        private static void WriteBE(Stream o, int v)
        {
            o.WriteByte((byte)(v >> 24)); o.WriteByte((byte)(v >> 16)); o.WriteByte((byte)(v >> 8)); o.WriteByte((byte)v);
        }

        // Pixels are Unity's order (row 0 at the bottom); PNG rows go top down. 8-bit RGB or RGBA, filter None.
        internal static byte[] EncodePng(int w, int h, Color32[] px, bool alpha)
        {
            int ch = alpha ? 4 : 3, stride = w * ch;
            var raw = new byte[h * (stride + 1)];
            for (int y = 0; y < h; y++)
            {
                int o = y * (stride + 1) + 1, src = (h - 1 - y) * w;
                for (int x = 0; x < w; x++, o += ch)
                {
                    Color32 c = px[src + x];
                    raw[o] = c.r; raw[o + 1] = c.g; raw[o + 2] = c.b;
                    if (alpha) raw[o + 3] = c.a;
                }
            }
            byte[] z;
            using (var ms = new MemoryStream())
            {
                using (var zs = new ZLibStream(ms, CompressionLevel.Fastest)) zs.Write(raw, 0, raw.Length);
                z = ms.ToArray();
            }
            var ihdr = new byte[13];
            ihdr[0] = (byte)(w >> 24); ihdr[1] = (byte)(w >> 16); ihdr[2] = (byte)(w >> 8); ihdr[3] = (byte)w;
            ihdr[4] = (byte)(h >> 24); ihdr[5] = (byte)(h >> 16); ihdr[6] = (byte)(h >> 8); ihdr[7] = (byte)h;
            ihdr[8] = 8; ihdr[9] = (byte)(alpha ? 6 : 2);
            var png = new MemoryStream();
            png.Write(s_signature, 0, 8);
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", z);
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        // Reads non-interlaced PNGs of every colour type and bit depth (16-bit samples keep their high byte).
        internal static bool TryDecodePng(byte[] d, out int w, out int h, out Color32[] px)
        {
            w = h = 0;
            px = null;
            if (d == null || d.Length < 8) return false;
            for (int i = 0; i < 8; i++) if (d[i] != s_signature[i]) return false;
            int pos = 8, depth = 0, type = 0, interlace = 0;
            byte[] palette = null, trns = null;
            var idat = new MemoryStream();
            while (pos + 8 <= d.Length)
            {
                int len = BE32(d, pos), at = pos + 8;
                string name = Encoding.ASCII.GetString(d, pos + 4, 4);
                if (len < 0 || at + len > d.Length) return false;
                if (name == "IHDR" && len >= 13) { w = BE32(d, at); h = BE32(d, at + 4); depth = d[at + 8]; type = d[at + 9]; interlace = d[at + 12]; }
                else if (name == "PLTE") palette = d.AsSpan(at, len).ToArray();
                else if (name == "tRNS") trns = d.AsSpan(at, len).ToArray();
                else if (name == "IDAT") idat.Write(d, at, len);
                else if (name == "IEND") break;
                pos = at + len + 4;
            }
            int channels = type switch { 0 => 1, 2 => 3, 3 => 1, 4 => 2, 6 => 4, _ => 0 };
            // Interlaced PNGs are refused here and the call returns false, while Unity's LoadImage
            // reads them.
            if (w <= 0 || h <= 0 || channels == 0 || interlace != 0 || (type == 3 && palette == null)) return false;
            int bits = channels * depth, bpp = Math.Max(1, bits / 8), stride = (w * bits + 7) / 8;
            byte[] raw;
            try
            {
                idat.Position = 0;
                using var zs = new ZLibStream(idat, CompressionMode.Decompress);
                var o = new MemoryStream();
                zs.CopyTo(o);
                raw = o.ToArray();
            }
            catch (InvalidDataException) { return false; }
            if (raw.Length < h * (stride + 1)) return false;

            var prev = new byte[stride];
            var cur = new byte[stride];
            var pixels = new Color32[w * h];
            int max = (1 << Math.Min(depth, 8)) - 1;
            for (int y = 0; y < h; y++)
            {
                int f = raw[y * (stride + 1)];
                Array.Copy(raw, y * (stride + 1) + 1, cur, 0, stride);
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= bpp ? cur[i - bpp] : 0, b = prev[i], c = i >= bpp ? prev[i - bpp] : 0;
                    int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
                    int add = f switch { 1 => a, 2 => b, 3 => (a + b) >> 1, 4 => pa <= pb && pa <= pc ? a : pb <= pc ? b : c, _ => 0 };
                    cur[i] = (byte)(cur[i] + add);
                }
                int row = (h - 1 - y) * w;
                for (int x = 0; x < w; x++)
                {
                    byte S(int k)
                    {
                        if (depth == 8) return cur[x * channels + k];
                        if (depth == 16) return cur[(x * channels + k) * 2];
                        int bit = x * depth, v = (cur[bit >> 3] >> (8 - depth - (bit & 7))) & max;
                        return (byte)(type == 3 ? v : v * 255 / max);
                    }
                    switch (type)
                    {
                        case 0: { byte g = S(0); pixels[row + x] = new Color32(g, g, g, 255); break; }
                        case 2: pixels[row + x] = new Color32(S(0), S(1), S(2), 255); break;
                        case 3:
                            {
                                int idx = S(0);
                                if (idx * 3 + 2 >= palette.Length) return false;
                                byte al = trns != null && idx < trns.Length ? trns[idx] : (byte)255;
                                pixels[row + x] = new Color32(palette[idx * 3], palette[idx * 3 + 1], palette[idx * 3 + 2], al);
                                break;
                            }
                        case 4: { byte g = S(0); pixels[row + x] = new Color32(g, g, g, S(1)); break; }
                        default: pixels[row + x] = new Color32(S(0), S(1), S(2), S(3)); break;
                    }
                }
                (prev, cur) = (cur, prev);
            }
            px = pixels;
            return true;
        }

        // JPEG pixels are not decoded here; the size is read from the start-of-frame marker.
        internal static bool TryJpegSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d == null || d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8) return false;
            int pos = 2;
            while (pos + 9 < d.Length)
            {
                if (d[pos] != 0xFF) { pos++; continue; }
                int m = d[pos + 1];
                if (m == 0xFF || m == 0x01 || (m >= 0xD0 && m <= 0xD9)) { pos += 2; continue; }
                if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
                {
                    h = (d[pos + 5] << 8) | d[pos + 6];
                    w = (d[pos + 7] << 8) | d[pos + 8];
                    return w > 0 && h > 0;
                }
                pos += 2 + ((d[pos + 2] << 8) | d[pos + 3]);
            }
            return false;
        }
    }
}

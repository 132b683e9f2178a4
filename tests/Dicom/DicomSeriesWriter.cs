/*
 * Each slice becomes its own file, slice<z>.dcm: a 128-byte preamble, the DICM prefix, the meta
 * group, then the image elements in ascending tag order. Element encodes each one, and Text pads
 * its value. The slices share one series UID and differ only in instance number (z + 1), position
 * (z × thickness on the third axis) and pixel data.
 */
using System;
using System.IO;
using System.Text;

namespace Program.Tests.Dicom
{
    // Writes a small DICOM series (Part-10, explicit VR little endian, 16-bit signed pixels) for the tests; the rows are
    // rowSpacing apart when given, else spacing as the columns.
    public static class DicomSeriesWriter
    {
        public static void Write(string folder, int columns, int rows, int slices, double spacing, double thickness,
            double slope, double intercept, Func<int, int, int, short> raw, double rowSpacing = 0)
        {
            Directory.CreateDirectory(folder);
            for (int z = 0; z < slices; z++)
            {
                MemoryStream body = new MemoryStream();
                BinaryWriter w = new BinaryWriter(body);
                w.Write(new byte[128]);
                w.Write(Encoding.ASCII.GetBytes("DICM"));
                byte[] meta = Element(0x0002, 0x0010, "UI", Text("1.2.840.10008.1.2.1", true));
                // The group length counts the meta bytes that follow it, so meta is built first:
                // the 19-character UID padded to 20, plus an 8-byte header, gives 28.
                w.Write(Element(0x0002, 0x0000, "UL", BitConverter.GetBytes((uint)meta.Length)));
                w.Write(meta);
                w.Write(Element(0x0018, 0x0050, "DS", Text(Num(thickness), false)));
                w.Write(Element(0x0020, 0x000E, "UI", Text("1.2.3.4.5", true)));
                w.Write(Element(0x0020, 0x0013, "IS", Text((z + 1).ToString(), false)));
                // For A (thickness 12), the four slices sit at 0, 12, 24 and 36 mm.
                w.Write(Element(0x0020, 0x0032, "DS", Text("0\\0\\" + Num(z * thickness), false)));
                w.Write(Element(0x0020, 0x0037, "DS", Text("1\\0\\0\\0\\1\\0", false)));
                w.Write(Element(0x0028, 0x0002, "US", BitConverter.GetBytes((ushort)1)));
                w.Write(Element(0x0028, 0x0010, "US", BitConverter.GetBytes((ushort)rows)));
                w.Write(Element(0x0028, 0x0011, "US", BitConverter.GetBytes((ushort)columns)));
                // Pixel spacing lists the row spacing before the column spacing; for A this writes
                // 3.2\3.
                w.Write(Element(0x0028, 0x0030, "DS", Text(Num(rowSpacing > 0 ? rowSpacing : spacing) + "\\" + Num(spacing), false)));
                w.Write(Element(0x0028, 0x0100, "US", BitConverter.GetBytes((ushort)16)));
                w.Write(Element(0x0028, 0x0101, "US", BitConverter.GetBytes((ushort)16)));
                w.Write(Element(0x0028, 0x0103, "US", BitConverter.GetBytes((ushort)1)));
                w.Write(Element(0x0028, 0x1052, "DS", Text(Num(intercept), false)));
                w.Write(Element(0x0028, 0x1053, "DS", Text(Num(slope), false)));
                byte[] pixels = new byte[columns * rows * 2];
                for (int y = 0; y < rows; y++)
                {
                    for (int x = 0; x < columns; x++)
                    {
                        // Pixels are stored row by row, two bytes each: in A (5 columns), pixel x
                        // 2, y 1 starts at byte (1 × 5 + 2) × 2 = 14.
                        BitConverter.GetBytes(raw(x, y, z)).CopyTo(pixels, (y * columns + x) * 2);
                    }
                }
                w.Write(Element(0x7FE0, 0x0010, "OW", pixels));
                File.WriteAllBytes(Path.Combine(folder, "slice" + z + ".dcm"), body.ToArray());
            }
        }

        private static string Num(double v) => v.ToString(System.Globalization.CultureInfo.InvariantCulture);

        private static byte[] Text(string s, bool uid)
        {
            // Element values must have even length, so an odd UID gains a NUL and other odd text a
            // space; the instance number "1" becomes "1 ".
            if (s.Length % 2 == 1)
            {
                s += uid ? "\0" : " ";
            }
            return Encoding.ASCII.GetBytes(s);
        }

        private static byte[] Element(ushort group, ushort element, string vr, byte[] value)
        {
            MemoryStream m = new MemoryStream();
            BinaryWriter w = new BinaryWriter(m);
            w.Write(group);
            w.Write(element);
            w.Write(Encoding.ASCII.GetBytes(vr));
            // These VRs take two reserved zero bytes and a 4-byte length; every other VR takes a
            // 2-byte length, which holds at most 65535.
            if (vr == "OB" || vr == "OW" || vr == "SQ" || vr == "UN" || vr == "UT")
            {
                w.Write((ushort)0);
                w.Write((uint)value.Length);
            }
            else
            {
                w.Write((ushort)value.Length);
            }
            w.Write(value);
            return m.ToArray();
        }
    }
}

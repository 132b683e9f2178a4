// Stand-in for openDicom's DataElement: reads one DICOM element (tag, value representation, length, value) from a
// little-endian stream, explicit or implicit VR, including sequences and encapsulated pixel data.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using openDicom.Encoding;

namespace openDicom.DataStructure
{
    public class DataElement
    {
        private const uint Undefined = 0xFFFFFFFF;
        private static readonly string[] LongVRs = { "OB", "OD", "OF", "OL", "OV", "OW", "SQ", "SV", "UC", "UN", "UR", "UT", "UV" };

        // Value representations of the tags read from implicit-VR files; any other tag is read as raw bytes.
        private static readonly Dictionary<uint, string> ImplicitVRs = new Dictionary<uint, string>
        {
            [0x00080005] = "CS", [0x00080008] = "CS", [0x00080016] = "UI", [0x00080018] = "UI", [0x00080060] = "CS",
            [0x0008103E] = "LO", [0x00100010] = "PN", [0x00100020] = "LO", [0x00180050] = "DS", [0x00180088] = "DS",
            [0x0020000D] = "UI", [0x0020000E] = "UI", [0x00200011] = "IS", [0x00200013] = "IS", [0x00200032] = "DS",
            [0x00200037] = "DS", [0x00201041] = "DS", [0x00280002] = "US", [0x00280004] = "CS", [0x00280008] = "IS",
            [0x00280010] = "US", [0x00280011] = "US", [0x00280030] = "DS", [0x00280100] = "US", [0x00280101] = "US",
            [0x00280102] = "US", [0x00280103] = "US", [0x00281050] = "DS", [0x00281051] = "DS", [0x00281052] = "DS",
            [0x00281053] = "DS", [0x7FE00010] = "OW",
        };

        public DataElement(Stream stream, TransferSyntax transferSyntax)
        {
            Tag = new Tag(U16(stream), U16(stream));
            uint length;
            if (Tag.Group == 0xFFFE)
            {
                VR = "";
                length = U32(stream);
                Value = Array.Empty<object>();
                if (length != Undefined)
                {
                    Bytes(stream, length);
                }
                return;
            }
            if (transferSyntax.IsImplicitVR)
            {
                // Outside this table, group lengths (element 0000) become UL and everything else
                // UN in this stub, whereas openDicom looks up each tag's VR in its data element
                // dictionary.
                VR = ImplicitVRs.TryGetValue(Tag.Key, out string vr) ? vr : Tag.Element == 0 ? "UL" : "UN";
                length = U32(stream);
            }
            else
            {
                VR = System.Text.Encoding.ASCII.GetString(Bytes(stream, 2));
                if (LongVRs.Contains(VR))
                {
                    U16(stream);
                    length = U32(stream);
                }
                else
                {
                    length = U16(stream);
                }
            }

            if (length == Undefined && (VR == "OB" || VR == "OW") && Tag.Key == 0x7FE00010)
            {
                Value = ReadFragments(stream);
            }
            else if (length == Undefined || VR == "SQ")
            {
                // An undefined length outside pixel data is a sequence; an explicit UN holds implicit-VR items.
                Value = ReadItems(stream, VR == "UN" && !transferSyntax.IsImplicitVR ? new TransferSyntax() : transferSyntax, length);
                VR = "SQ";
            }
            else
            {
                Value = Decode(Bytes(stream, length), transferSyntax);
            }
        }

        public Tag Tag { get; }
        public string VR { get; private set; }
        public object[] Value { get; }

        private static object[] ReadItems(Stream stream, TransferSyntax transferSyntax, uint length)
        {
            List<object> items = new List<object>();
            long end = length == Undefined ? long.MaxValue : stream.Position + length;
            while (stream.Position < end && stream.Position < stream.Length)
            {
                ushort group = U16(stream), element = U16(stream);
                uint itemLength = U32(stream);
                if (group == 0xFFFE && element == 0xE0DD)
                {
                    break;
                }
                Sequence item = new Sequence(transferSyntax);
                long itemEnd = itemLength == Undefined ? long.MaxValue : stream.Position + itemLength;
                while (stream.Position < itemEnd && stream.Position < stream.Length)
                {
                    DataElement dataElement = new DataElement(stream, transferSyntax);
                    if (dataElement.Tag.Key == 0xFFFEE00D)
                    {
                        break;
                    }
                    item.Add(dataElement);
                }
                items.Add(item);
            }
            return items.ToArray();
        }

        // Encapsulated pixel data: the basic offset table and then the compressed fragments, each as a byte[].
        private static object[] ReadFragments(Stream stream)
        {
            List<object> fragments = new List<object>();
            while (stream.Position < stream.Length)
            {
                ushort group = U16(stream), element = U16(stream);
                uint length = U32(stream);
                if (group == 0xFFFE && element == 0xE0DD)
                {
                    break;
                }
                fragments.Add(Bytes(stream, length));
            }
            return fragments.ToArray();
        }

        private object[] Decode(byte[] b, TransferSyntax transferSyntax)
        {
            switch (VR)
            {
                case "US": return Numbers(b, 2, i => BitConverter.ToUInt16(b, i));
                case "SS": return Numbers(b, 2, i => BitConverter.ToInt16(b, i));
                case "UL": return Numbers(b, 4, i => BitConverter.ToUInt32(b, i));
                case "SL": return Numbers(b, 4, i => BitConverter.ToInt32(b, i));
                case "FL": return Numbers(b, 4, i => BitConverter.ToSingle(b, i));
                case "FD": return Numbers(b, 8, i => BitConverter.ToDouble(b, i));
                case "AT": return Numbers(b, 4, i => new Tag(BitConverter.ToUInt16(b, i), BitConverter.ToUInt16(b, i + 2)));
                case "OB": case "OD": case "OF": case "OL": case "OV": case "OW": case "UN": case "SV": case "UV":
                    return new object[] { b };
            }
            string text = transferSyntax.CharacterRepertoire.Encoding.GetString(b);
            if (VR == "LT" || VR == "ST" || VR == "UT" || VR == "UR")
            {
                return new object[] { text.TrimEnd(' ', '\0') };
            }
            return text.Split('\\').Select(v => Parse(v.Trim(' ', '\0'))).ToArray();
        }

        // DS values become double and IS values int; a value that does not parse is kept as its text.
        private object Parse(string v)
        {
            if (VR == "DS" && double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out double d))
            {
                return d;
            }
            if (VR == "IS" && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int n))
            {
                return n;
            }
            return v;
        }

        private static object[] Numbers(byte[] b, int size, Func<int, object> read)
        {
            object[] values = new object[b.Length / size];
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = read(i * size);
            }
            return values;
        }

        private static byte[] Bytes(Stream stream, uint count)
        {
            if (count > stream.Length - stream.Position)
            {
                throw new EndOfStreamException($"DICOM element longer than the data left ({count} bytes)");
            }
            byte[] b = new byte[count];
            stream.ReadExactly(b);
            return b;
        }

        private static ushort U16(Stream stream) => BitConverter.ToUInt16(Bytes(stream, 2), 0);
        private static uint U32(Stream stream) => BitConverter.ToUInt32(Bytes(stream, 4), 0);
    }
}

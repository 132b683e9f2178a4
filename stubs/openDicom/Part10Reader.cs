// Stand-in for openDicom's file reading (openDicom.IO.Reader): a DICOM Part-10 file is a 128-byte preamble, "DICM",
// the group-0002 meta information in explicit VR little endian, then the data set in the transfer syntax the meta
// names. A file without the preamble is read as a bare implicit-VR little-endian data set.
using System;
using System.IO;
using openDicom.DataStructure;
using openDicom.Encoding;

namespace openDicom.IO.Reader
{
    public static class Part10Reader
    {
        public static Sequence Read(Stream stream)
        {
            TransferSyntax transferSyntax = new TransferSyntax();
            byte[] preamble = new byte[132];
            if (stream.ReadAtLeast(preamble, 132, false) == 132 && System.Text.Encoding.ASCII.GetString(preamble, 128, 4) == "DICM")
            {
                TransferSyntax meta = new TransferSyntax(TransferSyntax.ExplicitVRLittleEndian);
                while (true)
                {
                    long at = stream.Position;
                    bool inMeta = at + 2 <= stream.Length && (stream.ReadByte() | stream.ReadByte() << 8) == 0x0002;
                    stream.Position = at;
                    if (!inMeta)
                    {
                        break;
                    }
                    DataElement element = new DataElement(stream, meta);
                    if (element.Tag.Key == 0x00020010)
                    {
                        transferSyntax = new TransferSyntax((string)element.Value[0]);
                    }
                }
            }
            else
            {
                stream.Position = 0;
            }
            if (transferSyntax.Uid == "1.2.840.10008.1.2.2" || transferSyntax.Uid == "1.2.840.10008.1.2.1.99")
            {
                throw new NotSupportedException("Big-endian and deflated transfer syntaxes are not read: " + transferSyntax.Uid);
            }
            return new Sequence(stream, transferSyntax);
        }
    }
}

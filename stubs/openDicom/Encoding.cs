// Stand-in for openDicom's openDicom.Encoding: the transfer syntax a data set is read with and its character repertoire.
using openDicom.DataStructure;

namespace openDicom.Encoding
{
    public class TransferSyntax
    {
        public const string ImplicitVRLittleEndian = "1.2.840.10008.1.2";
        public const string ExplicitVRLittleEndian = "1.2.840.10008.1.2.1";

        public TransferSyntax() : this(ImplicitVRLittleEndian) { }

        public TransferSyntax(string uid)
        {
            Uid = uid.Trim('\0', ' ');
        }

        public string Uid { get; }
        public bool IsImplicitVR => Uid == ImplicitVRLittleEndian;
        public CharacterRepertoire CharacterRepertoire { get; set; } = CharacterRepertoire.Default;
    }

    public class CharacterRepertoire
    {
        public static readonly Tag CharacterSetTag = new Tag(0x0008, 0x0005);
        public static readonly CharacterRepertoire Default = new CharacterRepertoire("ISO_IR 6");

        public CharacterRepertoire(string name)
        {
            Encoding = name != null && name.Contains("192") ? System.Text.Encoding.UTF8 : System.Text.Encoding.Latin1;
        }

        internal System.Text.Encoding Encoding { get; }
    }
}

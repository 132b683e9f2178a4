// Stand-in for openDicom's Tag: a DICOM element tag (group, element), written "(gggg,eeee)".
using System;

namespace openDicom.DataStructure
{
    public sealed class Tag
    {
        public readonly ushort Group;
        public readonly ushort Element;

        public Tag(ushort group, ushort element)
        {
            Group = group;
            Element = element;
        }

        internal uint Key => (uint)Group << 16 | Element;

        public override string ToString() => $"({Group:X4},{Element:X4})";

        public override bool Equals(object obj) => obj is Tag t ? t.Key == Key
            : obj is string s && string.Equals(s, ToString(), StringComparison.OrdinalIgnoreCase);

        public override int GetHashCode() => (int)Key;
    }
}

// Stand-in for openDicom's Sequence: an ordered list of data elements, loaded from a stream with a transfer syntax.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using openDicom.Encoding;

namespace openDicom.DataStructure
{
    public class Sequence : IEnumerable
    {
        private readonly List<DataElement> _elements = new List<DataElement>();
        protected long streamPosition;

        public Sequence() : this(new TransferSyntax()) { }

        internal Sequence(TransferSyntax transferSyntax)
        {
            TransferSyntax = transferSyntax;
        }

        public Sequence(Stream stream) : this(stream, new TransferSyntax()) { }

        public Sequence(Stream stream, TransferSyntax transferSyntax) : this(transferSyntax)
        {
            LoadFrom(stream);
        }

        public TransferSyntax TransferSyntax { get; }
        public int Count => _elements.Count;
        public DataElement this[int index] => _elements[index];

        public virtual void LoadFrom(Stream stream)
        {
            streamPosition = stream.Position;
            while (stream.Position < stream.Length)
            {
                Add(new DataElement(stream, TransferSyntax));
            }
        }

        public virtual int Add(DataElement dataElement)
        {
            _elements.Add(dataElement);
            return _elements.Count - 1;
        }

        public virtual void Clear() => _elements.Clear();

        public virtual void Sort() => _elements.Sort((a, b) => a.Tag.Key.CompareTo(b.Tag.Key));

        // Every element, with the elements of nested sequence items joined in after the element that holds them.
        public virtual Sequence GetJointSubsequences()
        {
            Sequence joint = new Sequence(TransferSyntax);
            Join(joint);
            return joint;
        }

        private void Join(Sequence joint)
        {
            foreach (DataElement element in _elements)
            {
                joint.Add(element);
                foreach (object value in element.Value)
                {
                    (value as Sequence)?.Join(joint);
                }
            }
        }

        public IEnumerator GetEnumerator() => _elements.GetEnumerator();
    }
}

using openDicom.DataStructure;
using openDicom.Encoding;
using openDicom.IO.Reader;
using System;
using System.IO;
using System.Collections;

namespace openDicom.DataStructure.DataSet
{
    /// <summary>
    /// Provides a sequence of data elements optimized for 
    /// traditional working with DICOM database files.
    /// </summary>
    public class DataSet : Sequence
    {
        #region Private properties

        /// <summary>
        /// Table (key string representation, integer position) providing 
        /// direct access to the tags positions in this data set.
        /// </summary>
        private Hashtable keys = new Hashtable();

        #endregion

        #region Public properties

        /// <summary>
        /// Data set elements can be accessed per usual methods to arrays
        /// provided the tag to be accessed.
        /// 
        /// IT IS IMPORTANT TO NOTE: data set indexing is not the same
        /// than the other sequence indexing methods since data set 
        /// elements are indexed by their tags, not their position. 
        /// Thus, dataSet [10] is not the expected value when dataSet 
        /// has only 5 elements.
        /// </summary>
        /// <param name="tag">Element tag to be indexed</param>
        /// <returns>Element associated to the tag</returns>
        public DataElement this[Tag tag]
        {
            get
            {
                // Positions come from the tag-string table, so a tag absent from it yields null
                // here and the unboxing cast throws. Call Contains first when the tag may be
                // missing.
                int position = (int) keys [tag.ToString()]; 
                return base [position];
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Instantiate a new data set.
        /// </summary>
        public DataSet() : base() { }

        /// <summary>
        /// Instantiate a new data set from a readable stream.
        /// </summary>
        /// <param name="stream">Stream to be read.</param>
        public DataSet(Stream stream) : base(stream) { }

        /// <summary>
        /// Instantiate a new data set from a readable stream using a
        /// particular transfer syntax.
        /// </summary>
        /// <param name="stream">Stream to be read.</param>
        public DataSet(Stream stream, TransferSyntax transferSyntax) :
            base(stream, transferSyntax) { }

        #endregion

        #region Public methods

        /// <summary>
        /// Load data elements from a stream.
        /// </summary>
        /// <param name="stream">Stream to be read.</param>
        public override void LoadFrom(Stream stream)
        {
            // Keep track of the current stream position. 
            streamPosition = stream.Position;

            // Default the character repertoire.
            this.TransferSyntax.CharacterRepertoire = CharacterRepertoire.Default;

            bool sequenceEndReached = false;

            // Reading stops at the end of the stream or at the first (0000,0000) tag, whichever
            // comes first. An empty stream adds nothing and does not clear the set.
            while ((stream.Position < stream.Length) && !sequenceEndReached)
            {
                // Every element is decoded with the shared TransferSyntax, so a repertoire set
                // below applies only to elements read after it.
                DataElement dataElement = new DataElement(stream, TransferSyntax);

                // Check to see if an explicit character repertoire has been specified.
                if (dataElement.Tag.Equals(CharacterRepertoire.CharacterSetTag))
                {
                    // The first value of the character set element is taken as the repertoire
                    // name, and it must be a string or the cast throws.
                    TransferSyntax.CharacterRepertoire = new CharacterRepertoire((string) dataElement.Value[0]);
                }

                // The end marker is matched by its tag string and is never stored.
                sequenceEndReached = dataElement.Tag.Equals("(0000,0000)");

                // If end of sequence, escape from finding new data elements
                if (!sequenceEndReached)
                {                    
                    this.Add(dataElement);
                }
            }
        }

        #endregion
 
        ///Overloaded method designed to keep track of the added DataElements and their positions, which are used
        ///in the get function.
        public override int Add(DataElement dataElement)
        {
            int index = base.Add(dataElement);
            // Elements are keyed by tag string. Hashtable.Add throws on a tag already present, and
            // the base append has already happened by then.
            this.keys.Add(dataElement.Tag.ToString(), index);
            return index;
        }

        /// <summary>
        /// Adds the contents of one DataSet to another, providing new key/positions.
        /// </summary>
        /// <param name="dataSet"></param>
        public void Add(DataSet dataSet)
        {
            // Each element goes through the overriding Add, so it gets a position in this set, and
            // a tag already held here throws.
            foreach (DataElement dataElement in dataSet)
            {
                this.Add(dataElement);
            }
        }

        /// <summary>
        /// Override! Returns subsequences (i.e., sequences within sequences) as standalone sequences
        /// rather than multiple components within a greater sequence. This method is useful when
        /// trying to analyze a Dataset one component at a time.
        /// </summary>
        /// <returns></returns>
        public override Sequence GetJointSubsequences()
        {
            return (base.GetJointSubsequences());
        }

        /// <summary>
        /// Checks if the given Tag is present. Useful for querying DICOM databases.
        /// </summary>
        /// <param name="tag">The Tag to check</param>
        /// <returns></returns>
        public bool Contains(Tag tag)
        {
            // Matches on the tag's string form, the same key that Add stores.
            return keys.Contains(tag.ToString());
        }

        /// <summary>
        /// Overriden method designed to clear the component keys
        /// stored for this set
        /// </summary>
        public override void Clear()
        {
            // Keys and elements are cleared together so the indexer cannot resolve to a position
            // that no longer exists.
            this.keys.Clear();
            base.Clear();

        }

        public override void Sort()
        {
            // Sorting moves elements, so every stored position is stale until the loop below
            // rewrites it. For example, a tag at position 4 that sorts first now maps to 0.
            base.Sort();

            ///Have to update the component keys
            for (int i = 0; i < this.Count; i++)
            {
                string index = base[i].Tag.ToString();
                this.keys[index] = i;
            }

        }
    }
}

/*
 * Wraps up to three file paths (main file, metadata and optional resources) and reads each one as
 * bytes, text or an XML-deserialized object. The properties are set only in the constructors. The
 * four-argument constructor leaves the resources path null. With a null resources path, the byte
 * and string resource getters return null, while the XML getter throws from File.OpenRead, which
 * TryGetResoursesXML catches and reports as false. Metadata can be rewritten in place, but only if
 * its file already exists. ToString shows "NA" for each null field.
 */
using UnityEngine;
using System.Xml.Serialization;
using System.IO;

namespace LanteMex
{
    public class AssetFile
    {
        #region Properties

        public string _Name { get; private set; }
        public string _FileType { get; private set; }
        public string _FilePath { get; private set; }
        public string _MetaDataPath { get; private set; }
        public string _ResoursesPath { get; private set; }

        #endregion Properties

        #region Constructors

        public AssetFile(string name, string fileType, string filePath, string metaDataPath, string resoursesPath)
        {
            _Name = name;
            _FileType = fileType;
            _FilePath = filePath;
            _MetaDataPath = metaDataPath;
            _ResoursesPath = resoursesPath;
        }

        /// <summary>
        /// Leaves _ResoursesPath null, so GetResoursesBytes and GetResoursesString return null and
        /// TryGetResoursesXML returns false.
        /// </summary>
        public AssetFile(string name, string fileType, string filePath, string metaDataPath)
        {
            _Name = name;
            _FileType = fileType;
            _FilePath = filePath;
            _MetaDataPath = metaDataPath;
        }

        #endregion Constructors

        #region Public Functions

        #region File

        public byte[] GetFileBytes()
        {
            return File.ReadAllBytes(_FilePath);
        }

        public string GetFileString()
        {
            return File.ReadAllText(_FilePath);
        }

        /// <summary>
        /// Builds a new serializer for T on each call and logs the path through Tester before
        /// reading. A missing file or malformed XML throws instead of returning null.
        /// </summary>
        public T GetFileXML<T>() where T : class
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            Tester.PrintString($"{_FilePath}", "white");

            // The using block closes the stream even when deserialization throws.
            using (FileStream stream = File.OpenRead(_FilePath))
            {
                return serializer.Deserialize(stream) as T;
            }
        }

        #endregion File

        #region MetaData

        public byte[] GetMetaDataBytes()
        {
            return File.ReadAllBytes(_MetaDataPath);
        }

        public string GetMetaDataString()
        {
            return File.ReadAllText(_MetaDataPath);
        }

        public T GetMetaDataXML<T>() where T : class
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (FileStream stream = File.OpenRead(_MetaDataPath))
            {
                return serializer.Deserialize(stream) as T;
            }
        }

        /// <summary>
        /// Returns without doing anything when the metadata file is missing or metaData is null, so
        /// this method never creates a new metadata file.
        /// </summary>
        public void ModifyMetaDataXML<T>(T metaData) where T : class
        {
            if (!File.Exists(_MetaDataPath))
            {
                return;
            }
            if (metaData == null)
            {
                return;
            }

            XmlSerializer serializer = new XmlSerializer(typeof(T));
            // FileMode.Create truncates the existing file, so a shorter serialization leaves none
            // of the old content's trailing bytes behind.
            using (FileStream stream = File.Open(_MetaDataPath, FileMode.Create))
            {
                serializer.Serialize(stream, metaData);
            }
        }

        #endregion MetaData

        #region Resourses

        public byte[] GetResoursesBytes()
        {
            // Returns null instead of throwing when the object was built without a resources path.
            if (_ResoursesPath != null)
            {
                return File.ReadAllBytes(_ResoursesPath);
            }

            return null;
        }

        public string GetResoursesString()
        {
            if (_ResoursesPath != null)
            {
                return File.ReadAllText(_ResoursesPath);
            }

            return null;
        }

        /// <summary>
        /// There is no null check here, so a null resources path makes File.OpenRead throw.
        /// </summary>
        public T GetResoursesXML<T>() where T : class
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (FileStream stream = File.OpenRead(_ResoursesPath))
            {
                return serializer.Deserialize(stream) as T;
            }
        }

        /// <summary>
        /// Turns any exception (null path, absent file or bad XML) into a false result with
        /// resourceXML set to null.
        /// </summary>
        public bool TryGetResoursesXML<T>(out T resourceXML) where T : class
        {
            try
            {
                resourceXML = GetResoursesXML<T>();
                return true;
            }
            catch (System.Exception)
            {
                resourceXML = null;
                return false;
            }
        }

        #endregion Resourses

        public override string ToString()
        {
            // Slots hold the name, type, file path, metadata path and resources path, in that
            // order. Each slot starts as "NA" and is overwritten only when its property is
            // non-null.
            string[] details = new string[] { "NA", "NA", "NA", "NA", "NA" };
            if (_Name != null)
            {
                details[0] = _Name;
            }
            if (_FileType != null)
            {
                details[1] = _FileType;
            }
            if (_FilePath != null)
            {
                details[2] = _FilePath;
            }
            if (_MetaDataPath != null)
            {
                details[3] = _MetaDataPath;
            }
            if (_ResoursesPath != null)
            {
                details[4] = _ResoursesPath;
            }
            return $"Name: {details[0]},\n type: {details[1]},\n file path: {details[2]},\n meta data path: {details[3]},\n resourses path:  {details[4]}";
        }

        #endregion Public Functions
    }
}

/*
 * Keeps a List<T> mirrored in an XML file. The constructor loads the file at directory + "/" +
 * file name, or writes an empty list there when no file exists. Each add or remove then rewrites
 * the whole file. The list is wrapped in a DataList<T> so XmlSerializer has a single root object.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;
namespace LanteMex.Utilities.Files {
    public class SimpleXmlList<T> {

        private string _fileName;
        private string _fileDirectoryPath;
        private List<T> _dataList;

        public string _FilePath => _fileDirectoryPath + "/" + _fileName;
        /// <summary>
        /// Returns the live list; edits made through it reach disk only with the next Add or Remove
        /// call.
        /// </summary>
        public List<T> _List => _dataList;

        public SimpleXmlList(string fileName, string fileDirectoryPath) {
            _fileName = fileName;
            _fileDirectoryPath = fileDirectoryPath;
            _dataList = new List<T>();
            LoadList();
        }

        public SimpleXmlList(string fileName) {
            _fileName = fileName;
            // Uses the user path of AppManager.Instance, so that manager must exist before this
            // constructor runs.
            _fileDirectoryPath = AppManager.Instance._UserPath;
            _dataList = new List<T>();
            LoadList();
        }

        public void AddElement(T element) {
            _dataList.Add(element);
            SaveList();
        }

        public void AddElements(IEnumerable elements) {
            // Each item is cast to T; an item of another type throws before SaveList runs, leaving
            // earlier items added in memory only.
            foreach(T e in elements) {
                _dataList.Add(e);
            }
            SaveList();
        }

        public void RemoveElement(T element) {
            _dataList.Remove(element);
            SaveList();
        }

        public void RemoveAllElements() {
            _dataList.Clear();
            SaveList();
        }

        private void LoadList() {
            if(File.Exists(_FilePath)) {
                XmlSerializer deserializer = new XmlSerializer(typeof(DataList<T>));
                DataList<T> loadedData = null;
                using(FileStream stream = File.OpenRead(_FilePath)) {
                    loadedData = deserializer.Deserialize(stream) as DataList<T>;
                }

                // If deserialization yields no DataList<T>, the empty list from the constructor is
                // kept.
                if(loadedData != null) {
                    _dataList = loadedData.Elements;
                }
            }
            else {
                SaveList();
            }
        }

        private void SaveList() {
            XmlSerializer serializer = new XmlSerializer(typeof(DataList<T>));
            DataList<T> saveData = new DataList<T> { Elements = _dataList };

            // FileMode.Create truncates any existing file, so the file always holds exactly the
            // current list.
            using(FileStream stream = File.Open(_FilePath, FileMode.Create)) {
                serializer.Serialize(stream, saveData);
            }
        }

    }

    [XmlRoot]
    public class DataList<T> {
        /// <summary>
        /// XmlElement on the list writes each item as a direct child of the root, with no wrapping
        /// collection element.
        /// </summary>
        [XmlElement]
        public List<T> Elements;
    }
}

/*
 * Keeps per-type catalogues of the user's saved assets on disk and in the remote file service, and
 * reconciles the two. Initialize builds a local, a remote and an intersecting dictionary for every
 * entry in _fileTypes. RefreshFiles then scans the local folders on a background task while
 * fetching the remote listing, and pairs names found in both into CommonFile records. The add,
 * modify and delete methods write or remove the main file, its .metadata sidecar and an optional
 * .res sidecar, and keep the dictionaries in step. The cloud methods are coroutines that post,
 * delete or download through WebUtilities, update the same dictionaries and refresh the reported
 * storage size. Initialize must run before any other member, because all four dictionaries stay
 * null until it does.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine.Networking;
using LanteMex.Scheduling.Coroutines;
using LanteMex.Utilities.Web;
using LanteMex.Scheduling.Tasks;
using System.Threading.Tasks;
using System.Linq;
using UnityEngine;

namespace LanteMex
{
    /// <summary>
    /// Lazily created singleton; the constructor is private, so Instance is the only way to obtain
    /// one.
    /// </summary>
    public class UserAssetsManager
    {
        /// <summary>
        /// Folder names under the user path; both anatomy scene variants share the Scenes folder.
        /// </summary>
        public const string ANATOMY_SCENES_DIRECTORY = "Scenes";
        public const string QUESTION_ANATOMY_DIRECTORY = "QuestionAnatomy";
        public const string EXAMVERSE_DIRECTORY = "Examverse";
        /// <summary>
        /// Parent folder under the user path for app cache folders; GetAppDirectoryPath places a
        /// hashed subfolder beneath it.
        /// </summary>
        public const string CACHE_DIRECTORY = "Cache";
        public const string QUESTION_CACHE_DIRECTORY = "QuestionCache";
        
        private static UserAssetsManager _instance;
        /// <summary>
        /// Per file type, maps a file name to the AssetFile found on disk during a scan or written
        /// by one of the add methods.
        /// </summary>
        private Dictionary<string, Dictionary<string, AssetFile>> _fileTypeLocalDictionaries;
        /// <summary>
        /// Per file type, maps a file name to the FileData record taken from the remote listing or
        /// from a successful upload.
        /// </summary>
        private Dictionary<string, Dictionary<string, FileData>> _fileTypeRemoteDictionaries;
        /// <summary>
        /// Per file type, holds a CommonFile for each name present in both the local and the remote
        /// dictionary; RefreshFiles rebuilds it and the add, upload and delete methods patch it.
        /// </summary>
        private Dictionary<string, Dictionary<string, CommonFile>> _fileTypeIntersectingDictionaries;
        /// <summary>
        /// Keyed by app file type; _appFileTypes is empty, so Initialize adds no keys here.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> _appFileTypeDictionaries;
        /// <summary>
        /// Receives the server's occupied size after the listing, after an AddCloudFile upload and
        /// after a cloud delete.
        /// </summary>
        public Action<long> OnStorageUpdated;
        
        public static UserAssetsManager Instance
        {
            get
            {
                // Building the instance runs the _fileTypes initializer, which reads
                // AppManager.Instance, so AppManager must be usable at the first access.
                if (_instance == null)
                {
                    _instance = new UserAssetsManager();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Evaluated once, when the singleton is constructed. Three of the seven types take a VR
        /// suffix when AppManager reports VR, so a running instance tracks only one variant of
        /// each. This order is also the order in which local folders are scanned and dictionaries
        /// are built.
        /// </summary>
        private readonly string[] _fileTypes = 
        { 
            AppManager.Instance._IsVR ? "anatomy_sceneVR" : "anatomy_scene", "dicom_file",
            AppManager.Instance._IsVR ? "dicom_sceneVR" : "dicom_scene", "dicom_preset",
            "anatomy_question", 
            AppManager.Instance._IsVR ? "dicom_restore_sceneVR" : "dicom_restore_scene", "examverse" 
        };
        
        /// <summary>
        /// Empty, so the app-file loops in Initialize and RefreshLocalFiles never run.
        /// </summary>
        private readonly string[] _appFileTypes = { };

        /// <summary>
        /// Occupied size as reported by the server. It is set from the listing, from an
        /// AddCloudFile reply and from a delete reply.
        /// </summary>
        public long _CloudStorageSize { get; private set; }
        /// <summary>
        /// Passed together with _CloudStorageSize to PostFileForm.CheckStorageSize before
        /// AddCloudFile posts anything.
        /// </summary>
        public long _CloudStorageSizeMax = 2097152; //1024 * 1024 * 2, 2GB
        
        private UserAssetsManager()
        {
        }

        /// <summary>
        /// Turns true at the end of RefreshFiles, after the onComplete callback has already run.
        /// </summary>
        public bool _Ready { get; private set; }
        
        /// <summary>
        /// Replaces all four dictionaries with fresh ones, so a second call drops every entry, and
        /// then starts a refresh. onComplete fires when that refresh ends, not when this method
        /// returns.
        /// </summary>
        public void Initialize(Action onComplete)
        {
            _fileTypeLocalDictionaries = new Dictionary<string, Dictionary<string, AssetFile>>();
            _fileTypeRemoteDictionaries = new Dictionary<string, Dictionary<string, FileData>>();
            _fileTypeIntersectingDictionaries = new Dictionary<string, Dictionary<string, CommonFile>>();
            _appFileTypeDictionaries = new Dictionary<string, Dictionary<string, string>>();

            // Registering every type up front lets later code index the dictionaries directly. A
            // type outside _fileTypes fails the ContainsKey checks in the add, delete and cloud
            // methods.
            foreach (var fileType in _fileTypes)
            {
                _fileTypeLocalDictionaries.Add(fileType, new Dictionary<string, AssetFile>());
                _fileTypeRemoteDictionaries.Add(fileType, new Dictionary<string, FileData>());
                _fileTypeIntersectingDictionaries.Add(fileType, new Dictionary<string, CommonFile>());
            }
            
            foreach (var fileType in _appFileTypes)
            {
                _appFileTypeDictionaries.Add(fileType, new Dictionary<string, string>());
            }

            RefreshFiles(onComplete);
        }

        /// <summary>
        /// Declared async void, so the caller cannot await it; completion is reported only through
        /// onComplete. The local scan runs on a thread-pool task created with new Task and Start,
        /// while LoadRemoteFilesAsync fetches the listing. Each of the two fills its own set of
        /// dictionaries.
        /// </summary>
        public async void RefreshFiles(Action onComplete)
        {
            Task localRefreshTask = new Task(RefreshLocalFiles);

            // The remote request starts before the local task, so both are in flight at the same
            // time.
            Task loadTask = LoadRemoteFilesAsync();
            localRefreshTask.Start();

            // Both must finish before pairing, because the intersection needs complete local and
            // remote maps.
            await Task.WhenAll
            (
                localRefreshTask,
                loadTask
            );

            // Rebuilds the pairs from scratch. For example, local {a, b} and remote {b, c} produce
            // a single CommonFile, for b.
            foreach (var fileType in _fileTypes)
            {
                _fileTypeIntersectingDictionaries[fileType].Clear();
                foreach (AssetFile assetFile in _fileTypeLocalDictionaries[fileType].Values)
                {
                    if (_fileTypeRemoteDictionaries[fileType].ContainsKey(assetFile._Name))
                    {
                        _fileTypeIntersectingDictionaries[fileType].Add(assetFile._Name, new CommonFile(assetFile, _fileTypeRemoteDictionaries[fileType][assetFile._Name]));
                    }
                }
            }

            // The callback runs before _Ready is set and before
            // HelperFunctions.InitializeTransferFunctions is called.
            onComplete?.Invoke();
            _Ready = true;
            HelperFunctions.InitializeTransferFunctions();
        }

        /// <summary>
        /// Runs on the background task started by RefreshFiles; LoadLocalFilesByType creates each
        /// type's folder if it is missing.
        /// </summary>
        private void RefreshLocalFiles()
        {
            foreach (var fileType in _fileTypes)
            {
                LoadLocalFilesByType(fileType);
            }
            
            foreach (var fileType in _appFileTypes)
            {
                LoadAppFilesByType(fileType);
            }
        }

        /// <summary>
        /// Counts distinct names across local and remote. For example, local 5, remote 4 and shared
        /// 3 give 6. The result holds only while the intersecting dictionary matches the other two.
        /// </summary>
        private int GetAllFileTypeLength(string fileType)
        {
            return _fileTypeLocalDictionaries[fileType].Count +
                    _fileTypeRemoteDictionaries[fileType].Count -
                    _fileTypeIntersectingDictionaries[fileType].Count;
        }
        /// <summary>
        /// Rounds up, so 6 files at 4 per page give ceil(1.5) = 2 pages.
        /// </summary>
        public int GetNumberOfPages(string fileType, int perPage)
        {
            return (int)Math.Ceiling((double)GetAllFileTypeLength(fileType) / perPage);
        }
        /// <summary>
        /// Yields AssetFile objects from the local dictionary only. Adding or deleting a file of
        /// that type while the enumeration is in progress makes the enumerator throw.
        /// </summary>
        public IEnumerable EnumarateLocalFilesByType(string fileType)
        { 
            Tester.Log("GET ME FILES of TYPE " + fileType, "white");
            Tester.Log("NUMBER OF FILES " + _fileTypeLocalDictionaries[fileType].Count, "white");
            foreach (AssetFile assetFile in _fileTypeLocalDictionaries[fileType].Values)
            {
                yield return assetFile;
            }
        }
        
        /// <summary>
        /// Throws KeyNotFoundException when the type or the name is absent; LocalAssetFileExists
        /// can check first.
        /// </summary>
        public AssetFile GetLocalAssetFile(string name, string fileType)
        {
            return _fileTypeLocalDictionaries[fileType][name];
        }

        public bool LocalAssetFileExists(string name, string fileType)
        {
            return _fileTypeLocalDictionaries[fileType].ContainsKey(name);
        }

        /// <summary>
        /// Result-object variant used by the download paths: it reports failures as
        /// AssetFileTaskData states rather than logging and returning false. An empty or null name
        /// is replaced by Cryptor.GetRandomString(16). IO errors are caught and returned as
        /// GenericError.
        /// </summary>
        public AssetFileTaskData AddLocalAssetFile(string name, string fileType, byte[] fileData, byte[] metaData, byte[] resourseData = null)
        {
            AssetFile assetFile;
            if (!_fileTypeLocalDictionaries.ContainsKey(fileType))
            {
                return new AssetFileTaskData()
                {
                    _AssetFile = null,
                    _State = AssetFileTaskState.FileTypeError,
                    _Message = "Invalid file type: " + fileType
                };
            }

            if (string.IsNullOrEmpty(name))
            {
                name = Cryptor.GetRandomString(16);
            }

            // Duplicates are checked against the in-memory dictionary only, not against files on
            // disk.
            if (_fileTypeLocalDictionaries[fileType].ContainsKey(name))
            {
                return new AssetFileTaskData()
                {
                    _AssetFile = null,
                    _State = AssetFileTaskState.NameExistsError,
                    _Message = "Invalid file type: " + fileType
                };
            }

            try
            {
                // GetFileTypeDirectory throws for an unknown type, but the ContainsKey check above
                // has already turned away types outside _fileTypes.
                string filetypeDirectory = GetFileTypeDirectory(fileType);

                // Rejects names that resolve outside the type's folder, such as names containing
                // .. segments.
                if (!IsInsideDirectory(filetypeDirectory, name))
                {
                    return new AssetFileTaskData()
                    {
                        _AssetFile = null,
                        _State = AssetFileTaskState.GenericError,
                        _Message = "Invalid file name: " + name
                    };
                }
                
                // The main data and the .metadata sidecar are always written; the .res sidecar is
                // written only when resource bytes are supplied.
                File.WriteAllBytes(Path.Combine(filetypeDirectory, name), fileData);
                File.WriteAllBytes(Path.Combine(filetypeDirectory, name + ".metadata"), metaData);

                if (resourseData != null)
                {
                    File.WriteAllBytes(Path.Combine(filetypeDirectory, name + ".res"), resourseData);
                }

                // Picks the AssetFile constructor that records a .res path only when that sidecar
                // was written.
                if (resourseData != null)
                {
                    assetFile = new AssetFile(
                        name, 
                        fileType, 
                        Path.Combine(filetypeDirectory, name), 
                        Path.Combine(filetypeDirectory, name + ".metadata"),
                        Path.Combine(filetypeDirectory, name + ".res"));
                }
                else
                {
                    assetFile = new AssetFile(
                        name, 
                        fileType, 
                        Path.Combine(filetypeDirectory, name), 
                        Path.Combine(filetypeDirectory, name + ".metadata"));
                }
            }
            catch (Exception e)
            {
                // Logs the exception before returning it as GenericError.
                Tester.Error(e.Message, "red");
                return new AssetFileTaskData()
                {
                    _AssetFile = null,
                    _State = AssetFileTaskState.GenericError,
                    _Message = e.Message
                };
            }

            // Reached only after every write has succeeded, so a failed save adds no dictionary
            // entry; files written before the failure stay on disk.
            _fileTypeLocalDictionaries[fileType].Add(name, assetFile);
            return new AssetFileTaskData()
            {
                _AssetFile = assetFile,
                _State = AssetFileTaskState.Success,
                _Message = "Success"
            };
        }
        
        /// <summary>
        /// Example: with directory /u/Scenes and name ../x, fullPath becomes /u/x, which does not
        /// start with /u/Scenes/, so the method returns false.
        /// </summary>
        private static bool IsInsideDirectory(string directory, string name)
        {
            // Trimming trailing separators and then appending exactly one keeps a sibling such as
            // /u/Scenes2 from passing as inside /u/Scenes.
            string basePath = Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(Path.Combine(directory, name));
            // The comparison is ordinal, so a path that differs only in letter case counts as
            // outside.
            return fullPath.StartsWith(basePath, StringComparison.Ordinal);
        }
        
        /// <summary>
        /// Writes text into the folder that GetFileTypeDirectory gives for the type and returns a
        /// new empty CacheFile. It does not add the name to _appFileTypeDictionaries.
        /// </summary>
        private CacheFileResult AddAppFile(string name, string fileType, string fileData)
        {
            CacheFile cacheFile;
            if (!_appFileTypeDictionaries.ContainsKey(fileType))
            {
                return new CacheFileResult()
                {
                    _CacheFile = null,
                    _State = AssetFileTaskState.FileTypeError,
                    _Message = "Invalid file type: " + fileType
                };
            }

            if (_appFileTypeDictionaries[fileType].ContainsKey(name))
            {
                return new CacheFileResult()
                {
                    _CacheFile = null,
                    _State = AssetFileTaskState.NameExistsError,
                    _Message = "File exists: " + name
                };
            }

            try
            {
                File.WriteAllText(Path.Combine(GetFileTypeDirectory(fileType), name), fileData);
                cacheFile = new CacheFile();
            }
            catch (Exception e)
            {
                return new CacheFileResult()
                {
                    _CacheFile = null,
                    _State = AssetFileTaskState.GenericError,
                    _Message = e.Message
                };
            }

            return new CacheFileResult()
            {
                _CacheFile = cacheFile,
                _State = AssetFileTaskState.Success,
                _Message = "Success"
            };
        }
        
        /// <summary>
        /// Bool variant for byte payloads. It logs and returns false for an unknown type or a name
        /// already taken, but nothing here catches file IO exceptions, so they propagate to the
        /// caller.
        /// </summary>
        public bool AddLocalAssetFile(out AssetFile newAssetFile, string name, string fileType, byte[] fileData, byte[] metaData, byte[] resourseData = null)
        {
            newAssetFile = null;
            if (!_fileTypeLocalDictionaries.ContainsKey(fileType))
            {
                Tester.Error("Invalid file type: " + fileType, "red");
                return false;
            }

            if (string.IsNullOrEmpty(name))
            {
                name = Cryptor.GetRandomString(16);
            }

            if (_fileTypeLocalDictionaries[fileType].ContainsKey(name))
            {
                Tester.Error("File already exists: " + name, "red");
                return false;
            }

            // Throws for types that GetFileTypeDirectory does not list; the ContainsKey check
            // above limits the input to _fileTypes.
            string filetypeDirectory = GetFileTypeDirectory(fileType);

            File.WriteAllBytes(Path.Combine(filetypeDirectory, name), fileData);
            File.WriteAllBytes(Path.Combine(filetypeDirectory, name + ".metadata"), metaData);

            if (resourseData != null)
            {
                File.WriteAllBytes(Path.Combine(filetypeDirectory, name + ".res"), resourseData);
            }

            AssetFile assetFile;
            if (resourseData != null)
            {
                assetFile = new AssetFile(
                name, 
                fileType, 
                Path.Combine(filetypeDirectory, name), 
                Path.Combine(filetypeDirectory, name + ".metadata"),
                Path.Combine(filetypeDirectory, name + ".res"));
            }
            else
            {
                assetFile = new AssetFile(
                name, 
                fileType, 
                Path.Combine(filetypeDirectory, name), 
                Path.Combine(filetypeDirectory, name + ".metadata"));
            }

            // The out parameter stays null on every false return and is set only here, just before
            // the entry is registered.
            newAssetFile = assetFile;
            _fileTypeLocalDictionaries[fileType].Add(name, assetFile);

            return true;
        }
        
        /// <summary>
        /// Same steps as the byte overload, but each part is written with File.WriteAllText, which
        /// encodes the text as UTF-8 without a byte order mark.
        /// </summary>
        public bool AddLocalAssetFile(out AssetFile newAssetFile, string name, string fileType, string fileData, string metaData, string resourseData = null)
        {
            newAssetFile = null;
            if (!_fileTypeLocalDictionaries.ContainsKey(fileType))
            {
                Tester.Error("Invalid file type: " + fileType, "red");
                return false;
            }

            if (string.IsNullOrEmpty(name))
            {
                name = Cryptor.GetRandomString(16);
            }

            if (_fileTypeLocalDictionaries[fileType].ContainsKey(name))
            {
                Tester.Error("File already exists: " + name, "red");
                return false;
            }

            string filetypeDirectory = GetFileTypeDirectory(fileType);

            File.WriteAllText(Path.Combine(filetypeDirectory, name), fileData);
            File.WriteAllText(Path.Combine(filetypeDirectory, name + ".metadata"), metaData);

            if (resourseData != null)
            {
                File.WriteAllText(Path.Combine(filetypeDirectory, name + ".res"), resourseData);
            }
            
            AssetFile assetFile;
            if (resourseData != null)
            {
                assetFile = new AssetFile(
                name, 
                fileType, 
                Path.Combine(filetypeDirectory, name), 
                Path.Combine(filetypeDirectory, name + ".metadata"),
                Path.Combine(filetypeDirectory, name + ".res"));
            }
            else
            {
                assetFile = new AssetFile(
                name, 
                fileType, 
                Path.Combine(filetypeDirectory, name), 
                Path.Combine(filetypeDirectory, name + ".metadata"));
            }

            newAssetFile = assetFile;
            _fileTypeLocalDictionaries[fileType].Add(name, assetFile);
            
            return true;
        }

        /// <summary>
        /// Mixed variant: the main file and resources are written as bytes and the metadata as
        /// text.
        /// </summary>
        public bool AddLocalAssetFile(out AssetFile newAssetFile, string name, string fileType, byte[] fileData, string metaData, byte[] resourseData = null)
        {
            newAssetFile = null;
            if (!_fileTypeLocalDictionaries.ContainsKey(fileType))
            {
                Tester.Error("Invalid file type: " + fileType, "red");
                return false;
            }

            if (string.IsNullOrEmpty(name))
            {
                name = Cryptor.GetRandomString(16);
            }

            if (_fileTypeLocalDictionaries[fileType].ContainsKey(name))
            {
                Tester.Error("File already exists: " + name, "red");
                return false;
            }
           
            string filetypeDirectory = GetFileTypeDirectory(fileType);

            File.WriteAllBytes(Path.Combine(filetypeDirectory, name), fileData);
            File.WriteAllText(Path.Combine(filetypeDirectory, name + ".metadata"), metaData);

            if (resourseData != null)
            {
                File.WriteAllBytes(Path.Combine(filetypeDirectory, name + ".res"), resourseData);
            }

            AssetFile assetFile;
            if (resourseData != null)
            {
                assetFile = new AssetFile(
                name, 
                fileType, 
                Path.Combine(filetypeDirectory, name), 
                Path.Combine(filetypeDirectory, name + ".metadata"),
                Path.Combine(filetypeDirectory, name + ".res"));
            }
            else
            {
                assetFile = new AssetFile(
                name, 
                fileType, 
                Path.Combine(filetypeDirectory, name), 
                Path.Combine(filetypeDirectory, name + ".metadata"));
            }

            newAssetFile = assetFile;
            _fileTypeLocalDictionaries[fileType].Add(name, assetFile);

            return true;
        }
        
        /// <summary>
        /// Serializes all three parts with XmlSerializer through CreateOrModifyXml; passing null
        /// for M skips the .res file. Serialization and IO exceptions propagate, and the dictionary
        /// entry is added only if CreateOrModifyXml returns normally.
        /// </summary>
        public bool AddLocalXMLAssetFile<T, K, M>(string name, string fileType, T fileData, K metaData, M resourseData = null) where T: class where K : class where M : class
        {
            if (!_fileTypeLocalDictionaries.ContainsKey(fileType))
            {
                Tester.Error("Invalid file type: " + fileType, "red");
                return false;
            }

            if (string.IsNullOrEmpty(name))
            {
                name = Cryptor.GetRandomString(16);
            }

            if (_fileTypeLocalDictionaries[fileType].ContainsKey(name))
            {
                Tester.Error("File already exists: " + name, "red");
                return false; 
            }

            // The out AssetFile built by the helper is the object stored in the dictionary.
            CreateOrModifyXml<T, K, M>(name, fileType, fileData, metaData, out AssetFile assetFile, resourseData);

            _fileTypeLocalDictionaries[fileType].Add(name, assetFile);
            return true;
        }
        
        /// <summary>
        /// Overwrites the parts of an existing entry in place. The dictionary keeps its old
        /// AssetFile and discards the new one built by CreateOrModifyXml, so a .res path gained
        /// here is not recorded in the entry.
        /// </summary>
        public bool ModifyLocalXMLAssetFile<T, K, M>(string name, string fileType, T fileData, K metaData, M resourseData = null) where T: class where K : class where M : class
        {
            if (!_fileTypeLocalDictionaries.ContainsKey(fileType))
            {
                Tester.Error("Invalid file type: " + fileType, "red");
                return false;
            }

            if (!_fileTypeLocalDictionaries[fileType].ContainsKey(name))
            {
                Tester.Error("File does not exist exists: " + name, "red");
                return false; 
            }

            CreateOrModifyXml(name, fileType, fileData, metaData, out _, resourseData);

            return true;
        }
        

        /// <summary>
        /// FileMode.Create truncates an existing file, so a shorter document leaves no stale bytes
        /// behind. A new XmlSerializer is built for each type on every call.
        /// </summary>
        private void CreateOrModifyXml<T, K, M>(string name, string fileType, T fileData, K metaData, out AssetFile assetFile, M resourseData = null) where T: class where K: class where M: class
        {
            string filetypeDirectory = GetFileTypeDirectory(fileType);

            XmlSerializer xsT = new XmlSerializer(typeof(T));
            using (FileStream stream = File.Open(Path.Combine(filetypeDirectory, name), FileMode.Create))
            {
                xsT.Serialize(stream, fileData);
            }

            XmlSerializer xsK = new XmlSerializer(typeof(K));
            using (FileStream stream = File.Open(Path.Combine(filetypeDirectory, name + ".metadata"), FileMode.Create))
            {
                xsK.Serialize(stream, metaData);
            }

            if (resourseData != null)
            {
                XmlSerializer xsM = new XmlSerializer(typeof(M));
                using (FileStream stream = File.Open(Path.Combine(filetypeDirectory, name + ".res"), FileMode.Create))
                {
                    xsM.Serialize(stream, resourseData);
                }
            }
            

            // assetFile is an out parameter, so it must be assigned on both branches before the
            // method returns.
            if (resourseData != null)
            {
                assetFile = new AssetFile(
                    name, 
                    fileType, 
                    Path.Combine(filetypeDirectory, name), 
                    Path.Combine(filetypeDirectory, name + ".metadata"),
                    Path.Combine(filetypeDirectory, name + ".res"));
                return;
            }
            assetFile = new AssetFile(
                name, 
                fileType, 
                Path.Combine(filetypeDirectory, name), 
                Path.Combine(filetypeDirectory, name + ".metadata"));
        }
        
        /// <summary>
        /// Writes an XML-serialized main file, a text .metadata sidecar and a binary .res sidecar.
        /// It returns false without logging for an unknown type or a name already taken, and logs
        /// IO or serialization errors before returning false.
        /// </summary>
        public bool AddLocalAssetFile<T>(string name, string fileType, T fileData, string metaData, byte[] resourseData = null) where T : class
        {
            if (!_fileTypeLocalDictionaries.ContainsKey(fileType))
            {
                return false;
            }

            if (string.IsNullOrEmpty(name))
            {
                name = Cryptor.GetRandomString(16);
            }

            if (_fileTypeLocalDictionaries[fileType].ContainsKey(name))
            {
                return false;
            }

            AssetFile assetFile;

            try
            {
                string filetypeDirectory = GetFileTypeDirectory(fileType);
                
                XmlSerializer xs = new XmlSerializer(typeof(T));
                using (FileStream stream = File.Open(Path.Combine(filetypeDirectory, name), FileMode.OpenOrCreate))
                {
                    xs.Serialize(stream, fileData);
                }
                
                File.WriteAllText(Path.Combine(filetypeDirectory, name + ".metadata"), metaData);
    
                if (resourseData != null)
                {
                    File.WriteAllBytes(Path.Combine(filetypeDirectory, name + ".res"), resourseData);
                }
    
                if (resourseData != null)
                {
                    assetFile = new AssetFile(
                        name, 
                        fileType, 
                        Path.Combine(filetypeDirectory, name), 
                        Path.Combine(filetypeDirectory, name + ".metadata"),
                        Path.Combine(filetypeDirectory, name + ".res"));
                }
                else
                {
                    assetFile = new AssetFile(
                        name, 
                        fileType, 
                        Path.Combine(filetypeDirectory, name), 
                        Path.Combine(filetypeDirectory, name + ".metadata"));
                }
            }
            catch(Exception e)
            {
                Tester.Error(e.Message, "red");
                return false;
            }
            _fileTypeLocalDictionaries[fileType].Add(name, assetFile);
            return true;
        }

        /// <summary>
        /// Requires the name to exist already, then rewrites its parts through
        /// CreateOrModifyAssetFile. The dictionary entry is left unchanged, and exceptions
        /// propagate to the caller.
        /// </summary>
        public bool ModifyAssetFile<T>(string name, string fileType, T fileData, string metaData, byte[] resourseData = null) where T : class
        {
            if (!_fileTypeLocalDictionaries.ContainsKey(fileType))
            {
                Tester.Error("Invalid file type: " + fileType, "red");
                return false;
            }

            if (!_fileTypeLocalDictionaries[fileType].ContainsKey(name))
            {
                Tester.Error("File does not exist exists: " + name, "red");
                return false; 
            }

            CreateOrModifyAssetFile(name, fileType, fileData, metaData, resourseData);
            return true;
        }

        /// <summary>
        /// Called only from ModifyAssetFile. FileMode.Create truncates the main file before the XML
        /// is written into it.
        /// </summary>
        private void CreateOrModifyAssetFile<T>(string name, string filetype, T fileData, string metaData, byte[] resourceData = null) where T: class
        {
            string filetypeDirectory = GetFileTypeDirectory(filetype);
            
            XmlSerializer xs = new XmlSerializer(typeof(T));
            using (FileStream stream = File.Open(Path.Combine(filetypeDirectory, name), FileMode.Create))
            {
                xs.Serialize(stream, fileData);
            }
                
            File.WriteAllText(Path.Combine(filetypeDirectory, name + ".metadata"), metaData);

            if (resourceData != null)
            {
                File.WriteAllBytes(Path.Combine(filetypeDirectory, name + ".res"), resourceData);
            }
        }

        /// <summary>
        /// Deletes the main file, its .metadata sidecar and any recorded .res, then drops the local
        /// and intersecting entries. The remote entry stays, so a file that is also in the cloud is
        /// afterwards listed as remote only by GetAllFilesByType.
        /// </summary>
        public bool DeleteLocalAssetFile(string name, string fileType)
        {
            if (!_fileTypeLocalDictionaries.ContainsKey(fileType))
            {
                Tester.Error("Invalid file type: " + fileType, "red");
                return false;
            }

            if (!_fileTypeLocalDictionaries[fileType].ContainsKey(name))
            {
                Tester.Error("File does not exists: " + name, "red");
                return false;
            }
            
            // File.Delete does not throw when the file is already gone, so a sidecar removed
            // outside the app does not stop the cleanup.
            File.Delete(_fileTypeLocalDictionaries[fileType][name]._FilePath);
            File.Delete(_fileTypeLocalDictionaries[fileType][name]._MetaDataPath);
            
            if (_fileTypeLocalDictionaries[fileType][name]._ResoursesPath != null)
            {
                File.Delete(_fileTypeLocalDictionaries[fileType][name]._ResoursesPath);
            }
            
            _fileTypeLocalDictionaries[fileType].Remove(name);
            
            // The intersecting entry exists only when a remote entry shares the name, hence the
            // check before removing it.
            if (_fileTypeIntersectingDictionaries[fileType].ContainsKey(name))
            {
                _fileTypeIntersectingDictionaries[fileType].Remove(name);
            }
            return true;
        }

        /// <summary>
        /// VR and non-VR variants share one folder. dicom_scene and dicom_restore_scene both map to
        /// LOCAL_SCENES_LIBRARY, so those two types scan the same files and each file appears under
        /// both. Any unlisted type throws.
        /// </summary>
        private string GetFileTypeDirectory(string fileType)
        {
            string directory;
            switch (fileType)
            {
                case "anatomy_scene":
                    directory = GetUserDirectoryPath(ANATOMY_SCENES_DIRECTORY);
                    break;
                case "anatomy_sceneVR":
                    directory = GetUserDirectoryPath(ANATOMY_SCENES_DIRECTORY);
                    break;
                case "dicom_file":
                    directory = GetUserDirectoryPath(DICOMConstants.LOCAL_DICOM_LIBRARY);
                    break;
                case "dicom_scene":
                    directory = GetUserDirectoryPath(DICOMConstants.LOCAL_SCENES_LIBRARY);
                    break;
                case "dicom_sceneVR":
                    directory = GetUserDirectoryPath(DICOMConstants.LOCAL_SCENES_LIBRARY);
                    break;
                case "dicom_preset":
                    directory = GetUserDirectoryPath(DICOMConstants.LOCAL_PRESETS_LIBRARY);
                    break;
                case "anatomy_question":
                    directory = GetUserDirectoryPath(QUESTION_ANATOMY_DIRECTORY);
                    break;
                case "dicom_restore_scene":
                    directory = GetUserDirectoryPath(DICOMConstants.LOCAL_SCENES_LIBRARY);
                    break;
                case "dicom_restore_sceneVR":
                    directory = GetUserDirectoryPath(DICOMConstants.LOCAL_SCENES_LIBRARY);
                    break;
                case "examverse":
                    directory = GetUserDirectoryPath(EXAMVERSE_DIRECTORY);
                    break;
                // The only type routed to the hashed app cache folder rather than to a plain user
                // folder.
                case "question_cache":
                    directory = GetAppDirectoryPath(QUESTION_CACHE_DIRECTORY);
                    break;
                default:
                    throw new Exception("Invalid file type: " + fileType);
            }
            return directory;
        }

        /// <summary>
        /// A null folder name yields the user root itself.
        /// </summary>
        private string GetUserDirectoryPath(string directoryName)
        {
            if (directoryName == null) directoryName = "";
            return Path.Combine(AppManager.Instance._UserPath, directoryName);
        }
        
        /// <summary>
        /// The cache subfolder is named by Cryptor.Hash of the folder name, giving Cache/&lt;hash
        /// of QuestionCache&gt; under the user path for the question cache.
        /// </summary>
        private string GetAppDirectoryPath(string directoryName)
        {
            if (directoryName == null) directoryName = "";
            return Path.Combine(AppManager.Instance._UserPath, CACHE_DIRECTORY, Cryptor.Hash(directoryName));
        }

        /// <summary>
        /// Makes sure the cache root and the type's folder exist, clears the type's map and logs
        /// each file it finds; it adds no entries to the map.
        /// </summary>
        private void LoadAppFilesByType(string fileType)
        {
            if (!Directory.Exists(Path.Combine(AppManager.Instance._UserPath, CACHE_DIRECTORY)))
            {
                Directory.CreateDirectory(Path.Combine(AppManager.Instance._UserPath, CACHE_DIRECTORY));
            }
            
            string directoryPath = GetFileTypeDirectory(fileType);
            
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }
            
            _appFileTypeDictionaries[fileType].Clear();
            DirectoryInfo directory = new DirectoryInfo(directoryPath);
            foreach (FileInfo fileInfo in directory.EnumerateFiles())
            {
                Tester.Error("File: " + fileInfo.FullName, "red");
            }
        }
        
        /// <summary>
        /// Creates the folder if it is missing, so a first run gives an empty map rather than an
        /// exception. Sidecars are filtered out by suffix, and each remaining file needs a
        /// name.metadata file beside it or it is logged and skipped. Assigning through the indexer
        /// means a repeated name replaces the earlier entry instead of throwing.
        /// </summary>
        private void LoadLocalFilesByType(string fileType)
        {
            string directoryPath = GetFileTypeDirectory(fileType);

            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }

            _fileTypeLocalDictionaries[fileType].Clear();

            DirectoryInfo directory = new DirectoryInfo(directoryPath);
            
            // Example: for a folder holding heart, heart.metadata, heart.res and lung, this loads
            // heart with both sidecars and logs lung as missing its metadata.
            foreach (FileInfo fileInfo in directory.EnumerateFiles().Where(x => !x.FullName.EndsWith(".metadata") && !x.FullName.EndsWith(".res")))
            {
                if (File.Exists(fileInfo.FullName + ".metadata"))
                {
                    AssetFile localAssetFile;
                    if (File.Exists(fileInfo.FullName + ".res"))
                    {
                        localAssetFile = new AssetFile(fileInfo.Name,fileType, fileInfo.FullName, fileInfo.FullName + ".metadata", fileInfo.FullName + ".res");
                    }
                    else
                    {
                        localAssetFile = new AssetFile(fileInfo.Name,fileType, fileInfo.FullName, fileInfo.FullName + ".metadata");
                    }
                    // Keyed by the bare file name, which matches the name the add methods
                    // register.
                    _fileTypeLocalDictionaries[fileType][fileInfo.Name] = localAssetFile;
                }
                else
                {
                    Tester.Error("Missing meta data for: " + fileInfo.FullName, "red");
                }
            }
        }
        

        /// <summary>
        /// Yields FileData records from the remote dictionary; as with the local enumerator,
        /// changing that dictionary during iteration throws.
        /// </summary>
        public IEnumerable EnumarateCloudFilesByType(string fileType)
        {
            foreach (var fileData in _fileTypeRemoteDictionaries[fileType].Values)
            {
                yield return fileData;
            }
        }

        /// <summary>
        /// Coroutine that uploads one file. It rejects unknown types, hands an existing remote
        /// record of the same name to OnSameName, checks the storage limit, and then posts the form
        /// to the files endpoint keyed by the user's email. The upload callback adds the remote
        /// entry and a CommonFile that pairs it with the local file of the same name, so that local
        /// file must already be registered or the indexer throws.
        /// </summary>
        public IEnumerator AddCloudFile(PostFileForm cloudFile, Action<FileData> OnSuccess, Action<string> OnError, Action<string, FileData> OnSameName = null, Action OnComplete = null)
        {
            if (!_fileTypeRemoteDictionaries.ContainsKey(cloudFile.file_type))
            {
                OnError?.Invoke("Invalid fileType: " + cloudFile.file_type);
                OnComplete?.Invoke();
                yield break;
            }

            if (_fileTypeRemoteDictionaries[cloudFile.file_type].ContainsKey(cloudFile.name))
            {
                // OnSameName receives a fixed code string together with the record already stored
                // under that name.
                OnSameName?.Invoke("MM0371", _fileTypeRemoteDictionaries[cloudFile.file_type][cloudFile.name]);
                OnComplete?.Invoke();
                yield break;
            }

            // A true result from CheckStorageSize ends the coroutine after OnError, with no
            // request sent.
            if (cloudFile.CheckStorageSize(_CloudStorageSize, _CloudStorageSizeMax))
            {
                OnError?.Invoke("MM0382");
                yield break;
            }

            // The server's reply supplies the id, hash and stored paths; file_type is taken from
            // the outgoing form.
            yield return WebUtilities.MakeGenericPostRequest<ResultPostFileData>("https://license.files-service.example/api/medverse/files/" + AppManager.Instance._LoginManager.Email, cloudFile.ToWWWForm(), (fileInfo) =>
            {
                FileData fileData = new FileData()
                {
                    id = fileInfo.id,
                    unique_hash = fileInfo.unique_hash,
                    name = fileInfo.name,
                    thumbnail = fileInfo.thumbnail,
                    additional_resources = fileInfo.additional_resources_path,
                    file = fileInfo.file_path,
                    file_type = cloudFile.file_type
                };

                _fileTypeRemoteDictionaries[cloudFile.file_type].Add(cloudFile.name, fileData);
                _fileTypeIntersectingDictionaries[cloudFile.file_type].Add(cloudFile.name, new CommonFile(_fileTypeLocalDictionaries[cloudFile.file_type][cloudFile.name], _fileTypeRemoteDictionaries[cloudFile.file_type][cloudFile.name]));

                // The reply's occupied_size becomes the new storage total and is broadcast through
                // OnStorageUpdated.
                _CloudStorageSize = fileInfo.occupied_size;
                OnStorageUpdated?.Invoke(fileInfo.occupied_size);

                OnSuccess?.Invoke(fileData);
            }, OnError, OnComplete);
        }

        /// <summary>
        /// Performs the same upload and dictionary updates as AddCloudFile, but skips the
        /// storage-limit check and leaves _CloudStorageSize unchanged. OnSameName receives only the
        /// code string, not the existing record.
        /// </summary>
        public IEnumerator AddTempCloudFile(PostFileForm cloudFile, Action<FileData> OnSuccess, Action<string> OnError, Action<string> OnSameName = null, Action OnComplete = null)
        {
            if (!_fileTypeRemoteDictionaries.ContainsKey(cloudFile.file_type))
            {
                OnError?.Invoke("Invalid fileType: " + cloudFile.file_type);
                OnComplete?.Invoke();
                yield break;
            }

            if (_fileTypeRemoteDictionaries[cloudFile.file_type].ContainsKey(cloudFile.name))
            {
                OnSameName?.Invoke("MM0371");
                OnComplete?.Invoke();
                yield break;
            }

            yield return WebUtilities.MakeGenericPostRequest<ResultPostFileData>("https://license.files-service.example/api/medverse/files/" + AppManager.Instance._LoginManager.Email, cloudFile.ToWWWForm(), (fileInfo) =>
            {
                FileData fileData = new FileData()
                {
                    id = fileInfo.id,
                    unique_hash = fileInfo.unique_hash,
                    name = fileInfo.name,
                    thumbnail = fileInfo.thumbnail,
                    additional_resources = fileInfo.additional_resources_path,
                    file = fileInfo.file_path,
                    file_type = cloudFile.file_type
                };

                _fileTypeRemoteDictionaries[cloudFile.file_type].Add(cloudFile.name, fileData);
                _fileTypeIntersectingDictionaries[cloudFile.file_type].Add(cloudFile.name, new CommonFile(_fileTypeLocalDictionaries[cloudFile.file_type][cloudFile.name], _fileTypeRemoteDictionaries[cloudFile.file_type][cloudFile.name]));

                OnSuccess?.Invoke(fileData);
            }, OnError, OnComplete);
        }
        
        /// <summary>
        /// Deletes by the stored unique_hash rather than by name. When the reply parses with
        /// JsonUtility, its occupied_size updates the storage total. The remote and intersecting
        /// entries are then removed, while the local file stays on disk.
        /// </summary>
        public IEnumerator DeleteCloudFile(string name, string fileType, Action OnSuccess, Action<string> OnError, Action OnComplete = null)
        {
            if (!_fileTypeRemoteDictionaries.ContainsKey(fileType))
            {
                OnError?.Invoke("Invalid file type: " + fileType);
                OnComplete?.Invoke();
                yield break;
            }

            if (!_fileTypeRemoteDictionaries[fileType].ContainsKey(name))
            {
                OnError?.Invoke("File does not exists: " + name);
                OnComplete?.Invoke();
                yield break;
            }

            yield return WebUtilities.MakeDeleteRequest("https://license.files-service.example/api/medverse/files/" + _fileTypeRemoteDictionaries[fileType][name].unique_hash, (downloadHandler) =>
            {
                DeleteResponce responce = JsonUtility.FromJson<DeleteResponce>(downloadHandler.text);
                if (responce != null)
                {
                    _CloudStorageSize = responce.occupied_size;
                    OnStorageUpdated?.Invoke(responce.occupied_size);
                }

                // Runs only inside the success callback, so a failed request leaves the remote
                // entry in place.
                _fileTypeRemoteDictionaries[fileType].Remove(name);
                if (_fileTypeIntersectingDictionaries[fileType].ContainsKey(name))
                {
                    _fileTypeIntersectingDictionaries[fileType].Remove(name);
                }
                OnSuccess?.Invoke();
            }, OnError, OnComplete);
        }
        
        /// <summary>
        /// Fetches a file's description by hash, asks AppManager whether its type is valid, then
        /// downloads the main file, the thumbnail and any resources concurrently and saves them as
        /// a new local asset. The per-file error callbacks are empty, so a failed part shows up
        /// only as null bytes once all coroutines have ended. Saving passes true for
        /// downloadedFromHash, so no intersecting entry is created.
        /// </summary>
        public void DownloadFileFromHash(string hash, Action<AssetFile> OnSuccess, Action<ResultGetFileData> OnFileExists = null, Action<string> NotSupported = null, Action<string> OnServerError = null)
        {
            byte[] fileData = null;
            byte[] metaData = null;
            byte[] resourcesData = null;
            
            CoroutineInvoker.Instance.StartCoroutine(WebUtilities.MakeGetDataRequest<ResponseBody<ResultGetFileData>>("https://license.files-service.example/api/medverse/files/" + hash + "/view", 
                responce =>
                {
                    AppManager.Instance.CheckIfFileTypeIsValid(responce.data.file_type,
                        () =>
                        {                    
                            // A type that AppManager accepts can still be missing from this
                            // instance's dictionaries, for example the VR variant of a scene type
                            // on a non-VR instance.
                            if (!_fileTypeLocalDictionaries.ContainsKey(responce.data.file_type))
                            {
                               NotSupported?.Invoke("MM0506");
                               return;
                            }
                            
                            // A local name clash is reported through OnFileExists before anything
                            // is downloaded.
                            if (LocalAssetFileExists(responce.data.name, responce.data.file_type))
                            {
                                OnFileExists?.Invoke(responce.data);
                                return;
                            }

                            // The thumbnail download fills metaData, so the .metadata sidecar
                            // written later holds the thumbnail bytes.
                            List<IEnumerator> coroutines = new List<IEnumerator>()
                            {
                                WebUtilities.LoadFileFromLink("https://storage.files-service.example/files/medverse_files/" + responce.data.file, fileBytes =>
                                {
                                    fileData = fileBytes;
                                }, error =>
                                {
                                    
                                }),
                                WebUtilities.LoadFileFromLink("https://storage.files-service.example/files/medverse_files/" + responce.data.thumbnail, thumbnailBytes =>
                                {
                                    metaData = thumbnailBytes;
                                }, error =>
                                {
                                    
                                })
                            };

                            // Resources are fetched only when the description names a resources
                            // path; otherwise resourcesData stays null and no .res file is
                            // written.
                            if (!string.IsNullOrEmpty(responce.data.additional_resources))
                            {
                               coroutines.Add(WebUtilities.LoadFileFromLink("https://storage.files-service.example/files/medverse_files/" + responce.data.additional_resources, resoursesBytes =>
                               {
                                   resourcesData = resoursesBytes;
                               }, error =>
                               {
                                       
                               }));
                            }

                            // Runs once all queued coroutines have finished, by which time each
                            // captured byte array is either set or still null.
                            CoroutineInvoker.Instance.RunConcurrentCoroutines(coroutines, () =>
                            {
                                if (fileData != null && metaData != null)
                                {
                                    // A name clash found at save time goes to OnFileExists, the
                                    // same as the earlier check.
                                    AssetFileTaskData assetFileResult = ForTask_AddLocalAssetFile(true, responce.data.name, responce.data.file_type, fileData, metaData, resourcesData);
                                    if (assetFileResult._State == AssetFileTaskState.Success)
                                    {
                                        OnSuccess?.Invoke(assetFileResult._AssetFile);
                                    }
                                    else if (assetFileResult._State == AssetFileTaskState.NameExistsError)
                                    {
                                        OnFileExists?.Invoke(responce.data);
                                    }
                                    else
                                    {
                                        NotSupported?.Invoke("Unknown Error");
                                    }
                                }
                                else
                                {
                                    // Reached when the main file or the thumbnail failed to
                                    // download.
                                    NotSupported?.Invoke("MM0346");
                                }
                            });
                        }, notSupported =>
                        {
                            NotSupported?.Invoke(notSupported);
                        });
                },
                error =>
                {
                    // Every failure of the description request maps to one fixed code passed to
                    // OnServerError.
                    OnServerError?.Invoke("MM0370");
                }));
        }

        /// <summary>
        /// Reads only the description for a hash and passes on its type and name; the error detail
        /// is dropped.
        /// </summary>
        public void CheckFileTypeOfHash(string hash, Action<string, string> onSuccess, Action onError)
        {
            CoroutineInvoker.Instance.StartCoroutine(WebUtilities.MakeGetDataRequest<ResponseBody<ResultGetFileData>>("https://license.files-service.example/api/medverse/files/" + hash + "/view", responce =>
            {
                onSuccess?.Invoke(responce.data.file_type, responce.data.name);
            }, error =>
            {
                onError?.Invoke();
            }));
        }

        /// <summary>
        /// Downloads the same parts as DownloadFileFromHash but returns the bytes without writing
        /// anything or checking the type. OnComplete runs after either outcome, including a failed
        /// description request.
        /// </summary>
        public void StreamFileFromHash(string hash, Action<byte[], byte[], byte[]> OnSuccess, Action<ResultGetFileData> OnError = null, Action OnComplete = null, Action<string> OnServerError = null)
        {
            byte[] fileDataBytes = null;
            byte[] metaDataBytes = null;
            byte[] resourseDataBytes = null;
            CoroutineInvoker.Instance.StartCoroutine(WebUtilities.MakeGetDataRequest<ResponseBody<ResultGetFileData>>("https://license.files-service.example/api/medverse/files/" + hash + "/view",
                responce =>
                {
                    List<IEnumerator> coroutines = new List<IEnumerator>()
                    {
                        WebUtilities.LoadFileFromLink("https://storage.files-service.example/files/medverse_files/" + responce.data.file, fileBytes =>
                        {
                            fileDataBytes = fileBytes;
                        }, error =>
                        {
                        }),
                        WebUtilities.LoadFileFromLink("https://storage.files-service.example/files/medverse_files/" + responce.data.thumbnail, thumbnailBytes =>
                        {
                            metaDataBytes = thumbnailBytes;
                        }, error =>
                        {
                        })
                    };

                    if (!string.IsNullOrEmpty(responce.data.additional_resources))
                    {
                        coroutines.Add(WebUtilities.LoadFileFromLink("https://storage.files-service.example/files/medverse_files/" + responce.data.additional_resources, resoursesBytes =>
                        {
                            resourseDataBytes = resoursesBytes;
                        }, error =>
                        {
                        }));
                    }
                    CoroutineInvoker.Instance.RunConcurrentCoroutines(coroutines, () =>
                    {
                        if (fileDataBytes != null && metaDataBytes != null)
                        {
                            OnSuccess?.Invoke(fileDataBytes, metaDataBytes, resourseDataBytes);
                        }
                        else
                        {
                            // When the main file or the thumbnail is missing, OnError receives the
                            // file description rather than a message.
                            OnError?.Invoke(responce.data);   
                        }
                        OnComplete?.Invoke();
                    });

                },
                error =>
                {
                    OnServerError?.Invoke("MM0370");
                    OnComplete?.Invoke();
                }));
        }

        /// <summary>
        /// Downloads only the thumbnail; prefix lets a caller point at another storage root.
        /// </summary>
        public void DownloadFileMetaData(FileData fileData, Action<byte[]> OnSuccess, Action<string> OnError = null, Action OnComplete = null, string prefix = "https://storage.files-service.example/files/medverse_files/")
        {
            CoroutineInvoker.Instance.StartCoroutine(WebUtilities.LoadFileFromLink(prefix + fileData.thumbnail, OnSuccess, OnError, OnComplete));
        }
        
        /// <summary>
        /// Downloads the parts of a known remote record and saves them through
        /// ForTask_AddLocalAssetFile inside TaskInvoker.RunAsTask, then reports the outcome.
        /// Passing false for downloadedFromHash makes the save add an intersecting entry, which
        /// looks up fileData.name in the remote dictionary.
        /// </summary>
        public void DownloadFile(FileData fileData, Action<AssetFile> OnSuccess, Action<string> OnError = null, Action<string> OnNameExists = null, Action OnComplete = null, string prefix = "https://storage.files-service.example/files/medverse_files/")
        {
            byte[] fileDataBytes = null;
            byte[] metaDataBytes = null;
            byte[] resourseDataBytes = null;
            List<IEnumerator> coroutines = new List<IEnumerator>()
            {
                WebUtilities.LoadFileFromLink(prefix + fileData.file, fileBytes =>
                {
                    fileDataBytes = fileBytes;
                }, error =>
                {
                    
                }),
                WebUtilities.LoadFileFromLink(prefix + fileData.thumbnail, thumbnailBytes =>
                {
                    metaDataBytes = thumbnailBytes;
                }, error =>
                {
                    
                })
            };

            // Resources are requested only when the record names a resources path.
            if (!string.IsNullOrEmpty(fileData.additional_resources))
            {
                coroutines.Add(WebUtilities.LoadFileFromLink(prefix + fileData.additional_resources, resoursesBytes =>
            {
                resourseDataBytes = resoursesBytes;
            }, error =>
            {
                    
            }));
            }

            CoroutineInvoker.Instance.RunConcurrentCoroutines(coroutines, () =>
            {
                // The main file and the thumbnail are required; resources are optional.
                if (fileDataBytes != null && metaDataBytes != null)
                {
                    TaskInvoker.RunAsTask<AssetFileTaskData>(() =>
                    {
                        return ForTask_AddLocalAssetFile(false, fileData.name, fileData.file_type, fileDataBytes, metaDataBytes, resourseDataBytes);
                    },assetFile =>
                    {
                        // Maps the save state to the callbacks; OnComplete follows whichever
                        // callback ran.
                        if (assetFile._State == AssetFileTaskState.Success)
                        {
                            OnSuccess?.Invoke(assetFile._AssetFile);
                        }
                        else if (assetFile._State == AssetFileTaskState.NameExistsError)
                        {
                            OnNameExists?.Invoke("Already Exists");
                        }
                        else
                        {
                            OnError?.Invoke("Save failed");
                        }
                        OnComplete?.Invoke();
                    });
                }
                else
                {
                    OnError?.Invoke("null data");
                    OnComplete?.Invoke();
                }
            });
        }

        /// <summary>
        /// Resource bytes are unzipped with HelperFunctions.Unzip before saving, so the .res file
        /// on disk holds the unpacked content. For any type other than anatomy_question, a
        /// successful save that did not come from a hash download adds a CommonFile pairing the new
        /// local file with the remote entry of the same name, which must exist.
        /// </summary>
        private AssetFileTaskData ForTask_AddLocalAssetFile(bool downloadedFromHash, string name, string fileType, byte[] fileData,
            byte[] metaData, byte[] resourseData = null)
        {
            byte[] resoursesResult;
            if (resourseData != null)
            {
                resoursesResult = HelperFunctions.Unzip(resourseData);
            }
            else
            {
                resoursesResult = resourseData;
            }
            // Goes through the result-object overload, so the path containment check applies and
            // IO errors come back as states rather than exceptions.
            AssetFileTaskData assetFile = AddLocalAssetFile(name, fileType, fileData, metaData, resoursesResult);

            if (!string.Equals(fileType, "anatomy_question") && assetFile._State == AssetFileTaskState.Success)
            {
                if (!downloadedFromHash)
                {
                    _fileTypeIntersectingDictionaries[fileType].Add(name,
                        new CommonFile(_fileTypeLocalDictionaries[fileType][name],
                            _fileTypeRemoteDictionaries[fileType][name]));
                }
            }
            return assetFile;
        }
        
        /// <summary>
        /// Clears every remote map first, so the listing fully replaces earlier results, then
        /// requests the first page with per_page=100 for the user's email. Records whose type is
        /// outside _fileTypes are logged and dropped; if a name repeats within a type, the later
        /// record wins.
        /// </summary>
        private async Task LoadRemoteFilesAsync()
        {
            foreach (var cloudDictionary in _fileTypeRemoteDictionaries.Values)
            {
                cloudDictionary.Clear();
            }

            await WebUtilities.AsyncMakeGetDataRequest<ResponseBody<FileListingPagedData<FileData>>>("https://license.files-service.example/api/medverse/files/"+ AppManager.Instance._LoginManager.Email + "/?per_page=100&page=1", responce =>
            {
                foreach (var value in responce.data.data)
                {
                    if (_fileTypeRemoteDictionaries.ContainsKey(value.file_type))
                    {
                        _fileTypeRemoteDictionaries[value.file_type][value.name] = value;
                    }
                    else
                    {
                        Tester.Error("Invalid file type: " + value.file_type, "red");
                    }
                }
                
                // The listing's occupied_size sets the storage total and is broadcast through
                // OnStorageUpdated.
                _CloudStorageSize = responce.data.occupied_size;
                OnStorageUpdated?.Invoke(responce.data.occupied_size);
            }, null, () =>
            {
                Tester.Log("finish cloud load", "white");
            });
        }
        
        /// <summary>
        /// Builds the combined list in three passes: paired files, then local-only files, then
        /// remote-only files. For local {a, b} and remote {b, c} with b paired, the list is b, a,
        /// c, which matches GetAllFileTypeLength = 2 + 2 - 1 = 3.
        /// </summary>
        private List<CommonFile> GetAllFilesByType(string fileType)
        {
            List<CommonFile> allFiles = new List<CommonFile>();
            foreach (CommonFile commonFile in _fileTypeIntersectingDictionaries[fileType].Values)
            {
                allFiles.Add(commonFile);
            }

            foreach (AssetFile localAssetFile in _fileTypeLocalDictionaries[fileType].Values)
            {
                if (!_fileTypeIntersectingDictionaries[fileType].ContainsKey(localAssetFile._Name))
                {
                    allFiles.Add(new CommonFile(localAssetFile));
                }
            }

            foreach (FileData cloudFile in _fileTypeRemoteDictionaries[fileType].Values)
            {
                if (!_fileTypeIntersectingDictionaries[fileType].ContainsKey(cloudFile.name))
                {
                    allFiles.Add(new CommonFile(cloudFile));   
                }
            }
            
            return allFiles;
        }

        /// <summary>
        /// Pages over GetAllFilesByType by index, with page counted from zero. With 25 files, page
        /// 2 and 10 per page: start is 20, end 30 exceeds 25, so finalQty = 10 - 5 = 5 and items 20
        /// to 24 are yielded. The full list is rebuilt on every call.
        /// </summary>
        public IEnumerable EnumerateAllFilesByType(string fileType, int page, int perPage)
        {
            int start = page * perPage;
            int end = start + perPage;
            int allItemCount = GetAllFileTypeLength(fileType);
            
            int finalQty;
            if (end > allItemCount)
            {
                finalQty = perPage - (end - allItemCount);
            }
            else
            {
                finalQty = perPage;
            }
            // page must be below GetNumberOfPages; otherwise start passes the end of the list and
            // GetRange throws.
            foreach (var commonFile in GetAllFilesByType(fileType).GetRange(start, finalQty))
            {
                yield return commonFile;
            }
        }
    }
}

/*
 * Keeps the scene sequences stored under the user path's Sequences folder, plus one sequence
 * selected for editing and one for playing. InitializeFeature must run first, because it creates
 * the list, resolves the directory and loads every file. Each slide's play action is LoadScene,
 * which opens the loading screen and asks WorkSpaceSceneManager to load the scene by file name,
 * passing CloseLoadingScreen as its callback. Saving writes the edited sequence to disk and adds
 * it to the list if it is new.
 */
using Languages;
using LanteMex.Anatomy;
using LanteMex.Scheduling.Coroutines;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;

namespace LanteMex.Anatomy
{
    public class PartDataCons
    {
        public string StartC;
        public int offset;
    }

    public class WorkSpaceSceneSequenceManager : IFeature
    {
        private List<WorkSpaceSceneSequence> _workSpaceSceneSequences;
        public WorkSpaceSceneSequence _SelectectedSequenceForEdit { get; private set; }
        public WorkSpaceSceneSequence _SelectectedSequenceForPlay { get; private set; }
        private WorkSpaceSceneManager _workSpaceSceneManager;
        private string _sequencesDirectory;
        private List<string> _sequencesPaths = new List<string>();
        private List<string> _sequencesMetadataPaths = new List<string>();
        public Action OpenLoadingScreen;
        public Action CloseLoadingScreen;

        public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            _workSpaceSceneSequences.Clear();
            _sequencesPaths.Clear();
            yield return null;
        }

        public IEnumerator InitializeFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            _workSpaceSceneSequences = new List<WorkSpaceSceneSequence>();
            _workSpaceSceneManager = WorkSpaceSceneManager.Instance;
            _sequencesDirectory = AppManager.Instance._UserPath + "/Sequences/";
            LoadSequencesFromDisk();
            yield return null;
        }

        private void LoadSequencesFromDisk()
        {
            if (Directory.Exists(_sequencesDirectory))
            {
                // Files whose path contains ".metadata" are skipped. Every other file is
                // deserialized, and a file that fails is logged and left out. A missing directory
                // is created, and no sequences are loaded.
                _sequencesPaths = Directory
                    .EnumerateFiles(_sequencesDirectory).Where(x => !x.Contains(".metadata")).ToList();
                foreach (string path in _sequencesPaths)
                {
                    SequenceXml file = null;
                    try
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(SequenceXml));
                        using (FileStream stream = File.OpenRead(path))
                        {
                            // A result that is not a SequenceXml becomes null, so the constructor
                            // throws inside the try and the file is skipped.
                            file = serializer.Deserialize(stream) as SequenceXml;
                        }
                        _workSpaceSceneSequences.Add(new WorkSpaceSceneSequence(file, _sequencesDirectory, LoadScene));
                    }
                    catch
                    {
                        Tester.Error("Unsuported file type", "red");
                    }
                }
            }
            else
            {
                Directory.CreateDirectory(_sequencesDirectory);
            }
        }

        private void LoadScenesMetadata()
        {
            if (Directory.Exists(_sequencesDirectory))
            {
                // Collects only the paths that contain ".metadata".
                _sequencesMetadataPaths = Directory
                    .EnumerateFiles(_sequencesDirectory).Where(x => x.Contains(".metadata")).ToList();
            }
            else
            {
                Directory.CreateDirectory(_sequencesDirectory);
            }
        }

        public void CreateNewSequence()
        {
            // Starts from an empty sequence in the sequences directory, not yet in the list.
            _SelectectedSequenceForEdit = new WorkSpaceSceneSequence(_sequencesDirectory);
        }

        public void StartEditSequence(WorkSpaceSceneSequence workSpaceSceneSequence)
        {
            _SelectectedSequenceForEdit = workSpaceSceneSequence;
        }

        public void SelectAndPlaySequence(WorkSpaceSceneSequence workSpaceSceneSequence)
        {
            _SelectectedSequenceForPlay = workSpaceSceneSequence;
            _SelectectedSequenceForPlay.StartSlideShow();
        }

        public void DeleteSequence(WorkSpaceSceneSequence workSpaceSceneSequence)
        {
            // Removes the sequence from the in-memory list only, and its file stays on disk.
            _workSpaceSceneSequences.Remove(workSpaceSceneSequence);
        }

        public void EndEditSequence()
        {
            _SelectectedSequenceForEdit = null;
        }

        public void SaveSequence()
        {
            // Requires a sequence selected for editing. It is written first, added to the list
            // only if absent, and then the edit selection is cleared.
            _SelectectedSequenceForEdit.SaveSequenceToDisk();
            if (!_workSpaceSceneSequences.Contains(_SelectectedSequenceForEdit))
                _workSpaceSceneSequences.Add(_SelectectedSequenceForEdit);
            EndEditSequence();
        }       

        public void SaveAsSequence()
        {

        }

        public void AddSceneToSequence(string path)
        {
            _SelectectedSequenceForEdit.AddSceneToSequence(path, LoadScene);
        }

        public IEnumerable EnumarateAvailableScenes()
        {
            foreach (string path in _workSpaceSceneManager.GetSceneLocalFileNames())
            {
                yield return path;
            }
        }

        /// <summary>
        /// Yields the full scene list once for every tag, so two tags give each path twice and no
        /// tags give nothing.
        /// </summary>
        public IEnumerable EnumarateFilteredScenes(IEnumerable tags)
        {
            foreach (object tag in tags)
            {
                foreach (object path in EnumarateAvailableScenes())
                {
                    yield return path;
                }
            }
        }

        public IEnumerable EnumarateAvailableTags()
        {
            foreach (string tag in _workSpaceSceneManager._Categories)
            {
                yield return tag;
            }
        }

        /// <summary>
        /// Both navigation calls need a sequence selected for play.
        /// </summary>
        public void PreviousScene()
        {
            _SelectectedSequenceForPlay.PreviousSlide();
        }

        public void NextScene()
        {
            _SelectectedSequenceForPlay.NextSlide();
        }

        public void StopSequence()
        {
            // Clears the play selection before resetting the anatomy.
            _SelectectedSequenceForPlay = null;
            AnatomyModuleManager.Instance.ResetAnatomy();
        }

        private void LoadScene(string path)
        {
            OpenLoadingScreen?.Invoke();
            // For example, "Scenes/Heart.xml" loads the scene "Heart", and the loading screen
            // closes through the callback.
            _workSpaceSceneManager.LoadScene(System.IO.Path.GetFileNameWithoutExtension(path), CloseLoadingScreen, null);
        }
    }
}

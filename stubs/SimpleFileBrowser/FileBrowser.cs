// Stand-in for SimpleFileBrowser's FileBrowser: no dialog is drawn. The test or host chooses for the user with
// FileBrowser.StandInPick(paths...): the paths must exist (a file or a folder); they become Result, the pending
// OnSuccess is called, then each active browser's submit button is clicked.
// StandInPick() with no path cancels. _SubmitButton and _CancelButton are the project's own fields on the browser.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace SimpleFileBrowser
{
    public class FileBrowser : MonoBehaviour
    {
        public enum PickMode { Files, Folders, FilesAndFolders }
        public delegate void OnSuccess(string[] paths);
        public delegate void OnCancel();

        public class Filter
        {
            public readonly string Name;
            public readonly string[] Extensions;
            public Filter(string name, params string[] extensions) { Name = name; Extensions = extensions; }
        }

        static readonly List<Filter> Filters = new List<Filter>();
        static string _defaultFilter;
        static OnSuccess _onSuccess;
        static OnCancel _onCancel;

        static FileBrowser() => UnityPlayer.Resetting += () =>
        {
            Filters.Clear();
            _defaultFilter = null;
            _onSuccess = null;
            _onCancel = null;
            Result = null;
        };

        public Button _SubmitButton;
        public Button _CancelButton;

        public static string[] Result { get; private set; }

        public static bool SetFilters(bool showAllFilesFilter, params Filter[] filters)
        {
            Filters.Clear();
            if (showAllFilesFilter) Filters.Add(new Filter("All Files", ".*"));
            Filters.AddRange(filters);
            return true;
        }

        public static bool SetDefaultFilter(string defaultFilter)
        {
            _defaultFilter = defaultFilter;
            return true;
        }

        public static bool ShowLoadDialog(OnSuccess onSuccess, OnCancel onCancel, PickMode pickMode = PickMode.Files, bool allowMultiSelection = false,
            string initialPath = null, string initialFilename = null, string title = "Load", string loadButtonText = "Select")
        {
            if (_onSuccess != null || _onCancel != null) return false;
            _onSuccess = onSuccess;
            _onCancel = onCancel;
            return true;
        }

        public static void StandInPick(params string[] paths)
        {
            var onSuccess = _onSuccess;
            var onCancel = _onCancel;
            _onSuccess = null;
            _onCancel = null;
            if (paths.Length == 0)
            {
                Result = null;
                onCancel?.Invoke();
                foreach (var browser in FindObjectsOfType<FileBrowser>()) browser._CancelButton?.onClick.Invoke();
                return;
            }
            foreach (var path in paths)
            {
                if (!File.Exists(path) && !Directory.Exists(path)) throw new ArgumentException("Nothing to pick at " + path);
            }
            Result = paths;
            onSuccess?.Invoke(paths);
            foreach (var browser in FindObjectsOfType<FileBrowser>()) browser._SubmitButton?.onClick.Invoke();
        }
    }
}

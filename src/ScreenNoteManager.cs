/*
 * Creates, tracks, shows, hides and closes on-screen notes that are built from a prefab. Each note
 * is in one of three registries: unattached notes keyed by their GameObject, or notes grouped by
 * attachment id under either model parts or microscopic parts. Each note receives callbacks at
 * Initialize (attachment lookup, transform lookup, close, and moves between registries), and the
 * note uses them to call back into this manager. InitializeFeature must run before any other call,
 * because it supplies the prefab, drag area and camera and creates the registries. It also
 * subscribes to mode and spawn events that hide or reveal attached notes, and DestroyFeature
 * reverses that.
 */
using LanteMex;
using LanteMex.Anatomy;
using LanteMex.Scheduling.Coroutines;
using SimpleFileBrowser;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ScreenNoteManager : IFeature<ScreenNoteManager>
{
    /// <summary>
    /// Lazily created singleton; the private constructor leaves Instance as the only way to get an
    /// object, and DestroyFeature does not reset it, so a later InitializeFeature reuses the same
    /// object.
    /// </summary>
    private static ScreenNoteManager _instance;

    public static ScreenNoteManager Instance
    {
        get
        {
            if (_instance == null)
                _instance = new ScreenNoteManager();

            return _instance;
        }
    }

    private RectTransform _dragArea;
    private Camera _mainCamera;
    /// <summary>
    /// Created only on desktop or tablet in InitializeFeature, so it stays null on other platforms.
    /// </summary>
    public ImageScreenNoteManager _ImageScreenNoteManager;
    private GameObject _screenNotePrefab;   
    /// <summary>
    /// Invoked each time a note is created, so the holder can change between notes; when the Func
    /// is null, SetParent receives null and the note becomes a scene root.
    /// </summary>
    public Func<Transform> _ScreenNotesHolder;    
    private Color[] _colors = new Color[] {
        new Color(0.04f, 1.0f, 0.00f, 1f), // light green as default color
        new Color(1.0f, 0.67f, 0.00f, 1f), // yellow
        new Color(1.0f, 0.00f, 0.35f, 1f), // red
    };
    private string[] _colorsHex = new string[]
    {        
        "#C0C0C0", // light gray
        "#7AD285", // green
        "#79CBD1", // blue
        "#D1797A", // red
        "B479D1", //purple
        "D1BC79", // yellow
    };
    /// <summary>
    /// Rebuilt on every GetAllNotesData call: cleared first, then filled by ImageExistsOnNote.
    /// </summary>
    public List<ImageNoteData> _ImageNoteData = new List<ImageNoteData>();

    private ScreenNoteManager()
    {

    }

    /// <summary>
    /// Notes with no attachment category (ModelModes.None), keyed by the note's own GameObject.
    /// </summary>
    private Dictionary<GameObject, ScreenNote> _screenNotes;

    /// <summary>
    /// Micro notes grouped first by attachment id, then by note GameObject; an id's group is
    /// removed as soon as it becomes empty.
    /// </summary>
    private Dictionary<string, Dictionary<GameObject, ScreenNote>> _microScreenNotes;
    private Dictionary<string, Dictionary<GameObject, ScreenNote>> _attachedModelScreenNotes;
    public Dictionary<string, Dictionary<GameObject, ScreenNote>> _ModelScreenNotesByID => _attachedModelScreenNotes;
    public Dictionary<GameObject, ScreenNote> _ScreenNotes => _screenNotes;

    public Action UpdateNotesUIOnLoadScene;
    /// <summary>
    /// Every new note starts in the unattached registry, whatever it will later attach to;
    /// MoveToCategoryDictionary, which the note receives as a callback, is what moves it into a
    /// category group. The callbacks and the prefab come from InitializeFeature, so calling this
    /// earlier fails.
    /// </summary>
    public void CreateNewNote(out ScreenNote screenNote)
    {
        var noteObject = UnityEngine.Object.Instantiate(_screenNotePrefab);
        // worldPositionStays is false, so the random localPosition set next is measured in the
        // holder's space rather than world space.
        noteObject.transform.SetParent(_ScreenNotesHolder?.Invoke(),false);
        noteObject.GetComponent<RectTransform>().localPosition = GetRandomPosition();
        screenNote = noteObject.GetComponent<ScreenNote>();
        screenNote.Initialize(_dragArea, _mainCamera, _colorsHex, GetScreenNoteAttachmentData, GetAttachmentTransform, CloseNote, MoveToCategoryDictionary, MoveToGenericDictionary);
        // The key is a freshly instantiated object, so Add cannot collide with an existing entry.
        _screenNotes.Add(noteObject, screenNote); 
       
        // The tool is marked in use for every note created; CloseNote releases it only when all
        // registries are empty.
        AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager.SetToolInUse(ToolsIds.ScreenNotes);
    }

    /// <summary>
    /// The int overload of Random.Range excludes max, so each axis lands in -200..199; for example
    /// (-200, 199, 0) is possible but (200, 0, 0) is not.
    /// </summary>
    private Vector3 GetRandomPosition()
    {
        int max = 200;
        int min = -200;

        int randomx = UnityEngine.Random.Range(min, max);
        int randomy = UnityEngine.Random.Range(min,max);
        return new Vector3(randomx,randomy,0);
    }
    public void CreateNewNote(Transform parent)
    {
        ScreenNote screenNote;
        CreateNewNote(out screenNote);
    }
    /// <summary>
    /// The note is first registered as unattached and then given the transform; any move into a
    /// category group goes through the callbacks the note received at Initialize.
    /// </summary>
    public void CreateNewNoteAndAttachToTransform(Transform transform)
    {
        ScreenNote screenNote;
        CreateNewNote(out screenNote);
        screenNote.AttachTransform(transform);       
    }
    /// <summary>
    /// The note is removed from all three registries, because its current category is not passed
    /// in. Empty id groups are pruned so that the Count test below reflects real notes.
    /// </summary>
    private void CloseNote(ScreenNote screenNote)
    {
        if (screenNote != null)
        {
            _screenNotes.Remove(screenNote.gameObject);
            // _AttachedId is used as a dictionary key here, and Dictionary.ContainsKey throws on a
            // null key, so a note reaching this point needs a non-null id.
            if (_attachedModelScreenNotes.ContainsKey(screenNote._AttachedId))
            {
                _attachedModelScreenNotes[screenNote._AttachedId].Remove(screenNote.gameObject);
                if (_attachedModelScreenNotes[screenNote._AttachedId].Count == 0)
                {
                    _attachedModelScreenNotes.Remove(screenNote._AttachedId);
                }
            }
            if (_microScreenNotes.ContainsKey(screenNote._AttachedId))
            {
                _microScreenNotes[screenNote._AttachedId].Remove(screenNote.gameObject);
                if (_microScreenNotes[screenNote._AttachedId].Count == 0)
                {
                    _microScreenNotes.Remove(screenNote._AttachedId);
                }
            }
            UnityEngine.Object.Destroy(screenNote.gameObject);
        }
        // This runs even when screenNote is null. Example: closing the last model note while one
        // unattached note remains keeps the tool in use.
        if (_screenNotes.Count == 0 && _attachedModelScreenNotes.Count == 0 && _microScreenNotes.Count == 0)
        {
            AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager.RemoveToolFromUse(ToolsIds.ScreenNotes);
        }
    }

    /// <summary>
    /// Each registry's values are copied to lists before closing, so removals made while notes
    /// close (for instance through the CloseNote callback) cannot break enumeration of the live
    /// dictionaries. Clear then drops whatever entries are left.
    /// </summary>
    public void CloseAllNotes()
    {
        CloseAllNotesOfDictionary(_screenNotes);
        List<Dictionary<GameObject, ScreenNote>> values = new List<Dictionary<GameObject, ScreenNote>>(_attachedModelScreenNotes.Values);
        for (int i = values.Count - 1; i >= 0; i--)
        {
            List<ScreenNote> screenNotes = new List<ScreenNote>(values[i].Values);
            for (int j = screenNotes.Count - 1; j >= 0; j--)
            {
                screenNotes[j].CloseNote();
            }
        }
        _attachedModelScreenNotes.Clear();

        List<Dictionary<GameObject, ScreenNote>> microValues = new List<Dictionary<GameObject, ScreenNote>>(_microScreenNotes.Values);
        for (int i = microValues.Count - 1; i >= 0; i--)
        {
            List<ScreenNote> screenNotes = new List<ScreenNote>(microValues[i].Values);
            for (int j = screenNotes.Count - 1; j >= 0; j--)
            {
                screenNotes[j].CloseNote();
            }
        }
        _microScreenNotes.Clear();
    }

    /// <summary>
    /// Same snapshot-then-close pattern for a single registry; iterating backwards over the copy
    /// keeps indices valid regardless of what closing does.
    /// </summary>
    private void CloseAllNotesOfDictionary(Dictionary<GameObject, ScreenNote> dict)
    {
        List<ScreenNote> screenNotes = new List<ScreenNote>(dict.Values);
        for (int i = screenNotes.Count - 1; i >= 0; i--)
        {
            screenNotes[i].CloseNote();
        }
        dict.Clear();
    }

    /// <summary>
    /// Controls visibility of notes in interactable models view
    /// </summary>
    public void SetActiveNodes(bool state)
    {
        foreach (var item in _screenNotes.Keys)
        {
            item.SetActive(state);
        }
        foreach (var dict in _attachedModelScreenNotes.Values)
        {
            foreach (var go in dict.Keys)
            {
                go.SetActive(state);
            }
        }
        foreach (var dict in _microScreenNotes.Values)
        {
            foreach (var go in dict.Keys)
            {
                go.SetActive(state);
            }
        }
    }

    /// <param name="filename">Provide a filename if you want to save an image of the notes. leave empty for just data</param>
    public List<ScreenNoteData> GetAllNotesData(string filename ="")
    {        
        List<ScreenNoteData> screenNoteData = new List<ScreenNoteData>();
        _ImageNoteData.Clear();
        foreach (var noteItem in _screenNotes.Values)
        {
            screenNoteData.Add(noteItem.GetScreenNoteData(filename, ModelModes.None));
            ImageExistsOnNote(filename,noteItem);
        }

        foreach (var dict in _attachedModelScreenNotes.Values)
        {
            foreach (var noteItem in dict.Values)
            {
                screenNoteData.Add(noteItem.GetScreenNoteData(filename,ModelModes.Model));
                ImageExistsOnNote(filename,noteItem);
            }
        }
        foreach (var dict in _microScreenNotes.Values)
        {
            foreach (var noteItem in dict.Values)
            {
                screenNoteData.Add(noteItem.GetScreenNoteData(filename,ModelModes.Micro));
                ImageExistsOnNote(filename,noteItem);
            }
        }
        return screenNoteData;
    }

    /// <summary>
    /// SetScreenNoteImagePathOnScene is called once to test for null and again to obtain the value
    /// that is stored, so any side effects it has happen twice for notes that return a value.
    /// </summary>
    private void ImageExistsOnNote(string fileName, ScreenNote screenNote)
    {
        if (screenNote.SetScreenNoteImagePathOnScene(fileName) != null)
        {
            _ImageNoteData.Add(screenNote.SetScreenNoteImagePathOnScene(fileName));
        }
    }

    /// <summary>
    /// Runs only on desktop or tablet; other platforms ignore the saved notes. The UI update event
    /// fires once before any note is rebuilt, and a null list throws on foreach.
    /// </summary>
    public void CreateNotesFromScene(List<ScreenNoteData> screenNoteDatas)
    {
        if (AppManager.Instance._IsDesktop || AppManager.Instance._IsTablet)
        {
            UpdateNotesUIOnLoadScene?.Invoke();
            foreach (var data in screenNoteDatas)
            {
                ScreenNote screenNote;
                CreateNewNote(out screenNote);
                // Data is applied before the move because MoveToCategoryDictionary groups the note
                // by its _AttachedId as it stands at that moment; saved notes with mode None stay
                // in the unattached registry.
                screenNote.SetScreenNoteData(data);
                MoveToCategoryDictionary(screenNote, data._Mode);
            }
        }
    }

    /// <summary>
    /// Reverse of MoveToCategoryDictionary: it takes the note out of the group for its current
    /// _AttachedId, prunes the group if empty, and registers the note as unattached. For None it
    /// returns before touching the unattached registry. For Model or Micro the note is added even
    /// if it was not found in the group.
    /// </summary>
    public void MoveToGenericDictionary(ScreenNote screenNote, ModelModes modelModes)
    {
        switch (modelModes)
        {
            case ModelModes.Model:
                if (_attachedModelScreenNotes.ContainsKey(screenNote._AttachedId))
                {
                    _attachedModelScreenNotes[screenNote._AttachedId].Remove(screenNote.gameObject);
                    if (_attachedModelScreenNotes[screenNote._AttachedId].Count == 0)
                    {
                        _attachedModelScreenNotes.Remove(screenNote._AttachedId);
                    }
                }
                break;
            case ModelModes.Micro:
                if (_microScreenNotes.ContainsKey(screenNote._AttachedId))
                {
                    _microScreenNotes[screenNote._AttachedId].Remove(screenNote.gameObject);
                    if (_microScreenNotes[screenNote._AttachedId].Count == 0)
                    {
                        _microScreenNotes.Remove(screenNote._AttachedId);
                    }
                }
                break;
            default:
                return;
        }
        // The guard keeps Dictionary.Add from throwing when the note is already registered as
        // unattached.
        if (!_screenNotes.ContainsKey(screenNote.gameObject))
        {
            _screenNotes.Add(screenNote.gameObject, screenNote);
        }
    }
    /// <summary>
    /// Acts only on a note that is currently unattached, so a note already in one category cannot
    /// go straight into another; it must pass through MoveToGenericDictionary first. For None the
    /// switch returns and the note stays where it is.
    /// </summary>
    public void MoveToCategoryDictionary(ScreenNote screenNote, ModelModes modelModes)
    {
        Tester.Log("NOTE MODE " + modelModes.ToString(),"white");
        Tester.Log("ATTACHID " + screenNote._AttachedId, "white");
        if (_screenNotes.ContainsKey(screenNote.gameObject))
        {
            switch (modelModes)
            {
                case ModelModes.Model:
                    if (_attachedModelScreenNotes.ContainsKey(screenNote._AttachedId))
                    {
                        if (!_attachedModelScreenNotes[screenNote._AttachedId].ContainsKey(screenNote.gameObject))
                        {
                            _attachedModelScreenNotes[screenNote._AttachedId].Add(screenNote.gameObject, screenNote);
                        }
                    }
                    else
                    {
                        // The first note for an id creates that id's group. Example: two Model
                        // notes with _AttachedId "A" produce one entry "A" holding both
                        // GameObjects.
                        _attachedModelScreenNotes.Add(screenNote._AttachedId, new Dictionary<GameObject, ScreenNote>()
                        {
                            {
                                screenNote.gameObject, screenNote
                            }
                        });
                    }
                    break;
                case ModelModes.Micro:
                    if (_microScreenNotes.ContainsKey(screenNote._AttachedId))
                    {
                        if (!_microScreenNotes[screenNote._AttachedId].ContainsKey(screenNote.gameObject))
                        {
                            _microScreenNotes[screenNote._AttachedId].Add(screenNote.gameObject, screenNote);
                        }
                    }
                    else
                    {
                        _microScreenNotes.Add(screenNote._AttachedId, new Dictionary<GameObject, ScreenNote>()
                        {
                            {
                                screenNote.gameObject, screenNote
                            }
                        });
                    }
                    break;
                default:
                    return;
            }
            // Removal from the unattached registry happens only after a Model or Micro case has
            // placed the note, so the note is never in neither registry.
            _screenNotes.Remove(screenNote.gameObject);
        }
    }

    /// <summary>
    /// Toggles every note in id's group of targetDictionary, or of the model registry when none is
    /// given. Notes whose _AttachedId no longer equals id are skipped. With reattach,
    /// AttachTransformToId runs after the active state changes, whether the note was shown or
    /// hidden.
    /// </summary>
    public void SetModelNoteActive(string id, bool status, bool reattach = false, Dictionary<string, Dictionary<GameObject, ScreenNote>> targetDictionary = null)
    {
        if (targetDictionary != null)
        {
            if (targetDictionary.ContainsKey(id))
            {
                foreach (var item in targetDictionary[id].Values)
                {
                    if (item._AttachedId == id)
                    {
                        item.gameObject.SetActive(status);
                        if (reattach)
                        {
                            item.AttachTransformToId();
                        }
                    }
                }
            }
        }
        else
        {
            if (_attachedModelScreenNotes.ContainsKey(id))
            {
                foreach (var item in _attachedModelScreenNotes[id].Values)
                {
                    if (item._AttachedId == id)
                    {
                        item.gameObject.SetActive(status);
                        if (reattach)
                        {
                            item.AttachTransformToId();
                        }
                    }
                }
            }

        }

    }   

    public void ChangeDictionary(GameObject gameObject, ModelModes sourceMode,ModelModes targetMode)
    {
        if (sourceMode == targetMode)
            return;

        switch (sourceMode)
        {
            case ModelModes.None:
                switch (targetMode)
                {
                    case ModelModes.Model:
                       
                        break;
                    case ModelModes.Micro:
                        
                        break;
                    default:
                        break;
                }
                break;
            case ModelModes.Model:
            case ModelModes.Micro:
                switch (targetMode)
                {
                    case ModelModes.None:
                        
                        break;                  
                    default:
                        break;
                }
                break;
            default:
                break;
        }     
    }

    /// <summary>
    /// Handler for the part spawn event, which reveals and reattaches the model notes for that
    /// part; the paired despawn handler hides them.
    /// </summary>
    private void EnableNoteByID(string id)
    {
        SetModelNoteActive(id, true, true);
    }
    private void DisableNoteByID(string id)
    {
        SetModelNoteActive(id, false, true);
    }

    /// <summary>
    /// Micro variants pass _microScreenNotes explicitly, because SetModelNoteActive defaults to the
    /// model registry.
    /// </summary>
    private void EnableNoteByIDMicro(string id)
    {
        SetModelNoteActive(id, true, true,_microScreenNotes);
    }
    private void DisableNoteByIDMicro(string id)
    {
        SetModelNoteActive(id, false, true, _microScreenNotes);
    }
    /// <summary>
    /// Hides model notes without unregistering them, so OpenModelNotes can bring them back.
    /// </summary>
    private void CacheModelNotes()
    {
        foreach (var dict in _attachedModelScreenNotes.Values)
        {
            foreach (var go in dict.Keys)
            {
                go.SetActive(false);
            }
        }
    }
    private void CacheActionNotes()
    {
    }
    private void CacheMicroNotes()
    {
        foreach (var dict in _microScreenNotes.Values)
        {
            foreach (var go in dict.Keys)
            {
                go.SetActive(false);
            }
        }
    }
    /// <summary>
    /// Reveals every model note and re-anchors it to its part, since the part objects may have
    /// changed while the notes were hidden.
    /// </summary>
    private void OpenModelNotes()
    {
        foreach (var dict in _attachedModelScreenNotes.Values)
        {
            foreach (var note in dict.Values)
            {
                note.gameObject.SetActive(true);
                note.AttachTransformToId();
            }
        }
    }
    private void OpenActionNotes()
    {
    }
    /// <summary>
    /// The logs only report whether any micro groups exist; after them, every micro note is
    /// revealed and reattached like in OpenModelNotes.
    /// </summary>
    private void OpenMicroNotes()
    {
        if (_microScreenNotes.Count > 0)
        {
            Tester.Log("IT IS HEREE " + _microScreenNotes.Keys.ToString(), "white");
        }
        else
        {
            Tester.Log("WHERE IZ", "white");
        }
        foreach (var dict in _microScreenNotes.Values)
        {
            foreach (var note in dict.Values)
            {
                note.gameObject.SetActive(true);
                note.AttachTransformToId();
            }
        }
    }
    /// <summary>
    /// Turns a selected transform into attachment data. Outside VR it reads the id from
    /// BonePartSelectableOnlyDemo or, failing that, BonemapSelect; in VR it reads BonePartDemo.
    /// Lookups are tried in order (spawned part, then sub-part, then microscopic part) and the
    /// first hit wins. It returns null when no component or id matches.
    /// </summary>
    private ScreenNoteAttachmentData GetScreenNoteAttachmentData(Transform transform)
    {
        ScreenNoteAttachmentData screenNoteAttachmentData;
        string id;
        Transform target;
        if (!AppManager.Instance._IsVR)
        {
            if (transform.GetComponent<BonePartSelectableOnlyDemo>())
            {
                id = transform.GetComponent<BonePartSelectableOnlyDemo>()._Id;
                if (AnatomyModuleManager.Instance.AnatomyDataManager._SpawnedParts.ContainsKey(id))
                {
                    screenNoteAttachmentData = new ScreenNoteAttachmentData
                    {
                        _PartId = id,
                        _Mode = ModelModes.Model,
                        _Transform = AnatomyModuleManager.Instance.AnatomyDataManager._SpawnedParts[id]._PartGameObject.transform
                    };
                    return screenNoteAttachmentData;
                }
                if (AnatomyModuleManager.Instance.AnatomyDataManager._SubPartInfos.ContainsKey(id))
                {
                    // A sub-part keeps its own id as _PartId but anchors to its parent part's
                    // transform; the parent id must be in _SpawnedParts, or the indexer throws
                    // KeyNotFoundException.
                    target = AnatomyModuleManager.Instance.AnatomyDataManager._SpawnedParts[AnatomyModuleManager.Instance.AnatomyDataManager._SubPartInfos[id]._ParentPartId]._PartGameObject.transform;
                    Tester.Log("set transform to parent", "white");
                    screenNoteAttachmentData = new ScreenNoteAttachmentData
                    {
                        _PartId = id,
                        _Mode = ModelModes.Model,
                        _Transform = target
                    };
                    return screenNoteAttachmentData;
                }
                if (AnatomyModuleManager.Instance.MicroscopicManager._SpawnedMicroscopicPartsObjects.ContainsKey(id))
                {
                    screenNoteAttachmentData = new ScreenNoteAttachmentData
                    {
                        _PartId = id,
                        _Mode = ModelModes.Micro,
                        _Transform = AnatomyModuleManager.Instance.MicroscopicManager._SpawnedMicroscopicPartsObjects[id].transform
                    };
                    return screenNoteAttachmentData;
                }
                Tester.Log("Failed to find dict", "white");
                return null;
            }
            // The bonemap path checks only spawned parts; sub-parts and microscopic parts are not
            // tried for it.
            if (transform.GetComponent<BonemapSelect>())
            {
                id = transform.GetComponent<BonemapSelect>()._PartID;
                if (AnatomyModuleManager.Instance.AnatomyDataManager._SpawnedParts.ContainsKey(id))
                {
                    screenNoteAttachmentData = new ScreenNoteAttachmentData
                    {
                        _PartId = id,
                        _Mode = ModelModes.Model,
                        _Transform = AnatomyModuleManager.Instance.AnatomyDataManager._SpawnedParts[id]._PartGameObject.transform
                    };
                    return screenNoteAttachmentData;
                }
                Tester.Log("Failed to find bonemap", "white");
                return null;
            }
            return null;
        }
        // The VR path assumes the transform has a BonePartDemo; without one, reading _Id throws.
        id = transform.GetComponent<BonePartDemo>()._Id;
        if (AnatomyModuleManager.Instance.AnatomyDataManager._SpawnedParts.ContainsKey(id))
        {
            screenNoteAttachmentData = new ScreenNoteAttachmentData
            {
                _PartId = id,
                _Mode = ModelModes.Model,
                _Transform = AnatomyModuleManager.Instance.AnatomyDataManager._SpawnedParts[id]._PartGameObject.transform
            };
            return screenNoteAttachmentData;
        }
        if (AnatomyModuleManager.Instance.AnatomyDataManager._SubPartInfos.ContainsKey(id))
        {
            target = AnatomyModuleManager.Instance.AnatomyDataManager._SpawnedParts[AnatomyModuleManager.Instance.AnatomyDataManager._SubPartInfos[id]._ParentPartId]._PartGameObject.transform;
            Tester.Log("set transform to parent", "white");
            screenNoteAttachmentData = new ScreenNoteAttachmentData
            {
                _PartId = id,
                _Mode = ModelModes.Model,
                _Transform = target
            };
            return screenNoteAttachmentData;
        }
        if (!AnatomyModuleManager.Instance.MicroscopicManager._SpawnedMicroscopicPartsObjects.ContainsKey(id))
        {
            Tester.Log("Failed to find dict", "white");
            return null;
        }
        screenNoteAttachmentData = new ScreenNoteAttachmentData
        {
            _PartId = id,
            _Mode = ModelModes.Micro,
            _Transform = AnatomyModuleManager.Instance.MicroscopicManager._SpawnedMicroscopicPartsObjects[id].transform
        };
        return screenNoteAttachmentData;
    }
    /// <summary>
    /// Maps a stored id and mode back to a live transform using the same lookups as
    /// GetScreenNoteAttachmentData. Model mode accepts a spawned part or a sub-part (via its parent
    /// part); Micro mode accepts only a spawned microscopic part. Any other mode returns null.
    /// </summary>
    private Transform GetAttachmentTransform(string id,ModelModes modelModes)
    {
        Transform target;
        switch (modelModes)
        {
            case ModelModes.Model:
                if (AnatomyModuleManager.Instance.AnatomyDataManager._SpawnedParts.ContainsKey(id))
                {
                    return AnatomyModuleManager.Instance.AnatomyDataManager._SpawnedParts[id]._PartGameObject.transform;
                }
                if (AnatomyModuleManager.Instance.AnatomyDataManager._SubPartInfos.ContainsKey(id))
                {
                    Tester.Log("set transform to parent", "white");
                    target = AnatomyModuleManager.Instance.AnatomyDataManager._SpawnedParts[AnatomyModuleManager.Instance.AnatomyDataManager._SubPartInfos[id]._ParentPartId]._PartGameObject.transform;
                    return target;
                }
                Tester.Log("Failed to find dict in model", "white");
                return null;
            case ModelModes.Micro:
                {
                    if (AnatomyModuleManager.Instance.MicroscopicManager._SpawnedMicroscopicPartsObjects.ContainsKey(id))
                    {
                        return AnatomyModuleManager.Instance.MicroscopicManager._SpawnedMicroscopicPartsObjects[id].transform;
                    }

                    // When the microscopic part is not spawned, every note grouped under that id
                    // is deactivated before null is returned; the log only fires for non-matching
                    // keys.
                    foreach (var itemID in _microScreenNotes.Keys)
                    {
                        if (id == itemID)
                        {
                            foreach (var item in _microScreenNotes[id])
                            {
                                item.Key.SetActive(false);
                            }
                        }
                        else
                        {
                            Tester.Log("Failed ID NOTE", "white");
                        }
                    }
                    Tester.Log("Failed to find micro", "white");
                    return null;
                }
                    
            default:
                Tester.Log("Failed to find dict", "white");
                return null;

        }     
    }

    /// <summary>
    /// parameters is positional: [0] drag area RectTransform, [1] Camera, [2] note prefab. A null
    /// array or wrong types throw before anything is set up. The registries created here must exist
    /// before any note method runs.
    /// </summary>
    public IEnumerator InitializeFeature(Action<ScreenNoteManager> actionOnSelf = null, Action onComplete = null, Action onSuccess = null, Action onError = null, object[] parameters = null)
    {

        _dragArea = (RectTransform) parameters[0];
        _mainCamera = (Camera)parameters[1];
        _screenNotePrefab = (GameObject) parameters[2];
        _screenNotes = new Dictionary<GameObject, ScreenNote>();
        _attachedModelScreenNotes = new Dictionary<string, Dictionary<GameObject, ScreenNote>>();
        _microScreenNotes = new Dictionary<string, Dictionary<GameObject, ScreenNote>>();
        var animManager = AnatomyModuleManager.Instance;       
        if (AppManager.Instance._IsDesktop || AppManager.Instance._IsTablet)
        {
            _ImageScreenNoteManager = new ImageScreenNoteManager();
            // The image manager's setup runs as a separate coroutine and is not awaited, so this
            // method can finish before that setup has completed.
            CoroutineInvoker.Instance.StartCoroutine(_ImageScreenNoteManager.Initialize(animManager.ModelUIManager._CanvasUIReferencesHolder._SimpleBrowserParent.gameObject, ModelUIManager.s_Instance._CanvasUIReferencesHolder._ImageToolFullScreenPanel));
        }

        #region Events Handling
        // These subscriptions are undone one by one in DestroyFeature; any handler added here
        // needs a matching removal there, or it stays attached to the managers.
        if (animManager.AnatomyDataManager != null)
        {
            animManager.AnatomyDataManager.OnModelModeSelected += OpenModelNotes;
            animManager.AnatomyDataManager.OnModelModeCached += CacheModelNotes;
            animManager.AnatomyDataManager.OnPartSpawned += EnableNoteByID;
            animManager.AnatomyDataManager.OnPartDespawned += DisableNoteByID;
        }
        if (animManager.AnatomyDataManager != null)
        {
            animManager.ActionsManager.OnActionModeSelected += OpenActionNotes;
            animManager.ActionsManager.OnActionModeCached += CacheActionNotes;
        }
        if (animManager.AnatomyDataManager != null)
        {
            animManager.MicroscopicManager.OnMicroModeSelected += OpenMicroNotes;
            animManager.MicroscopicManager.OnMicroModeCached += CacheMicroNotes;
            animManager.MicroscopicManager.OnMicroPartSpawned += EnableNoteByIDMicro;
            animManager.MicroscopicManager.OnMicroPartDespawned += DisableNoteByIDMicro;
        }
        #endregion
        yield return null;
    }
    /// <summary>
    /// CloseAllNotes runs first, while the registries and callbacks are still in place. The
    /// registries are then emptied but kept, and the event handlers are detached.
    /// </summary>
    public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        CloseAllNotes();
        _dragArea = null;
        _mainCamera = null;
        _screenNotePrefab = null;
        _screenNotes.Clear();
        if (AppManager.Instance._IsDesktop)
        {
            _ImageScreenNoteManager.Destroy();
            _ImageScreenNoteManager = null;
        }
        _attachedModelScreenNotes.Clear();

        _microScreenNotes.Clear();

        #region Events Handling
        var animManager = AnatomyModuleManager.Instance;
        if (animManager.AnatomyDataManager != null)
        {
            animManager.AnatomyDataManager.OnModelModeSelected -= OpenModelNotes;
            animManager.AnatomyDataManager.OnModelModeCached -= CacheModelNotes;
            animManager.AnatomyDataManager.OnPartSpawned -= EnableNoteByID;
            animManager.AnatomyDataManager.OnPartDespawned -= DisableNoteByID;
        }
        if (animManager.AnatomyDataManager != null)
        {
            animManager.ActionsManager.OnActionModeSelected -= OpenActionNotes;
            animManager.ActionsManager.OnActionModeCached -= CacheActionNotes;
        }
        if (animManager.AnatomyDataManager != null)
        {
            animManager.MicroscopicManager.OnMicroModeSelected -= OpenMicroNotes;
            animManager.MicroscopicManager.OnMicroModeCached -= CacheMicroNotes;
            animManager.MicroscopicManager.OnMicroPartSpawned -= EnableNoteByIDMicro;
            animManager.MicroscopicManager.OnMicroPartDespawned -= DisableNoteByIDMicro;
        }
        #endregion
        yield return null;
    }
}

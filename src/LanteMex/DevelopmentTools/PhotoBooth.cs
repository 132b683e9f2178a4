/*
 * Captures the current anatomy scene as a square transparent PNG, plus an XML snapshot of the
 * model pose, camera position and visible parts. Files are sorted by mode (regional, action,
 * microscopic) under the app's persistent data folder. Awake builds the folder tree and path
 * fields and wires the buttons and sliders. The export handlers read the current mode and ID from
 * AnatomyModuleManager, then call TakeTransparentScreenshot and the matching Save method with
 * paths sharing one base name. Update polls the manager each frame to fill the panel, and action
 * exports record a playback time that TestSpawnActionAndJumpToTime reads back.
 */
using LanteMex.Anatomy;
using LanteMex.Utilities;
using LanteMex.Utilities.Files;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using Path = System.IO.Path;

namespace LanteMex.DevelopmentTools
{
    /// <summary>
    /// Export panel for capturing precons. Awake subscribes to the buttons and sliders and writes
    /// to the value labels directly, so all of them must be assigned in the Inspector before it
    /// runs.
    /// </summary>
    public class PhotoBooth : MonoBehaviour
    {
        /// <summary>
        /// Used as both width and height in every screenshot call, so thumbnails are always square,
        /// e.g. 512x512.
        /// </summary>
        public int _ThumbnailSize = 512;

        /// <summary>
        /// The first saves under the ID of whatever is loaded. The second asks for a new name and
        /// only works in Regional mode, which is why Update shows it only there.
        /// </summary>
        public Button _ExportCurrentPrecon, _ExportNewPrecon;

        public Text _ModuleText;
        public Text _IDText;

        /// <summary>
        /// Update resizes this every frame to a square whose side is the canvas height, matching
        /// the square thumbnails.
        /// </summary>
        public RectTransform _PreviewImageRectTransform;
        public RectTransform _CanvasRectTransform;

        public GameObject _Panel;

        /// <summary>
        /// Each slider writes its value straight into a controller's _TempSensitivity, and the
        /// matching text shows it to three decimals.
        /// </summary>
        public Slider _ZoomSlider, _PanSlider;
        public Text _ZoomValue, _PanValue;

        #region Paths 
        /// <summary>
        /// Set at runtime in Awake from Application.persistentDataPath; every path below is built
        /// on it.
        /// </summary>
        private string ROOT_DIRECTORY;
        /// <summary>
        /// Together these form the layout
        /// Root/Precons/{Action|Microscopic|Regional}/{XML|Thumbnails}. The three mode names also
        /// serve as the module label shown in Update.
        /// </summary>
        private const string PRECON_DIRECTORY = "Precons";
        private const string ACTION_DIRECTORY = "Action";
        private const string MICRO_DIRECTORY = "Microscopic";
        private const string REGIONAL_DIRECTORY = "Regional";
        private const string XML_DIRECTORY = "XML";
        private const string THUMBNAIL_DIRECTORY = "Thumbnails";

        /// <summary>
        /// For one export, the XML and PNG go to sibling folders under the same base name, e.g.
        /// Regional/XML/Heart.xml and Regional/Thumbnails/Heart.png.
        /// </summary>
        private string _pathRegionalXML;
        private string _pathRegionalThumbnails;

        private string _pathActionXML;
        private string _pathActionThumbnails;

        private string _pathMicroXML;
        private string _pathMicroThumbnails;
        #endregion

        /// <summary>
        /// Holds action ID and time pairs, named ActionFrames under Precons/Action.
        /// SaveActionPreconXML keeps one entry per ID, and TestSpawnActionAndJumpToTime looks
        /// entries up by ID.
        /// </summary>
        private SimpleXmlList<ActionThumbnailTime> _actionsFramesXML;

        [Header("Test")]
        public string TestActionID = "A_0001";

        private void Awake()
        {
            // Must be assigned before any of the Path.Combine calls below.
            ROOT_DIRECTORY = Application.persistentDataPath;

            //precon-action
            if (!Directory.Exists(Path.Combine(ROOT_DIRECTORY, PRECON_DIRECTORY)))
            {
                // Runs on every launch; folders that already exist are left as they are, so
                // repeated starts are harmless.
                Directory.CreateDirectory(Path.Combine(ROOT_DIRECTORY, PRECON_DIRECTORY));
            }

            if (!Directory.Exists(Path.Combine(ROOT_DIRECTORY, PRECON_DIRECTORY, ACTION_DIRECTORY)))
            {
                Directory.CreateDirectory(Path.Combine(ROOT_DIRECTORY, PRECON_DIRECTORY, ACTION_DIRECTORY));
            }

            if (!Directory.Exists(Path.Combine(ROOT_DIRECTORY, PRECON_DIRECTORY, ACTION_DIRECTORY, XML_DIRECTORY)))
            {
                Directory.CreateDirectory(Path.Combine(ROOT_DIRECTORY, PRECON_DIRECTORY, ACTION_DIRECTORY, XML_DIRECTORY));
            }

            if (!Directory.Exists(Path.Combine(ROOT_DIRECTORY, PRECON_DIRECTORY, ACTION_DIRECTORY, THUMBNAIL_DIRECTORY)))
            {
                Directory.CreateDirectory(Path.Combine(ROOT_DIRECTORY, PRECON_DIRECTORY, ACTION_DIRECTORY, THUMBNAIL_DIRECTORY));
            }

            //precon-microscopic
            if (!Directory.Exists(Path.Combine(ROOT_DIRECTORY, PRECON_DIRECTORY, MICRO_DIRECTORY)))
            {
                Directory.CreateDirectory(Path.Combine(ROOT_DIRECTORY, PRECON_DIRECTORY, MICRO_DIRECTORY));
            }

            if (!Directory.Exists(Path.Combine(ROOT_DIRECTORY, PRECON_DIRECTORY, MICRO_DIRECTORY, XML_DIRECTORY)))
            {
                Directory.CreateDirectory(Path.Combine(ROOT_DIRECTORY, PRECON_DIRECTORY, MICRO_DIRECTORY, XML_DIRECTORY));
            }

            if (!Directory.Exists(Path.Combine(ROOT_DIRECTORY, PRECON_DIRECTORY, MICRO_DIRECTORY, THUMBNAIL_DIRECTORY)))
            {
                Directory.CreateDirectory(Path.Combine(ROOT_DIRECTORY, PRECON_DIRECTORY, MICRO_DIRECTORY, THUMBNAIL_DIRECTORY));
            }

            //precon-regional
            if (!Directory.Exists(Path.Combine(ROOT_DIRECTORY, PRECON_DIRECTORY, REGIONAL_DIRECTORY)))
            {
                Directory.CreateDirectory(Path.Combine(ROOT_DIRECTORY, PRECON_DIRECTORY, REGIONAL_DIRECTORY));
            }

            if (!Directory.Exists(Path.Combine(ROOT_DIRECTORY, PRECON_DIRECTORY, REGIONAL_DIRECTORY, XML_DIRECTORY)))
            {
                Directory.CreateDirectory(Path.Combine(ROOT_DIRECTORY, PRECON_DIRECTORY, REGIONAL_DIRECTORY, XML_DIRECTORY));
            }

            if (!Directory.Exists(Path.Combine(ROOT_DIRECTORY, PRECON_DIRECTORY, REGIONAL_DIRECTORY, THUMBNAIL_DIRECTORY)))
            {
                Directory.CreateDirectory(Path.Combine(ROOT_DIRECTORY, PRECON_DIRECTORY, REGIONAL_DIRECTORY, THUMBNAIL_DIRECTORY));
            }

            // Computed once after the folders exist, so the export methods can write without
            // checking directories.
            _pathRegionalXML = Path.Combine(ROOT_DIRECTORY, PRECON_DIRECTORY, REGIONAL_DIRECTORY, XML_DIRECTORY);
            _pathRegionalThumbnails = Path.Combine(ROOT_DIRECTORY, PRECON_DIRECTORY, REGIONAL_DIRECTORY, THUMBNAIL_DIRECTORY);

            _pathActionXML = Path.Combine(ROOT_DIRECTORY, PRECON_DIRECTORY, ACTION_DIRECTORY, XML_DIRECTORY);
            _pathActionThumbnails = Path.Combine(ROOT_DIRECTORY, PRECON_DIRECTORY, ACTION_DIRECTORY, THUMBNAIL_DIRECTORY);

            _pathMicroXML = Path.Combine(ROOT_DIRECTORY, PRECON_DIRECTORY, MICRO_DIRECTORY, XML_DIRECTORY);
            _pathMicroThumbnails = Path.Combine(ROOT_DIRECTORY, PRECON_DIRECTORY, MICRO_DIRECTORY, THUMBNAIL_DIRECTORY);

            _ExportCurrentPrecon.onClick.AddListener(CreateFilesForCurrentPrecon);
            _ExportNewPrecon.onClick.AddListener(CreateFilesForNewPrecon);

            // The labels start at "1" whatever the sliders' initial values are; they only change
            // once a slider moves.
            _ZoomValue.text = "1";
            _PanValue.text = "1";

            _ZoomSlider.onValueChanged.AddListener(value =>
            {
                // With no zoom controller spawned yet, moving the slider changes nothing, not even
                // the label.
                if (PcZoomController.s_Instance != null)
                {
                    PcZoomController.s_Instance._TempSensitivity = value;
                    _ZoomValue.text = value.ToString("0.000");
                }
            });

            _PanSlider.onValueChanged.AddListener(value =>
            {
                // Same guard as the zoom slider, but for the pan controller.
                if (ModelTransformInteractionControllerPC.s_Instance != null)
                {
                    ModelTransformInteractionControllerPC.s_Instance._TempSensitivity = value;
                    _PanValue.text = value.ToString("0.000");
                }
            });


            // Created last, after Precons/Action is known to exist.
            _actionsFramesXML = new SimpleXmlList<ActionThumbnailTime>("ActionFrames", Path.Combine(ROOT_DIRECTORY, PRECON_DIRECTORY, ACTION_DIRECTORY));
        }

        /// <summary>
        /// Exports the thumbnail and XML for what is currently loaded, naming both files after the
        /// loaded ID. A missing ID shows a dialog and writes nothing. Any exception, whether from a
        /// manager not yet created or from a file write, is reported with the same "not
        /// initialised" message.
        /// </summary>
        private void CreateFilesForCurrentPrecon()
        {
            try
            {
                if (AnatomyModuleManager.Instance.ModelMode == ModelModes.Regional)
                {
                    if (!string.IsNullOrEmpty(AnatomyModuleManager.Instance.RegionalManager._CurrentTextAssetName))
                    {
                        // The screenshot comes first; if it throws, control jumps to the catch and
                        // the XML is not written.
                        TakeTransparentScreenshot(Camera.main, _ThumbnailSize, _ThumbnailSize, Path.Combine(_pathRegionalThumbnails, AnatomyModuleManager.Instance.RegionalManager._CurrentTextAssetName + ".png"));
                        SaveRegionalPreconXML(Path.Combine(_pathRegionalXML, AnatomyModuleManager.Instance.RegionalManager._CurrentTextAssetName + ".xml"));
                    }
                    else
                    {
                        DialogueUIManager.Instance.OpenOkDialogue("Invalid regional");
                        return;
                    }
                }
                else if (AnatomyModuleManager.Instance.ModelMode == ModelModes.Action)
                {
                    if (!string.IsNullOrEmpty(AnatomyModuleManager.Instance.ActionsManager._CachedActionId))
                    {
                        // In Action mode the cached action ID names both files, and
                        // SaveActionPreconXML also records the current playback time for that ID.
                        TakeTransparentScreenshot(Camera.main, _ThumbnailSize, _ThumbnailSize, Path.Combine(_pathActionThumbnails, AnatomyModuleManager.Instance.ActionsManager._CachedActionId + ".png"));
                        SaveActionPreconXML(Path.Combine(_pathActionXML, AnatomyModuleManager.Instance.ActionsManager._CachedActionId + ".xml"));
                    }
                    else
                    {
                        DialogueUIManager.Instance.OpenOkDialogue("Invalid action");
                        return;
                    }
                }
                else if (AnatomyModuleManager.Instance.ModelMode == ModelModes.Micro)
                {
                    if (!string.IsNullOrEmpty(AnatomyModuleManager.Instance.MicroscopicManager.CachedMicroscopicId))
                    {
                        TakeTransparentScreenshot(Camera.main, _ThumbnailSize, _ThumbnailSize, Path.Combine(_pathMicroThumbnails, AnatomyModuleManager.Instance.MicroscopicManager.CachedMicroscopicId + ".png"));
                        var originalCode = AnatomyModuleManager.Instance.MicroscopicManager.CachedMicroscopicId;
                        bool dissect = false;
                        // These two microscopic IDs are saved with Dissect set to true; every
                        // other ID gets false.
                        if (originalCode == "MI07001000" || originalCode == "MI14002000")
                        {
                            dissect = true;
                        }
                        SaveMicroThumbnail(Path.Combine(_pathMicroXML, AnatomyModuleManager.Instance.MicroscopicManager.CachedMicroscopicId + ".xml"), dissect);
                    }
                    else
                    {
                        DialogueUIManager.Instance.OpenOkDialogue("Invalid micro");
                        return;
                    }
                }
                else
                {
                    // Any other mode reaches here and nothing is written.
                    DialogueUIManager.Instance.OpenOkDialogue("Invalid anatomy mode");
                }
            }
            catch
            {
                DialogueUIManager.Instance.OpenOkDialogue("Anatomy module not initialised yet");
            }
        }

        /// <summary>
        /// New precons can only be made in Regional mode. The typed name becomes the base of both
        /// file names, e.g. "Arm" gives Thumbnails/Arm.png and XML/Arm.xml, and an existing pair
        /// with that name is overwritten.
        /// </summary>
        private void CreateFilesForNewPrecon()
        {
            try
            {
                if (AnatomyModuleManager.Instance.ModelMode == ModelModes.Regional)
                {
                    // With nothing spawned there would be no parts to record, so the export is
                    // refused.
                    if (AnatomyModuleManager.Instance.AnatomyDataManager._SpawnedParts.Count == 0)
                    {
                        DialogueUIManager.Instance.OpenOkDialogue("No parts selected");
                    }
                    else
                    {
                        DialogueUIManager.Instance.OpenUserInputDialogue("Enter precon name", name =>
                        {
                            // Runs when the dialog hands back the entered name; from here on it
                            // uses the same screenshot-then-XML order as the current-precon
                            // export.
                            TakeTransparentScreenshot(Camera.main, _ThumbnailSize, _ThumbnailSize, Path.Combine(_pathRegionalThumbnails, name + ".png"));
                            SaveRegionalPreconXML(Path.Combine(_pathRegionalXML, name + ".xml"));
                        });
                    }
                }
                else
                {
                    DialogueUIManager.Instance.OpenOkDialogue("Invalid anatomy mode");
                }
            }
            catch
            {
                DialogueUIManager.Instance.OpenOkDialogue("Anatomy module not initialised yet");
            }
        }

        /// <summary>
        /// Callable from the component's context menu in the Inspector to check a saved frame time
        /// for TestActionID.
        /// </summary>
        [ContextMenu("TestSpawnActionAndJumpToTime ")]
        public void TestSpawnActionAndJumpToTime()
        {
            string id = TestActionID;

            // A failure to look up or enable the action ends in the catch, which logs the ID as
            // missing.
            try
            {
                AnatomyModuleManager.Instance.ActionsManager.EnableAction(AnatomyModuleManager.Instance.ActionsManager.ActionXmlFiles[id], null, () =>
                {
                    // Runs from EnableAction's completion callback. The first entry with a
                    // matching ID wins; with no match, the action stays wherever EnableAction left
                    // it.
                    foreach (ActionThumbnailTime cachedTime in _actionsFramesXML._List)
                    {
                        if (cachedTime._ActionID == id)
                        {
                            AnatomyModuleManager.Instance.ActionsManager.SetToTime(cachedTime._Time);
                            Tester.Log(cachedTime._ActionID + " time is " + cachedTime._Time, "white");
                            break;
                        }
                    }
                });

            }
            catch
            {
                Tester.Error(id + " missing");
            }
        }

        /// <summary>
        /// Each frame this shows the panel and preview first, then fills the labels for the current
        /// mode. If anything throws, e.g. the manager does not exist yet, the catch clears the
        /// labels and hides the panel and preview. The panel therefore reappears by itself once the
        /// lookups succeed.
        /// </summary>
        private void Update()
        {
            try
            {
                _Panel.SetActive(true);
                _PreviewImageRectTransform.gameObject.SetActive(true);
                // For a 1920x1080 canvas, this gives a 1080x1080 preview.
                _PreviewImageRectTransform.sizeDelta = new Vector2(_CanvasRectTransform.sizeDelta.y, _CanvasRectTransform.sizeDelta.y);
                // Hidden by default every frame and re-shown below only in Regional mode, matching
                // what CreateFilesForNewPrecon accepts.
                _ExportNewPrecon.gameObject.SetActive(false);

                if (AnatomyModuleManager.Instance.ModelMode == ModelModes.Regional)
                {
                    _ModuleText.text = REGIONAL_DIRECTORY;
                    _IDText.text = AnatomyModuleManager.Instance.RegionalManager._CurrentTextAssetName;

                    _ExportNewPrecon.gameObject.SetActive(true);
                }
                else if (AnatomyModuleManager.Instance.ModelMode == ModelModes.Action)
                {
                    _ModuleText.text = ACTION_DIRECTORY;
                    _IDText.text = AnatomyModuleManager.Instance.ActionsManager._CachedActionId;
                }
                else if (AnatomyModuleManager.Instance.ModelMode == ModelModes.Micro)
                {
                    _ModuleText.text = MICRO_DIRECTORY;
                    _IDText.text = AnatomyModuleManager.Instance.MicroscopicManager.CachedMicroscopicId;
                }
                else
                {
                    _ModuleText.text = "";
                    _IDText.text = "";
                }
            }
            catch
            {
                _ModuleText.text = "";
                _IDText.text = "";
                _Panel.SetActive(false);
                _PreviewImageRectTransform.gameObject.SetActive(false);
            }

        }

        /// <summary>
        /// Renders cam once into a temporary ARGB32 render texture cleared to Color.clear, so
        /// pixels with no geometry keep zero alpha in the PNG. The camera must carry
        /// UniversalAdditionalCameraData, since that component is used without a check. The finally
        /// block restores the target texture, clear flags and active render texture and frees the
        /// temporaries even if rendering or writing throws. The toast is skipped in that case.
        /// </summary>
        public void TakeTransparentScreenshot(Camera cam, int width, int height, string savePath)
        {
            // 保存相机当前设置
            var urpCameraData = cam.GetComponent<UniversalAdditionalCameraData>();
            RenderTexture savedTarget = cam.targetTexture;
            CameraClearFlags savedClearFlags = cam.clearFlags;
            // Saved before RenderTexture.active is reassigned, so the caller's active target is
            // put back in finally.
            RenderTexture savedRT = RenderTexture.active;

            // 创建 ARGB32 Texture2D
            Texture2D screenshot = new Texture2D(width, height, TextureFormat.ARGB32, false);

            // 创建 ARGB32 RenderTexture
            RenderTexture rt = RenderTexture.GetTemporary(width, height, 24, RenderTextureFormat.ARGB32);
            // ReadPixels copies from the active render texture; this rect covers all of rt, so the
            // whole render fills the texture.
            Rect rect = new Rect(0, 0, width, height);
            try
            {

            // 设置相机渲染到 RenderTexture
            RenderTexture.active = rt;
            // Pointing the camera at rt makes Render draw off-screen instead of to the display.
            cam.targetTexture = rt;
            cam.clearFlags = CameraClearFlags.SolidColor;
            cam.backgroundColor = Color.clear;
            urpCameraData.renderPostProcessing = false;

            // 渲染
            cam.Render();

            // 读取像素
            screenshot.ReadPixels(rect, 0, 0);
            screenshot.Apply();

            // 编码并保存
            byte[] bytes = screenshot.EncodeToPNG();
            // Overwrites any existing file at savePath.
            File.WriteAllBytes(savePath, bytes);
            }
            finally
            {

            // 恢复相机和渲染状态
            cam.clearFlags = savedClearFlags;
            cam.targetTexture = savedTarget;
            RenderTexture.active = savedRT;
            RenderTexture.ReleaseTemporary(rt);
            // The Texture2D was created here, so it is destroyed here.
            Destroy(screenshot);
            }
            ToastMessageUIManager.Instance.ShowToastMessage("Saved at: " + savePath);
        }

        /// <summary>
        /// Each spawned part is stored as "key,fade", e.g. key P12 with fade 0.5 becomes "P12,0.5".
        /// The pose is the model holder's local position and rotation, and the camera position is
        /// the player controller's local position.
        /// </summary>
        public void SaveRegionalPreconXML(string savePath)
        {
            List<string> parts = new List<string>();
            foreach (var spawn_part in AnatomyModuleManager.Instance.AnatomyDataManager._SpawnedParts)
            {
                parts.Add(spawn_part.Key + "," + spawn_part.Value._Fade);
            }

            XmlSerializer serializer = new XmlSerializer(typeof(Precon));

            Precon status = new Precon { ModelPosition = AnatomyModuleManager.Instance._ModelHolder.transform.localPosition, ModelRotation = AnatomyModuleManager.Instance._ModelHolder.transform.localRotation, CameraPosition = AnatomyModuleManager.Instance._PlayerController.transform.localPosition, Parts = parts };
            // FileMode.Create truncates an existing file, so re-exporting the same name replaces
            // it.
            using (FileStream fs = File.Open(savePath, FileMode.Create))
            {
                serializer.Serialize(fs, status);
            }
        }

        public void SaveActionPreconXML(string savePath)
        {
            Tester.Log(AnatomyModuleManager.Instance.ActionsManager.GetActionTime());

            // Finds the first entry for the current action so it can be replaced rather than
            // duplicated.
            ActionThumbnailTime cache = null;
            foreach (ActionThumbnailTime element in _actionsFramesXML._List)
            {
                if (element._ActionID == AnatomyModuleManager.Instance.ActionsManager._CachedActionId)
                {
                    cache = element;
                    break;
                }
            }

            if (cache != null)
            {
                _actionsFramesXML.RemoveElement(cache);
            }

            // The new entry records the action time as it is at save time.
            cache = new ActionThumbnailTime()
            {
                _ActionID = AnatomyModuleManager.Instance.ActionsManager._CachedActionId,
                _Time = AnatomyModuleManager.Instance.ActionsManager.GetActionTime()
            };
            _actionsFramesXML.AddElement(cache);

            List<string> parts = new List<string>();
            // Only the part keys are stored here, with no fade value, unlike the regional
            // "key,fade" format.
            foreach (var spawn_part in AnatomyModuleManager.Instance.ActionsManager._SpawnedActionPartsGameObjects.Keys)
            {
                parts.Add(spawn_part);
            }

            XmlSerializer serializer = new XmlSerializer(typeof(Precon));

            Precon status = new Precon { ModelPosition = AnatomyModuleManager.Instance._ModelHolder.transform.localPosition, ModelRotation = AnatomyModuleManager.Instance._ModelHolder.transform.localRotation, CameraPosition = AnatomyModuleManager.Instance._PlayerController.transform.localPosition, Parts = parts };
            using (FileStream fs = File.Open(savePath, FileMode.Create))
            {
                serializer.Serialize(fs, status);
            }
        }

        /// <summary>
        /// Writes the same pose fields as a precon plus Dissect; Parts is never assigned here.
        /// </summary>
        public void SaveMicroThumbnail(string savePath, bool dissect = false)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(Micro));
            Micro status = new Micro { ModelPosition = AnatomyModuleManager.Instance._ModelHolder.transform.localPosition, ModelRotation = AnatomyModuleManager.Instance._ModelHolder.transform.localRotation, CameraPosition = AnatomyModuleManager.Instance._PlayerController.transform.localPosition, Dissect = dissect };
            using (FileStream fs = File.Open(savePath, FileMode.Create))
            {
                serializer.Serialize(fs, status);
            }
        }
    }

    /// <summary>
    /// Precon and Micro both use the XML root name Status, so the two formats differ only in their
    /// child elements.
    /// </summary>
    [Serializable]
    [XmlRoot("Status")]
    public class Precon
    {
        public Vector3 ModelPosition;
        public Quaternion ModelRotation;
        public Vector3 CameraPosition;
        public List<string> Parts;

        /// <summary>
        /// Parses textAsset.text and copies the fields onto this instance instead of returning a
        /// new object. If Deserialize throws on malformed XML, the fields are left as they were.
        /// </summary>
        public void LoadXMLFromTextAsset(TextAsset textAsset)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(Precon));

            using (StringReader textReader = new StringReader(textAsset.text))
            {
                // Deserialize from the StringReader
                Precon result = (Precon)serializer.Deserialize(textReader);

                // Copy the deserialized values to this instance
                ModelPosition = result.ModelPosition;
                ModelRotation = result.ModelRotation;
                CameraPosition = result.CameraPosition;
                Parts = result.Parts;
            }
        }
    }

    /// <summary>
    /// Shape written by SaveMicroThumbnail; its pose fields match Precon's.
    /// </summary>
    [Serializable]
    [XmlRoot("Status")]
    public class Micro
    {
        public Vector3 ModelPosition;
        public Quaternion ModelRotation;
        public Vector3 CameraPosition;
        public bool Dissect;
        public List<string> Parts;

        /// <summary>
        /// Works like Precon.LoadXMLFromTextAsset, also copying Dissect; as there, a parse failure
        /// leaves the current fields untouched.
        /// </summary>
        public void LoadXMLFromTextAsset(TextAsset textAsset)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(Micro));

            using (StringReader textReader = new StringReader(textAsset.text))
            {
                // Deserialize from the StringReader
                Micro result = (Micro)serializer.Deserialize(textReader);

                // Copy the deserialized values to this instance
                ModelPosition = result.ModelPosition;
                Dissect = result.Dissect;
                ModelRotation = result.ModelRotation;
                CameraPosition = result.CameraPosition;
                Parts = result.Parts;
            }
        }
    }
}

/*
 * Builds and wires the share panel's hash-entry UI: a download button, a paste button, a title
 * label, a close button and a hash input field. InitializeFeature reads the panel and its closing
 * toggle from the parameters array, then builds the controls. In the Dicom module it also picks up
 * the share manager, the DICOM library and scene UI objects, and the info holder. Each control's
 * info object is added to _ShareHashColoredElements from its creation callback. Two private
 * handlers react to a received asset file: on a name clash with an already loaded preset or scene,
 * they ask before deleting the old UI entries. They then close the panel and either warn about the
 * volume renderer (presets) or load the scene file (scenes).
 */
using LanteMex.Scheduling.Coroutines;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityVolumeRendering;

namespace LanteMex.Utilities.Web
{
    /// <summary>
    /// Implements IFeature&lt;ShareHashUIManager&gt;, so it is driven through the InitializeFeature
    /// and DestroyFeature coroutines.
    /// </summary>
    public class ShareHashUIManager : IFeature<ShareHashUIManager>
    {
        /// <summary>
        /// Latest text from the hash input field, overwritten on every change by the handler
        /// registered in SetupUI.
        /// </summary>
        private string _hashToDownload;
        /// <summary>
        /// Assigned only inside the input field's creation callback; this is why the paste handler
        /// checks it for null first.
        /// </summary>
        private InputField _UniqueHashInput;
        /// <summary>
        /// Set only in the Dicom branch of InitializeFeature. Both DICOM handlers read its
        /// _DICOMScenesManager, so they rely on that branch having run.
        /// </summary>
        private ShareHashManager _shareHashManager;
        private SharePanel _sharePanel;
        /// <summary>
        /// Captured from the download button's creation callback. The input field's change handler
        /// makes it interactable only while the hash is non-empty.
        /// </summary>
        private Button _downloadButton;
        private Toggle _sharePanelToggleToClose;
        /// <summary>
        /// Receives the info object of every control SetupUI creates, added from each control's
        /// creation callback.
        /// </summary>
        public List<UIInfoBase> _ShareHashColoredElements = new List<UIInfoBase>();
        private Action<string> DownloadFile;
        /// <summary>
        /// These three are filled only in the Dicom module. The first two come from parameters[2]
        /// and parameters[3]; the info holder comes from DICOMModuleManager.
        /// </summary>
        DICOMLibraryUIManager _DICOMLibraryUIManager;
        DICOMScenesUIListeners _DICOMScenesUIManager;
        DICOMInfoHolder _DICOMInfoHolder;

        /// <summary>
        /// Setup Dicom ui.
        /// </summary>
        private void SetupDICOMShareHashUI()
        {

        }

        public IEnumerator InitializeFeature(Action<ShareHashUIManager> actionOnSelf = null, Action onComplete = null, Action onSuccess = null, Action onError = null, object[] parameters = null)
        {
            // Expects parameters[0] to be the SharePanel and parameters[1] the Toggle that closes
            // it. Despite its null default, the array is required: a null array throws here, and
            // so does a wrongly typed entry.
            _sharePanel = (SharePanel)parameters[0];
            _sharePanelToggleToClose = (Toggle)parameters[1];
            // SetupUI reads _sharePanel's rects and the close toggle, so both assignments above
            // must come before this call.
            SetupUI();

            // Only this branch reads parameters[2] and parameters[3], so other modules can pass a
            // two-element array.
            if (AppManager.Instance._AppModule == AppModule.Dicom)
            {
                _shareHashManager = DICOMModuleManager.Instance.ShareHashManager;
                _DICOMLibraryUIManager = (DICOMLibraryUIManager)parameters[2];
                _DICOMScenesUIManager = (DICOMScenesUIListeners)parameters[3];
                _DICOMInfoHolder = DICOMModuleManager.Instance.DICOMInfoHolder;
                SetupDICOMShareHashUI();
            }

            // All setup above runs synchronously; the coroutine then yields once and ends.
            yield return null;
        }

        private void HandleDICOMPresetUI(AssetFile assetFile)
        {
            // Loaded presets are keyed by asset name, so an incoming file with an existing name
            // triggers the replace prompt.
            if (_shareHashManager._DICOMScenesManager._LoadedPresetButtons.ContainsKey(assetFile._Name))
            {
                // Closes any loading screen before the MM0303 yes/no dialogue opens, passing the
                // asset name and the "#name#" token to it.
                LoadingUIManager.Instance.CloseLoadingScreen();
                DialogueUIManager.Instance.OpenYesNoDialogue("MM0303",
                                    () =>
                                    {
                                        // Yes branch: shows the MM0341 loading screen and deletes
                                        // the existing preset UI files. It then turns the close
                                        // toggle off and closes the loading screen. Finally it
                                        // opens the MM0359 ok dialogue if the volume's
                                        // MeshRenderer is disabled.
                                        LoadingUIManager.Instance.OpenLoadingScreen(false, "", Languages.LanguagesController.Instance.ReturnTranslationofId("MM0341"));
                                        _DICOMScenesUIManager.DeletePresetsUIFiles(assetFile._Name);
                                        _sharePanelToggleToClose.isOn = false;
                                        string datasetPath = Path.Combine(AppManager.Instance._UserPath, DICOMConstants.LOCAL_PRESETS_LIBRARY, assetFile._Name);
                                        LoadingUIManager.Instance.CloseLoadingScreen();
                                        if (!_DICOMInfoHolder._Volume.GetComponent<MeshRenderer>().enabled)
                                        {
                                            DialogueUIManager.Instance.OpenOkDialogue("MM0359");
                                        }
                                    },
                                    () =>
                                    {
                                        // No branch only closes the loading screen, leaving the
                                        // existing preset and the panel as they are.
                                        LoadingUIManager.Instance.CloseLoadingScreen();
                                    },
                                    null,
                                    null,
                                    assetFile._Name, "#name#", assetFile._Name);
            }
            else
            {
                // No clash: performs the same steps as the yes branch, apart from the deletion and
                // its loading screen.
                _sharePanelToggleToClose.isOn = false;
                string datasetPath = Path.Combine(AppManager.Instance._UserPath, DICOMConstants.LOCAL_PRESETS_LIBRARY, assetFile._Name);
                LoadingUIManager.Instance.CloseLoadingScreen();
                if (!_DICOMInfoHolder._Volume.GetComponent<MeshRenderer>().enabled)
                {
                    DialogueUIManager.Instance.OpenOkDialogue("MM0359");
                }
            }
        }

        private void HandleDICOMSceneUI(AssetFile assetFile)
        {
            // Same clash check as for presets, but against loaded scene buttons and the scenes
            // library folder.
            if (_shareHashManager._DICOMScenesManager._LoadedSceneButtons.ContainsKey(assetFile._Name))
            {
                LoadingUIManager.Instance.CloseLoadingScreen();
                DialogueUIManager.Instance.OpenYesNoDialogue("MM0303",
                                    () =>
                                    {
                                        LoadingUIManager.Instance.OpenLoadingScreen(false, "", Languages.LanguagesController.Instance.ReturnTranslationofId("MM0341"));
                                        _DICOMScenesUIManager.DeleteScenesUIFiles(assetFile._Name);
                                        _sharePanelToggleToClose.isOn = false;
                                        string datasetPath = Path.Combine(AppManager.Instance._UserPath, DICOMConstants.LOCAL_SCENES_LIBRARY, assetFile._Name);
                                        // Reads the sidecar "<datasetPath>.metadata" file as JSON;
                                        // File.ReadAllText throws if that file is missing,
                                        // stopping the handler before the scene loads.
                                        VolumeDatasetMetaData loadedMetaData = JsonUtility.FromJson<VolumeDatasetMetaData>(File.ReadAllText(datasetPath + ".metadata"));
                                        LoadingUIManager.Instance.CloseLoadingScreen();
                                        // Swaps the MM0341 loading screen for MM0340 before
                                        // loading; this second screen is not closed within this
                                        // method.
                                        LoadingUIManager.Instance.OpenLoadingScreen(false, "", Languages.LanguagesController.Instance.ReturnTranslationofId("MM0340"));
                                        // Loads by file name only. For an asset named "Knee",
                                        // datasetPath ends in the scenes library folder plus
                                        // "Knee", so LoadSceneFile receives "Knee".
                                        _shareHashManager._DICOMScenesManager.LoadSceneFile(Path.GetFileName(datasetPath), null);
                                    },
                                    () =>
                                    {
                                        LoadingUIManager.Instance.CloseLoadingScreen();
                                    },
                                    null,
                                    null,
                                    assetFile._Name, "#name#", assetFile._Name);
            }
            else
            {
                // No clash: closes the panel, reads the metadata and loads the scene exactly as
                // the yes branch does, without deleting anything first.
                _sharePanelToggleToClose.isOn = false;
                string datasetPath = Path.Combine(AppManager.Instance._UserPath, DICOMConstants.LOCAL_SCENES_LIBRARY, assetFile._Name);
                VolumeDatasetMetaData loadedMetaData = JsonUtility.FromJson<VolumeDatasetMetaData>(File.ReadAllText(datasetPath + ".metadata"));
                LoadingUIManager.Instance.CloseLoadingScreen();
                LoadingUIManager.Instance.OpenLoadingScreen(false, "", Languages.LanguagesController.Instance.ReturnTranslationofId("MM0340"));
                _shareHashManager._DICOMScenesManager.LoadSceneFile(Path.GetFileName(datasetPath), null);
            }
        }

        /// <summary>
        /// Setup UI.
        /// </summary>
        private void SetupUI()
        {
            // Each control is created from a prefab in AppManager's UI data and parented to the
            // parent of its target rect in the share panel, with that rect also passed in. The
            // last argument is a callback receiving the created item's info.
            AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab,
                                                        _sharePanel._DownloadButtonRect.parent,
                                                        "I0132",//"Download",
                                                        "", ItemStatus.Active,
                                                        delegate ()
                                                        {
                                                        },
                                                        _sharePanel._DownloadButtonRect,
                                                        (buttonInfo) =>
                                                        {
                                                            // Stores the Button so the input field's change
                                                            // handler can toggle its interactable state.
                                                            _downloadButton = buttonInfo._Button;
                                                            _ShareHashColoredElements.Add(buttonInfo);
                                                        });
            AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab,
                                                       _sharePanel._PasteButtonRect.parent,
                                                       "I0050",//"Paste",
                                                       "Paste", ItemStatus.Active,
                                                       delegate ()
                                                       {
                                                           // Copies the system clipboard
                                                           // (GUIUtility.systemCopyBuffer) into the hash field,
                                                           // but only once the field's creation callback has
                                                           // stored it.
                                                           if (_UniqueHashInput != null)
                                                           {
                                                               _UniqueHashInput.text = GUIUtility.systemCopyBuffer;
                                                           }
                                                       },
                                                       _sharePanel._PasteButtonRect,
                                                       (buttonInfo) =>
                                                       {
                                                           _ShareHashColoredElements.Add(buttonInfo);
                                                       });
            // Title label using the header text settings from the app's UI data.
            AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab,
                                                                  _sharePanel._WindowTitleRect.parent,
                                                                  "Unique Hash ",
                                                                  AppManager.Instance._UIData._HeaderTextSettings,
                                                                  _sharePanel._WindowTitleRect,
                                                                  "Unique Hash ", (textInfo) =>
                                                                  {
                                                                      _ShareHashColoredElements.Add(textInfo);
                                                                  });
            AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab,
                                                           _sharePanel._CloseShareButtonPosition.parent,
                                                           "I0120",
                                                           "", ItemStatus.Active,
                                                           delegate ()
                                                           {
                                                               // Closing works by turning the toggle passed in as
                                                               // parameters[1] off.
                                                               _sharePanelToggleToClose.isOn = false;
                                                           },
                                                           _sharePanel._CloseShareButtonPosition,
                                                           (buttonInfo) => { _ShareHashColoredElements.Add(buttonInfo); });
            AppUIManager.Instance.CreateInputfieldItem(AppManager.Instance._UIData._InputfieldPrefab,
                                                   _sharePanel._HashInputfieldRect.parent,
                                                   "Enter Hash",
                                                   delegate (string text)
                                                   {
                                                       // Keeps the typed hash for later use and gates the
                                                       // download button on it.
                                                       _hashToDownload = text;
                                                       // For example, clearing the field gives "" and
                                                       // disables download, while typing "ab12" enables it
                                                       // again.
                                                       if (string.IsNullOrEmpty(_hashToDownload))
                                                       {
                                                           _downloadButton.interactable = false;
                                                       }
                                                       else
                                                       {
                                                           _downloadButton.interactable = true;
                                                       }
                                                   },
                                                   _sharePanel._HashInputfieldRect,
                                                   (inputfieldinfo) =>
                                                   {
                                                       _UniqueHashInput = inputfieldinfo._InputField;
                                                       _ShareHashColoredElements.Add(inputfieldinfo);
                                                   });
        }

        /// <summary>
        /// Destroy feature.
        /// </summary>
        /// <param name="onComplete"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onError"></param>
        /// <returns></returns>
        public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            // Yields once and ends; no teardown of the created controls happens here.
            yield return null;
        }
    }
}

/*
 * Places labelled marker pins under a holder Transform, lets users hover, select and edit their
 * text through XR interactables, and saves and restores them as JSON. InitializeFeature must run
 * first: it sets the prefab, holder, color and the PinData whose _PinsAccessor links each live
 * PinBehaviour to its PinInfo. PlaceTool and LoadTool both pass new pins through
 * InitializeToolInstance, which colors them, registers them and hooks their events, and
 * SerializeToolData rebuilds the saved pin list from that map. In VR, loading events toggle pin
 * interaction, and DestroyFeature removes those handlers before clearing everything.
 */
using LanteMex.Scheduling.Coroutines;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit;
using static LanteMex.Tools.PinData;

namespace LanteMex.Tools
{
    /// <summary>
    /// Inputs for InitializeFeature and the pins: settings for the default color, the tool list
    /// that supplies the prefab, the holder, a scale factor read in UpdatePinsScale, and a flag
    /// that gates text editing on select.
    /// </summary>
    public class PinDependencies
    {
        public PinSettings _PinSettings;
        public ModuleToolData _PinData;
        public Transform _PinHolder;
        public Func<float> _ScaleModifier;
        public bool _IsUnlockedInModule;
        public PinDependencies(PinSettings settings, ModuleToolData pinData, Transform pinHolder, Func<float> scaleModifier, List<Renderer> textRenderers, bool isUnlockedInModule)
        {
            this._PinSettings = settings;
            this._PinData = pinData;
            this._PinHolder = pinHolder;
            this._ScaleModifier = scaleModifier;
            this._IsUnlockedInModule = isUnlockedInModule;
        }
    }
    [Serializable]
    public class PinData : ToolInstanceData
    {
        /// <summary>
        /// Saved state of one pin: local position and rotation, color and text.
        /// </summary>
        [Serializable]
        public class PinInfo
        {
            public Vector3 _PinPosition;
            public Quaternion _PinRotation;
            public Color _PinColor;
            public string _PinText;
            public PinInfo(Vector3 pinPosition, Quaternion pinRotation, Color pinColor, string pinText)
            {
                _PinPosition = pinPosition;
                _PinRotation = pinRotation;
                _PinColor = pinColor;
                _PinText = pinText;
            }
        }

        [SerializeField]
        public List<PinInfo> _Pins;

        [SerializeField]
        public Vector3 _PinsScale;

        /// <summary>
        /// Maps each live pin component to the PinInfo made when it was set up; serialization skips
        /// it, and SerializeToolData rebuilds _Pins from it.
        /// </summary>
        [NonSerialized]
        [JsonIgnore]
        public Dictionary<PinBehaviour, PinInfo> _PinsAccessor = new Dictionary<PinBehaviour, PinInfo>();

        public PinData()
        {
            _ID = ToolType.Pin.ToString();

            _Pins  = new List<PinInfo>();
        }
    }
    /// <summary>
    /// Position, rotation and scale of one pin, the element type of _CachedPins.
    /// </summary>
    public class PinTransform
    {
        public Vector3 _PinPosition;
        public Quaternion _PinRotation;
        public Vector3 _PinScale;
        public PinTransform(Vector3 pinPosition, Quaternion pinRotation, Vector3 pinScale)
        {
            _PinPosition = pinPosition;
            _PinRotation = pinRotation;
            _PinScale = pinScale;
        }
    }

    public class Pin : ModelTool, IActivateable, IVisible, ISpawnable, IFeatureWithDependencies<PinDependencies>
    {
        private PinDependencies _pinDependencies = null;
        private bool _isActivated = false;
        private bool _isVisible = false;
        private MaterialPropertyBlock _materialPropertyBlock = null;
        private Transform _pinsHolder = null;
        private PinData _toolInstanceData = null;
        private Color _currentColor;

        public override ToolType ToolID { get => ToolType.Pin; }

        public List<GameObject> _ToolsInstances { get; set; } = new List<GameObject>();

        private List<PinTransform> _CachedPins = new List<PinTransform>();

        private Vector3 _sizeRescaled = Vector3.one;

        #region Properties

        public bool IsActivated => _isActivated;

        public bool IsVisible => _isVisible;

        public GameObject _ToolPrefab { get; set; }

        public override ToolInstanceData ToolInstanceData => _toolInstanceData;

        #endregion Properties

        #region Feature

        public IEnumerator InitializeFeature(PinDependencies dependencies, Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            _pinDependencies = dependencies;
            _ToolsInstances = new List<GameObject>();

            var toolData = _pinDependencies._PinData.ToolsData.Find(x => x.ToolType == ToolID);

            _currentColor = _pinDependencies._PinSettings.ToolColor.ToolColorVal;

            _pinsHolder = _pinDependencies._PinHolder;
            _ToolPrefab = toolData.ToolPrefab;

            _toolInstanceData = new PinData();
            // One block is reused for every pin; InitializeToolInstance reloads it from each
            // renderer before writing to it.
            _materialPropertyBlock = new MaterialPropertyBlock();


            // In VR, pin interactables are switched off while loading runs and back on when it
            // finishes.
            if (AppManager.Instance._IsVR)
            {
                LoadingUIManager.Instance._OnLoadingStarted += DisableInteraction;
                LoadingUIManager.Instance._OnLoadingFinished += EnableInteraction;
            }

            onComplete?.Invoke();
            yield return null;
        }

        public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            // Handlers are removed under the same VR check they were added with, so
            // LoadingUIManager no longer calls back into this tool.
            if (AppManager.Instance._IsVR)
            {
                LoadingUIManager.Instance._OnLoadingStarted -= DisableInteraction;
                LoadingUIManager.Instance._OnLoadingFinished -= EnableInteraction;
            }

            Reset();
            // Reset runs first because it clears lists held inside the instance data.
            _toolInstanceData = null;

            yield return null;
        }

        public override void Initialize()
        {

        }

        public override void Reset()
        {
            // Needs InitializeFeature to have run. Destroyed children go at the end of the frame,
            // while the accessor and instance lists are emptied at once.
            foreach (Transform child in _pinsHolder)
            {
                UnityEngine.Object.Destroy(child.gameObject);
            }

            _toolInstanceData._Pins.Clear();
            _toolInstanceData._PinsAccessor.Clear();
            _ToolsInstances.Clear();
            _CachedPins.Clear();
            Tester.Log($"SCALE RESET TO {_sizeRescaled}");
        }

        public void Activate()
        {
            _isActivated = true;
        }

        public void Deactivate()
        {
            _isActivated = false;
        }

        public void Show()
        {
            _isVisible = true;
            if (_toolInstanceData != null)
            {
                _toolInstanceData._ToolIsVisible = true;
            }


            foreach (GameObject instance in _ToolsInstances)
            {
                instance.SetActive(true);
            }
        }

        public void Hide()
        {
            _isVisible = false;
            _toolInstanceData._ToolIsVisible = false;
            foreach (GameObject instance in _ToolsInstances)
            {
                instance.SetActive(false);
            }
        }
        #endregion Feature

        /// <summary>
        /// Only the holder's direct children are visited, and those without an XRSimpleInteractable
        /// are skipped.
        /// </summary>
        private void EnableInteraction()
        {
            if (_pinsHolder != null)
            {
                foreach (Transform child in _pinsHolder)
                {
                    if (child.TryGetComponent<XRSimpleInteractable>(out XRSimpleInteractable interactable))
                    {
                        interactable.enabled = true;
                    }


                }
            }
        }

        /// <summary>
        /// Mirror of EnableInteraction, run when loading starts.
        /// </summary>
        private void DisableInteraction()
        {
            if (_pinsHolder != null)
            {
                foreach (Transform child in _pinsHolder)
                {
                    if (child.TryGetComponent<XRSimpleInteractable>(out XRSimpleInteractable interactable))
                    {
                        interactable.enabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// For each pin, when CheckNet(false) is true, scales its local position by the modifier,
        /// which is evaluated once per pin; e.g. a factor of 2 moves (0.1, 0, 0) to (0.2, 0, 0).
        /// The first pin's scale is then recorded as the shared pin scale.
        /// </summary>
        public void UpdatePinsScale()
        {
            foreach (Transform child in _pinsHolder)
            {
                if (NetworkManager.Instance.CheckNet(false))
                {
                    child.localPosition *= _pinDependencies._ScaleModifier.Invoke();
                }
            }

            if (_pinsHolder.childCount > 0)
            {
                _toolInstanceData._PinsScale = _pinsHolder.GetChild(0).localScale;
                _toolInstanceData._PinsScale = _pinsHolder.GetChild(0).localScale;
            }
        }

        /// <summary>
        /// Treats pin scale as uniform and returns its x component; SetPinScale writes the same
        /// value to all three axes.
        /// </summary>
        public float GetPinScale()
        {
            return _toolInstanceData._PinsScale.x;
        }

        /// <summary>
        /// Local positions of the holder's direct children, in hierarchy order.
        /// </summary>
        public List<Vector3> GetPinsPos()
        {
            List<Vector3> positions = new List<Vector3>();
            foreach (Transform child in _pinsHolder)
            {
                positions.Add(child.localPosition);
            }
            return positions;
        }

        public void SetPinScale(float a)
        {
            _toolInstanceData._PinsScale = new Vector3(a, a, a);
        }

        public void DetachPins()
        {
        }

        public void ReattachPins()
        {
        }

        /// <summary>
        /// Rebuilds _Pins from the accessor: position and text are read live from each pin, while
        /// rotation and color are the values captured at setup. The first child's scale stands for
        /// every pin.
        /// </summary>
        public override ToolInstanceData SerializeToolData()
        {
            _toolInstanceData._Pins.Clear();

            foreach (var key in _toolInstanceData._PinsAccessor)
            {
                _toolInstanceData._Pins.Add(new PinInfo(key.Key.transform.localPosition, key.Value._PinRotation, key.Value._PinColor, key.Key._Input.text));
            }

            if (_pinsHolder.childCount > 0)
            {
                _toolInstanceData._PinsScale = _pinsHolder.GetChild(0).localScale;
            }

            return ToolInstanceData;
        }

        public GameObject CreateToolInstance(Vector3 position, Transform parent = null, bool WorldPositionStays = false)
        {
            // Instantiated under the parent, then moved to the given world position.
            GameObject newPin = UnityEngine.Object.Instantiate(_ToolPrefab, parent, WorldPositionStays);
            newPin.transform.position = position;
            return newPin;
        }

        public void PlaceTool(Vector3 position, Transform parent = null, bool WorldPositionStays = false)
        {
            if (_isActivated && _isVisible)
            {
                // The caller's parent is replaced by the pin holder, so every placed pin lands
                // there.
                parent = _pinsHolder;
                GameObject newPin = CreateToolInstance(position, parent, WorldPositionStays);
                InitializeToolInstance(newPin);
            }
        }

        private void InitializeToolInstance(GameObject newPin, Color? color = null)
        {
            Tester.Log($"SCALE TO SET {_sizeRescaled}");
            PinBehaviour pinData = newPin.GetComponent<PinBehaviour>();
            XRSimpleInteractable interactable = newPin.GetComponent<XRSimpleInteractable>();

            // Reads the renderer's current block so its other properties survive, overrides only
            // _BaseColor, and applies that block to both renderers; the color read back is the one
            // recorded.
            pinData._PinMainRenderer.GetPropertyBlock(_materialPropertyBlock);
            _materialPropertyBlock.SetColor("_BaseColor", color ?? _currentColor);
            pinData._PinMainRenderer.SetPropertyBlock(_materialPropertyBlock);
            pinData._PinSecondaryRenderer.SetPropertyBlock(_materialPropertyBlock);
            Color pinColor = _materialPropertyBlock.GetColor("_BaseColor");

            var pinInfo = new PinInfo(newPin.transform.localPosition, newPin.transform.localRotation, pinColor, pinData._Text);
            // Dictionary.Add throws if this component is already a key, so each pin goes through
            // setup exactly once.
            _toolInstanceData._PinsAccessor.Add(pinData, pinInfo);

            // The label shows on the first hover and hides on the last exit, so overlapping hovers
            // from several interactors don't toggle it; every hover entry turns the pin toward the
            // camera.
            interactable.firstHoverEntered.AddListener(status =>
            {
                pinData._LabelText.gameObject.SetActive(true);
            });

            interactable.hoverEntered.AddListener(status =>
            {
                pinData.LookAtCamera();
            });

            interactable.lastHoverExited.AddListener(status =>
            {
                pinData._LabelText.gameObject.SetActive(false);
            });

            interactable.selectEntered.AddListener(status =>
            {
                // && binds tighter than ||, so editing opens when the pin tool is unlocked and the
                // user is either outside a Photon room or the true master, or whenever the client
                // has privileges.
                if (_pinDependencies._IsUnlockedInModule && (!PhotonNetwork.inRoom || NetworkManager.isTrueMaster) || NetworkManager.ClientWithPrivileges)
                {
                    pinData._Input.Select();
                }
            });

            pinData._Input.onValueChanged.AddListener(delegate (string value)
            {
                // Layout is refreshed before the network check, so local resizing happens either
                // way.
                pinData._Input.GetComponent<UnityEngine.UI.ContentSizeFitter>().SetLayoutHorizontal();
                pinData._Input.GetComponent<UnityEngine.UI.ContentSizeFitter>().SetLayoutVertical();

                if (!NetworkManager.Instance.CheckNet(false))
                    return;

                // PinIndex is the pin's position in _ToolsInstances, looked up at each edit, so it
                // follows the order in which pins were added.
                var data = new System.Collections.Generic.Dictionary<string, object>
                {
                    { "Change", 2 },
                    { "ToolType", ToolType.Pin },
                    { "PinText", value },
                    { "PinIndex", _ToolsInstances.IndexOf(newPin) },
                    { "Order", NetworkManager.IncStateCounter() }
                };

                NetworkManager.OnModeAction?.Invoke(NetworkMessageIDs.SetToolDataUpdate, data, null);
            });

            // Added last; the value-change handler above finds the pin here through IndexOf.
            _ToolsInstances.Add(newPin);
        }

        public void ChangeColor(Color newColor)
        {
            // Only pins placed afterwards use this color; existing pins keep theirs.
            _currentColor = newColor;
        }

        public override void LoadTool(JObject toolSavedData)
        {
            // Reset first, so restored pins replace the current ones instead of adding to them.
            Reset();

            var pinsDataRestore = (List<PinInfo>)toolSavedData["_Pins"].ToObject(typeof(List<PinInfo>));
            // One saved scale is applied to every restored pin.
            Vector3 pinsScaleRestore = (Vector3)toolSavedData["_PinsScale"].ToObject(typeof(Vector3));
            foreach (var pinRestore in pinsDataRestore)
            {
                GameObject newPin = UnityEngine.Object.Instantiate(_ToolPrefab, _pinsHolder);
                newPin.transform.localScale = pinsScaleRestore;
                newPin.transform.localPosition = pinRestore._PinPosition;
                newPin.transform.localRotation = pinRestore._PinRotation;

                // The saved color takes the place of _currentColor for this pin only.
                InitializeToolInstance(newPin, color: pinRestore._PinColor);
                newPin.GetComponent<PinBehaviour>()._Input.text = pinRestore._PinText;
            }

            // Reapplies the saved visibility, which also turns every restored instance on or off.
            if ((bool)toolSavedData["_ToolIsVisible"].ToObject(typeof(bool)))
            {
                Show();
            }
            else
            {
                Hide();
            }
        }
    }
}

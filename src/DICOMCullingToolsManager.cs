/*
 * Runs the slicing-plane and cutoff-box tools that cut into a rendered DICOM volume, through a
 * lazily created singleton feature. InitializeFeature first does shared setup: the info holder,
 * reset handlers and a cutoff box instance. It then builds either one grabbable Frontal plane with
 * controller hold and release bindings for VR, or one plane per prefab for desktop. UpdateValues
 * later binds these objects to a loaded volume and restores saved poses and modes from scene info,
 * while UI calls move, scale and switch the tools. Most changes are mirrored into
 * DICOMInfoHolder._GlobalInfo._VolumeScene, and DestroyFeature tears down the objects, bindings
 * and subscriptions and clears the singleton.
 */
using System.Collections;
using System.Collections.Generic;
using LanteMex;
using LanteMex.Anatomy;
using LanteMex.Input;
using LanteMex.Scheduling.Coroutines;
using ui = UnityEngine.UI;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityVolumeRendering;
using UnityEngine.XR.Interaction.Toolkit;

/*
* Class: 		DICOMCullingToolsManager
* Purpose: 		Allows the User to manipulate the Loaded DICOM Data via Various Tools
* Created: 		N/A
* Last Modified: 04/28/24
*/

[System.Obsolete("Will be replaced with DICOMToolsManager")]
public class DICOMCullingToolsManager : IFeature<DICOMCullingToolsManager>
{
	/// <summary>
	/// The integer values are stored in _SliceAngle and also index DICOMSlicingPanelsPrefabs, so
	/// Transverse, Sagittal and Frontal map to 0, 1 and 2, and this order must match the prefab
	/// list.
	/// </summary>
	public enum SlicingPlaneAngle { Transverse, Sagittal, Frontal }
	/// <summary>
	/// See UpdateCutoffPosition for which local component each axis actually moves.
	/// </summary>
	public enum CutoffBoxAxis { X, Y, Z }

	/// <summary>
	/// Creates the single instance on first access. DestroyFeature sets the backing field back to
	/// null, so the next access builds a fresh manager.
	/// </summary>
	public static DICOMCullingToolsManager Instance { get { if (instance == null) { instance = new DICOMCullingToolsManager(); } return instance; } }

	/// <summary>
	/// Private so that instances come only through Instance.
	/// </summary>
	private DICOMCullingToolsManager() { }

	//INTERNAL VARIABLES
	private static DICOMCullingToolsManager instance = null;

	/// <summary>
	/// Maps each plane angle to its instantiated plane object. Desktop adds one entry per prefab,
	/// but VR adds only Frontal, so in VR indexing with any other angle throws
	/// KeyNotFoundException.
	/// </summary>
	private Dictionary<SlicingPlaneAngle, GameObject> _activeSlicingPlanes = new Dictionary<SlicingPlaneAngle, GameObject>();

	private Dictionary<SlicingPlaneAngle, Vector3> _slicingPlanesDefaultPositions = new Dictionary<SlicingPlaneAngle, Vector3>();

	/// <summary>
	/// Holders returned by InputManager for the VR select bindings. A non-null _InputAction is
	/// taken to mean the binding is registered and must be removed before rebinding or on destroy.
	/// </summary>
	private ActionHolder SetSelectRightHoldActionHolder;
	private ActionHolder SetSelectRightPressUpActionHolder;

	private ActionHolder SetSelectLeftHoldActionHolder;
	private ActionHolder SetSelectLeftPressUpActionHolder;

	private Material slicingMaterial;

	/// <summary>
	/// The single cutoff box instance, kept under DICOMInfoHolder._CutoffBoxHolder except while it
	/// is parented to a VR controller.
	/// </summary>
	private GameObject _cutoffTool;

	/// <summary>
	/// True while a tool is parented to a controller. The hold handlers check it so only one tool
	/// is grabbed at a time, and the release handlers clear it.
	/// </summary>
	public bool CullingMoving = false;

	/// <summary>
	/// Set by the tool setters to the value they receive.
	/// </summary>
	public bool SliceVisible;
	public bool BoxVisible;

    private bool _slicingModeActive = false;

    /// <summary>
    /// Shows or hides the slice layer on the main camera and always hides the cutoff box. It always
    /// activates the current plane, even when value is false; in VR only the plane's collider and
    /// grab component follow value. A true value marks slicing on and cutoff off in the global
    /// info, while false leaves both flags untouched.
    /// </summary>
    public bool _EnabledSlicingTool
	{
		get
		{
			return _slicingModeActive;
		}
		set
		{
			_slicingModeActive = value;

			HandleToolVisibility(_slicingModeActive, DICOMConstants._SLICE_TOOL_LAYER);

			SliceVisible = value;

			if (_cutoffTool != null)
			{
				_cutoffTool.SetActive(false);
			}

			if (_activeSlicingPlanes != null)
			{
				_activeSlicingPlanes[_CurrentPlaneAngle].SetActive(true);
				if(AppManager.Instance._IsVR)
				{
					// The collider and XRGrabInteractable are switched together, so the plane can
					// be grabbed only while slicing is on.
					_activeSlicingPlanes[_CurrentPlaneAngle].GetComponent<Collider>().enabled = _activeSlicingPlanes[_CurrentPlaneAngle].GetComponent<XRGrabInteractable>().enabled = value;
                    if (PhotonNetwork.inRoom)
                    {
						// In a Photon room, the grab component instead takes the result of
						// CheckNet(true), overriding the value set just above.
						_activeSlicingPlanes[_CurrentPlaneAngle].GetComponent<XRGrabInteractable>().enabled = NetworkManager.Instance.CheckNet(true);    
                    }
                }
			}

			if (value) 
			{
				DICOMInfoHolder._GlobalInfo._VolumeScene._SlicingEnabled = true;
				Tester.Log("SLICE EN CHANGED TO: " + DICOMInfoHolder._GlobalInfo._VolumeScene._SlicingEnabled.ToString());
				DICOMInfoHolder._GlobalInfo._VolumeScene._CutoffEnabled = false;
			}
		}
	}

	private bool _cutoffModeActive = false;
	/// <summary>
	/// Mirrors the slicing setter: it hides the current slicing plane and activates the cutoff box
	/// whatever the value, and in VR the collider and grab component follow value. Unlike the
	/// slicing setter, the Photon-room override of the grab component runs outside the VR check.
	/// </summary>
	public bool _EnabledCutoffTool
	{
		get
		{
			return _cutoffModeActive;
		}
		set
		{
			_cutoffModeActive = value;

			HandleToolVisibility(_cutoffModeActive, DICOMConstants._CUTOFF_TOOL_LAYER);

			BoxVisible = value;

			if(_activeSlicingPlanes != null)
			{
				_activeSlicingPlanes[_CurrentPlaneAngle].SetActive(false);
			}

			if (_cutoffTool != null)
			{
				_cutoffTool.SetActive(true);
				if(AppManager.Instance._IsVR)
				{
					_cutoffTool.GetComponent<Collider>().enabled = _cutoffTool.GetComponent<XRGrabInteractable>().enabled = value;
				}
                if (PhotonNetwork.inRoom)
                {
                    _cutoffTool.GetComponent<XRGrabInteractable>().enabled = NetworkManager.Instance.CheckNet(true);
                }
            }

			if (value) 
			{
				Tester.Log("ENABLING CUT");
				DICOMInfoHolder._GlobalInfo._VolumeScene._CutoffEnabled = true;
				DICOMInfoHolder._GlobalInfo._VolumeScene._SlicingEnabled = false;
			}
		}
	}

	private DICOMInfoHolder DICOMInfoHolder;

	//Flags

	private bool _initialized = false;

	private VolumeRenderedObject _targetVolume = null;

	private SlicingPlaneAngle _CurrentPlaneAngle;

	public CutoutType _CurrentCutoffMode;
	
	//ACTIONS
	public System.Action OnResetSlice = null;
	public System.Action OnResetCutoff = null;
	public System.Action<int, Vector3> SetSlicePosition = null;

	public System.Action<Vector3> SetCutoffPosition = null;
	public System.Action<Vector3> SetCutoffScale = null;

	public System.Action<CutoutType> SetCutoutTypeButton = null;

	public System.Action<Vector2> DICOMScaleChanged = null;
	
	//FEATURE BASED
	public IEnumerator UpdateValues(VolumeRenderedObject volume, DICOMInformation info = null)
	{
		// A null info falls back to the live global info, so settings are restored from the
		// caller's snapshot when one is given.
		DICOMInformation infoRef = info ?? DICOMInfoHolder._GlobalInfo;

		// Binding happens only when a volume is given and DICOMInfoHolder reports the DICOM as
		// visible; otherwise the planes keep their previous target.
		if (_activeSlicingPlanes != null && volume != null && DICOMInfoHolder.IsDICOM_Visible())
		{
			_targetVolume = volume;
			// Each plane's shared material receives the volume's data and transfer-function
			// textures plus two matrices: the info holder's world-to-local matrix and the plane's
			// current world TRS. Because sharedMaterial is written, every renderer sharing that
			// material sees the same values.
			foreach (var v in _activeSlicingPlanes.Values)
			{
				v.GetComponent<SlicingPlane>().VolumeTranform = volume.transform;
				v.GetComponentInChildren<CrossSectionPlane>(true).targetObject = volume;
				v.GetComponent<MeshRenderer>().sharedMaterial.SetTexture("_DataTex", volume._GlobalDataset.GetDataTexture());
				v.GetComponent<MeshRenderer>().sharedMaterial.SetTexture("_TFTex", volume.transferFunction.GetTexture());

				v.GetComponent<MeshRenderer>().sharedMaterial.SetMatrix("_parentInverseMat", DICOMInfoHolder.gameObject.transform.worldToLocalMatrix);
				v.GetComponent<MeshRenderer>().sharedMaterial.SetMatrix("_planeMat",Matrix4x4.TRS(v.transform.position, v.transform.rotation, v.transform.lossyScale));
				// Enabling the keyword again on each pass has no further effect after the first.
				volume._VolumeMaterial.EnableKeyword("CUTOUT_ON");
			}

			// Resets the holder to a uniform scale; for example, a modifier of 0.5 gives (0.5,
			// 0.5, 0.5).
			DICOMInfoHolder._SliceHolder.transform.localScale = Vector3.one * DICOMInfoHolder._StartScaleModifier;
		}
		
		if (_cutoffTool != null && volume != null && DICOMInfoHolder.IsDICOM_Visible())
        {
			_cutoffTool.GetComponent<CutoutBox>().targetObject = volume;
            volume._VolumeMaterial.EnableKeyword("CUTOUT_ON");

			DICOMInfoHolder._CutoffBoxHolder.transform.localScale = Vector3.one * DICOMInfoHolder._StartScaleModifier;
        }

		// The resets run before anything is restored, so the tools start at their defaults and the
		// saved values below override them. When info is null, infoRef is the global info itself,
		// so the slice position and the cutoff position, scale and mode read below are the
		// defaults the reset handlers have just written.
		ResetSettings();

		Tester.Log("LOAD CUT OFF: " + infoRef._VolumeScene._CutoffEnabled.ToString());
		Tester.Log("LOAD SLICE: " + infoRef._VolumeScene._SlicingEnabled.ToString());
		Tester.Log("LOAD CUT OFF POS: " + infoRef._VolumeScene._CutOutBoxPosition.ToString());

		if (infoRef._VolumeScene._SlicingEnabled)
		{
			// In VR the current angle is kept, since only Frontal exists there. On desktop the
			// saved integer is cast back to the enum; for example, 1 selects Sagittal.
			// SetCurrentSlicingPlane also marks slicing on and cutoff off in the global info.
			SetCurrentSlicingPlane(AppManager.Instance._IsVR ? _CurrentPlaneAngle : (SlicingPlaneAngle)infoRef._VolumeScene._SliceAngle);
			_activeSlicingPlanes[_CurrentPlaneAngle].transform.localPosition = infoRef._VolumeScene._SlicingPanelPosition;
			// Listeners receive the raw saved angle integer and the position.
			SetSlicePosition?.Invoke(infoRef._VolumeScene._SliceAngle, infoRef._VolumeScene._SlicingPanelPosition);

			if (AppManager.Instance._IsVR)
			{
				_activeSlicingPlanes[_CurrentPlaneAngle].transform.localRotation = infoRef._VolumeScene._SlicingPanelRotation;
			}

            // Writes the applied transform back, so the global info matches the scene after
            // restoring.
            DICOMInfoHolder._GlobalInfo._VolumeScene._SlicingPanelPosition = _activeSlicingPlanes[_CurrentPlaneAngle].transform.localPosition;
            DICOMInfoHolder._GlobalInfo._VolumeScene._SlicingPanelRotation = _activeSlicingPlanes[_CurrentPlaneAngle].transform.localRotation;
        }

		// When infoRef is the global info and slicing was enabled, SetCurrentSlicingPlane above
		// has already cleared _CutoffEnabled, so this branch is skipped.
		if (infoRef._VolumeScene._CutoffEnabled)
		{
			// In VR the slicing plane is hidden so that only the box shows, and the cutoff flag is
			// set again.
			if (AppManager.Instance._IsVR)
			{
				if (_activeSlicingPlanes != null)
				{
					_activeSlicingPlanes[_CurrentPlaneAngle].SetActive(false);
				}
				DICOMInfoHolder._GlobalInfo._VolumeScene._CutoffEnabled = true;
			}

			// Requires the cutoff box to exist; it is null when the prefab was missing at setup.
			_cutoffTool.SetActive(true);
			_cutoffTool.transform.localPosition = infoRef._VolumeScene._CutOutBoxPosition;
			
			if (AppManager.Instance._IsVR)
			{
				_cutoffTool.transform.localRotation = infoRef._VolumeScene._CutOutBoxRotation;
			}

			_cutoffTool.transform.localScale = infoRef._VolumeScene._CutOutBoxScale;
			SetCutoffPosition?.Invoke(infoRef._VolumeScene._CutOutBoxPosition);
			SetCutoffScale?.Invoke(infoRef._VolumeScene._CutOutBoxScale);
			// ChangeCutoffMode also stores the mode in the global info. It broadcasts the mode
			// only when CheckNet(false) passes and the cutoff tool is enabled.
			ChangeCutoffMode(infoRef._VolumeScene._CutOutMode);
			SetCutoutTypeButton?.Invoke(infoRef._VolumeScene._CutOutMode);

            DICOMInfoHolder._GlobalInfo._VolumeScene._CutOutBoxPosition = _cutoffTool.transform.localPosition;
			DICOMInfoHolder._GlobalInfo._VolumeScene._CutOutBoxRotation = _cutoffTool.transform.localRotation;
			DICOMInfoHolder._GlobalInfo._VolumeScene._CutOutBoxScale = _cutoffTool.transform.localScale;
		}

		// Subscribes at most once per manager. _initialized prevents duplicate handlers on later
		// calls and tells DestroyFeature to unsubscribe.
		if (DICOMInfoHolder._VolumeObject.GetComponent<ModelTransformInteractionControllerVR>() != null && !_initialized)
		{
			DICOMInfoHolder._VolumeObject.GetComponent<ModelTransformInteractionControllerVR>().OnScaleUpdate += AdjustCutoffBasedOnScale;
			_initialized = true;
		}

		if (volume != null)
		{
			// Only the X and Z dataset scales are reported, packed as (scaleX, scaleZ).
			Vector2 scaleValues = new Vector2(volume._GlobalDataset.scaleX, volume._GlobalDataset.scaleZ);
			DICOMScaleChanged?.Invoke(scaleValues);
		}
		else if (infoRef != null)
		{
			Vector2 scaleValues = new Vector2(infoRef._VolumeScene._VolumeDataset.scaleX, infoRef._VolumeScene._VolumeDataset.scaleZ);
			DICOMScaleChanged?.Invoke(scaleValues);
		}
		
		// All the work above runs on the coroutine's first step, before this single yield.
		yield return null;
	}

	/// <summary>
	/// The work is done by the handlers added in SetupResetEvents, so calling this before setup
	/// does nothing.
	/// </summary>
	public void ResetSettings()
	{
		OnResetSlice?.Invoke();
		OnResetCutoff?.Invoke();
	}
	
	//USED FOR GUI
	public void DisableSlicingMode()
	{
		if (_EnabledSlicingTool)
		{
			_EnabledSlicingTool = false;
		}
	}

	/// <summary>
	/// Same guard as DisableSlicingMode: the setter would otherwise hide the slicing plane and show
	/// the box again.
	/// </summary>
	public void DisableCutoffMode()
	{
		if (_EnabledCutoffTool)
		{
			_EnabledCutoffTool = false;
		}
	}

	//USED FOR TOOLS UI
	public void ToggleSliceToolMode(bool modeEnabled)
	{
		_EnabledSlicingTool = modeEnabled;
	}

	public void ToggleCutoffToolMode(bool modeEnabled)
	{
		_EnabledCutoffTool = modeEnabled;
	}

    /// <summary>
    /// Sets or clears one bit of the main camera's culling mask; toolLayerMask is a layer index,
    /// not a mask. For example, index 9 with toolEnabled true ORs in 1 &lt;&lt; 9 = 512, while
    /// false ANDs with ~512.
    /// </summary>
    public void HandleToolVisibility(bool toolEnabled, int toolLayerMask)
    {
        Camera.main.cullingMask = toolEnabled ? Camera.main.cullingMask | (1 << toolLayerMask) : Camera.main.cullingMask & ~(1 << toolLayerMask);
    }
    //USED FOR TOOLS UI
    public void SetCurrentSlicingPlane(SlicingPlaneAngle planeAngle)
	{
		DICOMInfoHolder._GlobalInfo._VolumeScene._SlicingEnabled = true;
		DICOMInfoHolder._GlobalInfo._VolumeScene._CutoffEnabled = false;

		_CurrentPlaneAngle = planeAngle;

		if (_activeSlicingPlanes != null)
		{
			foreach (var plane in _activeSlicingPlanes)
			{
				if (plane.Key == planeAngle)
				{
					plane.Value.SetActive(true);
					DICOMInfoHolder._GlobalInfo._VolumeScene._SliceAngle = (int)planeAngle;
				}
				else
				{
					plane.Value.SetActive(false);
				}
			}
		}
	}
	
	//USED FOR TOOLS UI
	public void UpdateSlicePosition(SlicingPlaneAngle slicingPlane, float positionValue)
	{
		switch (slicingPlane)
		{
			case SlicingPlaneAngle.Transverse:
				_activeSlicingPlanes[slicingPlane].transform.localPosition = new Vector3(_activeSlicingPlanes[slicingPlane].transform.localPosition.x, _activeSlicingPlanes[slicingPlane].transform.localPosition.y, positionValue);
				break;
			case SlicingPlaneAngle.Sagittal:
				_activeSlicingPlanes[slicingPlane].transform.localPosition = new Vector3(positionValue, _activeSlicingPlanes[slicingPlane].transform.localPosition.y, _activeSlicingPlanes[slicingPlane].transform.localPosition.z);
				break;
			case SlicingPlaneAngle.Frontal:
				_activeSlicingPlanes[slicingPlane].transform.localPosition = new Vector3(_activeSlicingPlanes[slicingPlane].transform.localPosition.x, positionValue, _activeSlicingPlanes[slicingPlane].transform.localPosition.z);
				break;
		}

        // Saves the moved plane's position as the one slicing position, even if it is not the
        // current plane. The desktop reset calls this for all three planes, so Transverse's
        // position is the one left saved.
        DICOMInfoHolder._GlobalInfo._VolumeScene._SlicingPanelPosition = _activeSlicingPlanes[slicingPlane].transform.localPosition;


    }

	//USED FOR TOOLS UI
	public void UpdateCutoffPosition(CutoffBoxAxis cutoffAxis, float positionValue)
	{
		// Marks cutoff on before moving. X and Z are negated, and Y writes local z while Z writes
		// local y. For example, with 0.2, axis X sets x to -0.2, axis Z sets y to -0.2 and axis Y
		// sets z to 0.2.
		DICOMInfoHolder._GlobalInfo._VolumeScene._SlicingEnabled = false;
		DICOMInfoHolder._GlobalInfo._VolumeScene._CutoffEnabled = true;
		Tester.Log("OR MAYBE HERE");
		switch (cutoffAxis)
		{
			case CutoffBoxAxis.X:
				_cutoffTool.transform.localPosition = new Vector3(-positionValue, _cutoffTool.transform.localPosition.y, _cutoffTool.transform.localPosition.z);
				break;
			case CutoffBoxAxis.Y:
				_cutoffTool.transform.localPosition = new Vector3(_cutoffTool.transform.localPosition.x, _cutoffTool.transform.localPosition.y, positionValue);
				break;
			case CutoffBoxAxis.Z:
				_cutoffTool.transform.localPosition = new Vector3(_cutoffTool.transform.localPosition.x, -positionValue, _cutoffTool.transform.localPosition.z);
				break;
		}


        DICOMInfoHolder._GlobalInfo._VolumeScene._CutOutBoxPosition = _cutoffTool.transform.localPosition;

        // The local move and the saved position happen in every case; only the broadcast needs
        // CheckNet(false) to pass and the cutoff tool to be on.
        if (!NetworkManager.Instance.CheckNet(false) || !_EnabledCutoffTool)
        {
            return;
        }

        // In the CutoffTool messages sent here, CutOffFunction marks the operation: 0 is mode, 1
        // is scale, 2 is axis position and 3 is reset. The un-negated value is sent with its axis,
        // and Order takes a fresh value from IncStateCounter.
        var dict = new Dictionary<string, object>
        {
            { "CutOffFunction", 2 },
            { "CutOffAxis", (int)cutoffAxis},
            { "CutOffPosVal", positionValue },
            { "Order", NetworkManager.IncStateCounter() },
        };

        NetworkManager.OnModeAction?.Invoke(NetworkMessageIDs.CutoffTool, dict, null);
    }

	//USED FOR TOOLS UI
    public void UpdateCutoffScale(float scaleValue)
	{
		// Applies a uniform scale, so the box is always cubic afterwards; for example, 0.4 gives
		// (0.4, 0.4, 0.4).
		Vector3 scaleVal = Vector3.one;
		scaleVal *= scaleValue;
		_cutoffTool.transform.localScale = scaleVal;

		DICOMInfoHolder._GlobalInfo._VolumeScene._CutOutBoxScale = _cutoffTool.transform.localScale;

        if (!NetworkManager.Instance.CheckNet(false) || !_EnabledCutoffTool)
        {
            return;
        }

        var dict = new Dictionary<string, object>
        {
            { "CutOffFunction", 1 },
            { "BoxScale", scaleValue },
            { "Order", NetworkManager.IncStateCounter() },
        };

        NetworkManager.OnModeAction?.Invoke(NetworkMessageIDs.CutoffTool, dict, null);
    }

	//USED FOR TOOLS UI
    public void ChangeCutoffMode(CutoutType modeToChangeTo)
	{
		// Stores the mode in three places that must agree: this field, the CutoutBox component and
		// the global info. Requires the cutoff box to exist.
		_CurrentCutoffMode = modeToChangeTo;

		_cutoffTool.GetComponent<CutoutBox>().cutoutType = modeToChangeTo;
		
		DICOMInfoHolder._GlobalInfo._VolumeScene._CutOutMode = modeToChangeTo;

        if (!NetworkManager.Instance.CheckNet(false) || !_EnabledCutoffTool)
        {
            return;
        }

        var dict = new Dictionary<string, object>
        {
            { "CutOffFunction", 0 },
            { "CutOutType", (int)modeToChangeTo},
            { "Order", NetworkManager.IncStateCounter() },
        };

        NetworkManager.OnModeAction?.Invoke(NetworkMessageIDs.CutoffTool, dict, null);
    }

    /// <summary>
    /// Restores the default rotation, Exclusive mode and the default uniform scale, then places the
    /// box on local z at minus (2 × distance modifier + half the box width), saving each value. For
    /// example, a modifier of 0.5 and a scale of 0.2 give z = -(1 + 0.1) = -1.1, and _cutoffLimit
    /// becomes 1.1. The scale must be set first because the position depends on it.
    /// </summary>
    private void ResetCutOff()
    {
		_cutoffTool.transform.localEulerAngles = DICOMConstants._CUTOFF_VR_DEFAULT_LOCAL_ROTATION;
		_CurrentCutoffMode = CutoutType.Exclusive;
        _cutoffTool.GetComponent<CutoutBox>().cutoutType = CutoutType.Exclusive;

        DICOMInfoHolder._GlobalInfo._VolumeScene._CutOutMode = CutoutType.Exclusive;

        Vector3 scaleVal = Vector3.one;
        scaleVal *= DICOMConstants._CUTOFF_SCALE_DEFAULT;
        _cutoffTool.transform.localScale = scaleVal;
		DICOMInfoHolder._GlobalInfo._VolumeScene._CutOutBoxScale = _cutoffTool.transform.localScale;

		_cutoffTool.transform.localPosition = new Vector3(0, 0, -(DICOMInfoHolder._CurrentDistanceModifier * 2 + (_cutoffTool.transform.localScale.x / 2)));
        DICOMInfoHolder._GlobalInfo._VolumeScene._CutOutBoxPosition = _cutoffTool.transform.localPosition;

		_cutoffLimit = DICOMInfoHolder._CurrentDistanceModifier * 2 + (_cutoffTool.transform.localScale.x / 2);
    }

	/// <summary>
	/// Stays 1 until the first cutoff reset computes it.
	/// </summary>
	private float _cutoffLimit = 1;

	public float GetCutOffLimit()
	{
		return _cutoffLimit;
	}

    /// <summary>
    /// Multiplies positions by the factor from the VR scale event; for example, a factor of 2 moves
    /// a box at (0, 0, -1.1) to (0, 0, -2.2). Only the Frontal plane is adjusted, and the call
    /// throws if that key is missing.
    /// </summary>
    private void AdjustCutoffBasedOnScale(float context)
    {
        _cutoffTool.transform.localPosition *= context;
        _activeSlicingPlanes[SlicingPlaneAngle.Frontal].transform.localPosition *= context;
    }

	//USED FOR TOOLS UI
	public void SetGrayscale(bool status)
    {
		// Only records the flag in the global scene info; nothing here changes rendering.
		DICOMInfoHolder._GlobalInfo._VolumeScene._GrayscaleEnabled = status;
    }

	public VolumeRenderedObject GetActiveVolume()
	{
		return _targetVolume;
	}

    /// <summary>
    /// Must run before anything invokes ResetSettings or OnResetSlice. It is called once from
    /// SetupCullingToolsBackend, and each further call would add another pair of handlers.
    /// </summary>
    private void SetupResetEvents()
	{
		OnResetCutoff += () =>
		{
			ResetCutOff();

            if (!NetworkManager.Instance.CheckNet(false) || !_EnabledCutoffTool)
            {
                return;
            }

            // Sends the distance modifier rather than a position.
            var dict = new Dictionary<string, object>
            {
                { "CutOffFunction", 3 },
                { "DModifier", DICOMInfoHolder._CurrentDistanceModifier },
                { "Order", NetworkManager.IncStateCounter() },
            };

            NetworkManager.OnModeAction?.Invoke(NetworkMessageIDs.CutoffTool, dict, null);
        };

		OnResetSlice += () =>
		{
            // VR has only the Frontal plane, so it takes the VR reset and skips the three axis
            // moves below.
            if (AppManager.Instance._IsVR)
            {
				ResetSlice_VR();
                return;
            }

            // Sagittal and Frontal receive the negated X and Z defaults, and Transverse receives
            // the Y default as is. UpdateSlicePosition applies them to local x, y and z
            // respectively.
            UpdateSlicePosition(SlicingPlaneAngle.Sagittal, -DICOMConstants._SLICE_X_AXIS_DEFAULT);
            UpdateSlicePosition(SlicingPlaneAngle.Frontal, -DICOMConstants._SLICE_Z_AXIS_DEFAULT);
            UpdateSlicePosition(SlicingPlaneAngle.Transverse, DICOMConstants._SLICE_Y_AXIS_DEFAULT);

            if (_activeSlicingPlanes != null)
            {
                foreach (var plane in _activeSlicingPlanes)
                {
                    // Toggling twice leaves each plane's active state unchanged but runs its
                    // disable and enable callbacks, such as OnDisable and OnEnable.
                    plane.Value.SetActive(!plane.Value.activeSelf);
                    plane.Value.SetActive(!plane.Value.activeSelf);
                }
            }
        };
	}

	/*
	* Function: 	SetupCullingToolsBackend
	* Purpose: 		Sets up the Culling Tools Backend Upon Manager Launch
	* Created: 		N/A
	* Last Modified: 03/24/24
	*/
	private void SetupCullingToolsBackend()
	{
		// Every later method reads this holder, so it must be assigned before anything else.
		DICOMInfoHolder = DICOMModuleManager.Instance.DICOMInfoHolder;

		SetupResetEvents();

		_CurrentCutoffMode = DICOMInfoHolder._GlobalInfo._VolumeScene._CutOutMode;

        //OLD STUFF
        if (AppManager.Instance._UIData._DICOMCutoffBoxPrefab != null)
        {
			// The box is created under the cutoff holder and starts inactive; its grab component
			// and collider are on only in VR.
			_cutoffTool = Object.Instantiate(AppManager.Instance._UIData._DICOMCutoffBoxPrefab, DICOMInfoHolder._CutoffBoxHolder.transform);
            _cutoffTool.GetComponent<XRGrabInteractable>().enabled = _cutoffTool.GetComponent<Collider>().enabled = AppManager.Instance._IsVR;
            if (AppManager.Instance._IsVR)
            {
                // On grab the box is marked network-active. On release its pose is saved to the
                // global info before network activity is cleared.
                _cutoffTool.GetComponent<XRGrabInteractable>().selectEntered.AddListener((args) =>
                {
                    _cutoffTool.GetComponent<CutoutBox>().CutOffPlaneNetActive(true);
                });
                _cutoffTool.GetComponent<XRGrabInteractable>().selectExited.AddListener((args) =>
                {
                    ReleaseCutOffVR();
                    _cutoffTool.GetComponent<CutoutBox>().CutOffPlaneNetActive(false);
                });
            }
            _cutoffTool.SetActive(false);
		}

        //OLD STUFF END

        HandleToolVisibility(false, DICOMConstants._SLICE_TOOL_LAYER);
        HandleToolVisibility(false, DICOMConstants._CUTOFF_TOOL_LAYER);

    }

	private void SetupCullingToolsBackend_VR()
	{
        // VR always uses the Frontal plane; only that prefab is instantiated and only that key is
        // added.
        _CurrentPlaneAngle = SlicingPlaneAngle.Frontal;


        // Slicing Plane Setup
        if (AppManager.Instance._UIData.DICOMSlicingPanelsPrefabs != null)
        {
            var sliceVR = Object.Instantiate(AppManager.Instance._UIData.DICOMSlicingPanelsPrefabs[(int)_CurrentPlaneAngle], DICOMInfoHolder._SliceHolder.transform);
            // Flips the prefab's local z, so a prefab at z 0.3 is placed at -0.3, then applies the
            // default VR rotation. Grabbing stays off until slicing is enabled.
            sliceVR.transform.localPosition = new Vector3(sliceVR.transform.localPosition.x, sliceVR.transform.localPosition.y, -sliceVR.transform.localPosition.z);
            sliceVR.transform.localEulerAngles = DICOMConstants._SLICE_VR_DEFAULT_LOCAL_ROTATION;
            sliceVR.GetComponent<XRGrabInteractable>().enabled = sliceVR.GetComponent<Collider>().enabled = false;

            sliceVR.GetComponent<XRGrabInteractable>().selectEntered.AddListener((args) =>
            {
				sliceVR.GetComponent<SlicingPlane>().SlicePlaneNetActive(true);
			});
            sliceVR.GetComponent<XRGrabInteractable>().selectExited.AddListener((args) =>
            {
				ReleaseSliceVR();
				sliceVR.GetComponent<SlicingPlane>().SlicePlaneNetActive(false);
            });

            _activeSlicingPlanes.Add(_CurrentPlaneAngle, sliceVR);

            // ResetSlice_VR needs the Frontal entry added just above.
            ResetSlice_VR();

            // This marks slicing on, but the end of this block deactivates the plane and clears
            // the flag, so setup leaves both tools off.
            SetCurrentSlicingPlane(_CurrentPlaneAngle);

            // Removes any earlier bindings before registering new ones, so handlers do not stack.
            if (SetSelectRightHoldActionHolder._InputAction != null)
            {
				InputManager.RemoveAction(SetSelectRightHoldActionHolder);
            }
            if (SetSelectRightPressUpActionHolder._InputAction != null)
            {
				InputManager.RemoveAction(SetSelectRightPressUpActionHolder);
            }
            if (SetSelectLeftHoldActionHolder._InputAction != null)
            {
				InputManager.RemoveAction(SetSelectLeftHoldActionHolder);
            }
            if (SetSelectLeftPressUpActionHolder._InputAction != null)
            {
				InputManager.RemoveAction(SetSelectLeftPressUpActionHolder);
            }

            // Refreshes the static right-hand controller. Unless loading has blocked tools, it
            // reparents the enabled tool to the hand, keeping its world pose, and marks it
            // network-active. Slicing is checked first, and once CullingMoving becomes true the
            // cutoff branch is skipped in the same call.
            SetSelectRightHoldActionHolder = InputManager.SetSelectRightHoldAction((context) =>
            {
                Org_VRInteractorController.s_RightHandInstance = VRControllerManager.Instance.GetOrg_VRInteractorControllerByHandiness(Org_VRInteractorController.Handiness.right);
                if (_canUseTool)
                {
                    if (_EnabledSlicingTool && NetworkManager.Instance.CheckNet() && !CullingMoving)
                    {
						_activeSlicingPlanes[_CurrentPlaneAngle].transform.SetParent(Org_VRInteractorController.s_RightHandInstance.transform, true);
                        CullingMoving = true;
						_activeSlicingPlanes[_CurrentPlaneAngle].GetComponent<SlicingPlane>().SlicePlaneNetActive(true);
					}

                    if (_EnabledCutoffTool && NetworkManager.Instance.CheckNet() && !CullingMoving)
                    {
						_cutoffTool.transform.SetParent(Org_VRInteractorController.s_RightHandInstance.transform, true);
                        CullingMoving = true;
						_cutoffTool.GetComponent<CutoutBox>().CutOffPlaneNetActive(true);
                    }
                }
            });

            // Unless CheckNet() fails, both the plane and the box are reparented to their holders
            // with their world pose kept, and their local poses are saved, whether or not either
            // was held. Network activity is cleared only for an enabled tool while CullingMoving
            // is still true.
            SetSelectRightPressUpActionHolder = InputManager.SetSelectRightPressUpAction((context) =>
            {
                if (!NetworkManager.Instance.CheckNet())
                {
                    return;
                }
				_activeSlicingPlanes[_CurrentPlaneAngle].transform.SetParent(DICOMInfoHolder._SliceHolder.transform, true);

				DICOMInfoHolder._GlobalInfo._VolumeScene._SlicingPanelPosition = _activeSlicingPlanes[_CurrentPlaneAngle].transform.localPosition;
				DICOMInfoHolder._GlobalInfo._VolumeScene._SlicingPanelRotation = _activeSlicingPlanes[_CurrentPlaneAngle].transform.localRotation;

				if (_EnabledSlicingTool && NetworkManager.Instance.CheckNet() && CullingMoving)
				{
					_activeSlicingPlanes[_CurrentPlaneAngle].GetComponent<SlicingPlane>().SlicePlaneNetActive(false);
				}

				_cutoffTool.transform.SetParent(DICOMInfoHolder._CutoffBoxHolder.transform, true);

				DICOMInfoHolder._GlobalInfo._VolumeScene._CutOutBoxPosition = _cutoffTool.transform.localPosition;
				DICOMInfoHolder._GlobalInfo._VolumeScene._CutOutBoxRotation = _cutoffTool.transform.localRotation;


				if (_EnabledCutoffTool && NetworkManager.Instance.CheckNet() && CullingMoving)
				{
					_cutoffTool.GetComponent<CutoutBox>().CutOffPlaneNetActive(false);
				}

				CullingMoving = false;
            });

			// Same as the right-hand hold, using the left controller.
			SetSelectLeftHoldActionHolder = InputManager.SetSelectLeftHoldAction((context) =>
			{
				Org_VRInteractorController.s_LeftHandInstance = VRControllerManager.Instance.GetOrg_VRInteractorControllerByHandiness(Org_VRInteractorController.Handiness.left);
				if (_canUseTool)
				{
                    if (_EnabledSlicingTool && NetworkManager.Instance.CheckNet() && !CullingMoving)
                    {
						_activeSlicingPlanes[_CurrentPlaneAngle].transform.SetParent(Org_VRInteractorController.s_LeftHandInstance.transform, true);
						CullingMoving = true;
						_activeSlicingPlanes[_CurrentPlaneAngle].GetComponent<SlicingPlane>().SlicePlaneNetActive(true);
					}

					if (_EnabledCutoffTool && NetworkManager.Instance.CheckNet() && !CullingMoving)
                    {
						_cutoffTool.transform.SetParent(Org_VRInteractorController.s_LeftHandInstance.transform, true);
						CullingMoving = true;
						_cutoffTool.GetComponent<CutoutBox>().CutOffPlaneNetActive(true);
                    }
				}
			});

			// Same as the right-hand release.
			SetSelectLeftPressUpActionHolder = InputManager.SetSelectLeftPressUpAction((context) =>
			{
                if (!NetworkManager.Instance.CheckNet())
                {
                    return;
                }
				_activeSlicingPlanes[_CurrentPlaneAngle].transform.SetParent(DICOMInfoHolder._SliceHolder.transform, true);

				DICOMInfoHolder._GlobalInfo._VolumeScene._SlicingPanelPosition = _activeSlicingPlanes[_CurrentPlaneAngle].transform.localPosition;
				DICOMInfoHolder._GlobalInfo._VolumeScene._SlicingPanelRotation = _activeSlicingPlanes[_CurrentPlaneAngle].transform.localRotation;

                if (_EnabledSlicingTool && NetworkManager.Instance.CheckNet() && CullingMoving)
                {
					_activeSlicingPlanes[_CurrentPlaneAngle].GetComponent<SlicingPlane>().SlicePlaneNetActive(false);
                }

				_cutoffTool.transform.SetParent(DICOMInfoHolder._CutoffBoxHolder.transform, true);

				DICOMInfoHolder._GlobalInfo._VolumeScene._CutOutBoxPosition = _cutoffTool.transform.localPosition;
				DICOMInfoHolder._GlobalInfo._VolumeScene._CutOutBoxRotation = _cutoffTool.transform.localRotation;

				if (_EnabledCutoffTool && NetworkManager.Instance.CheckNet() && CullingMoving)
				{
					_cutoffTool.GetComponent<CutoutBox>().CutOffPlaneNetActive(false);
				}

				CullingMoving = false;
			});

			// Setup ends with the plane hidden and slicing off in the global info.
			_activeSlicingPlanes[_CurrentPlaneAngle].SetActive(false);
			DICOMInfoHolder._GlobalInfo._VolumeScene._SlicingEnabled = false;
		}

		// Only the VR hold handlers read the _canUseTool flag these events toggle.
		LoadingUIManager.Instance._OnLoadingStarted += DisableInteraction;
		LoadingUIManager.Instance._OnLoadingFinished += EnableInteraction;
    }

	/// <summary>
	/// Starts true, so tools are usable before any loading event fires.
	/// </summary>
	private bool _canUseTool = true;
	private void EnableInteraction()
	{
		_canUseTool = true;
	}

	private void DisableInteraction()
	{
		_canUseTool = false;
	}

    /// <summary>
    /// Saves the current plane's local pose; called when a VR grab ends.
    /// </summary>
    public void ReleaseSliceVR()
	{
		DICOMInfoHolder._GlobalInfo._VolumeScene._SlicingPanelPosition = _activeSlicingPlanes[_CurrentPlaneAngle].transform.localPosition;
		DICOMInfoHolder._GlobalInfo._VolumeScene._SlicingPanelRotation = _activeSlicingPlanes[_CurrentPlaneAngle].transform.localRotation;
	}

	/// <summary>
	/// Saves the box's local pose; called when a VR grab ends.
	/// </summary>
	public void ReleaseCutOffVR()
	{
        DICOMInfoHolder._GlobalInfo._VolumeScene._CutOutBoxPosition = _cutoffTool.transform.localPosition;
        DICOMInfoHolder._GlobalInfo._VolumeScene._CutOutBoxRotation = _cutoffTool.transform.localRotation;
    }

	/// <summary>
	/// Puts the Frontal plane at local z of minus twice the distance modifier, so a modifier of 0.5
	/// gives (0, 0, -1), applies the default rotation and saves the pose. If CheckNet(false)
	/// passes, it sends a SlicingTool reset carrying the modifier; unlike the cutoff reset, this
	/// does not check whether the tool is enabled.
	/// </summary>
	public void ResetSlice_VR()
	{
		Tester.Log("RESET SLICE");

		_activeSlicingPlanes[SlicingPlaneAngle.Frontal].transform.localEulerAngles = Vector3.zero;
		_activeSlicingPlanes[SlicingPlaneAngle.Frontal].transform.localPosition = new Vector3(0, 0, -DICOMInfoHolder._CurrentDistanceModifier * 2);
        _activeSlicingPlanes[SlicingPlaneAngle.Frontal].transform.localEulerAngles = DICOMConstants._SLICE_VR_DEFAULT_LOCAL_ROTATION;

        DICOMInfoHolder._GlobalInfo._VolumeScene._SlicingPanelPosition = _activeSlicingPlanes[SlicingPlaneAngle.Frontal].transform.localPosition;
        DICOMInfoHolder._GlobalInfo._VolumeScene._SlicingPanelRotation = _activeSlicingPlanes[SlicingPlaneAngle.Frontal].transform.localRotation;

        if (!NetworkManager.Instance.CheckNet(false))
        {
            return;
        }

        var dict = new Dictionary<string, object>
        {
            { "PlaneActive", true },
            { "isReset", true },
            { "DModifier", DICOMInfoHolder._CurrentDistanceModifier },
            { "Order", NetworkManager.IncStateCounter() },
        };

        NetworkManager.OnModeAction?.Invoke(NetworkMessageIDs.SlicingTool, dict, null);
    }

    /// <summary>
    /// Creates one plane per prefab, keyed by its index cast to the enum, then selects the saved
    /// angle, hides that plane and resets positions. Adding an existing key throws, so this runs
    /// once per manager.
    /// </summary>
    private void SetupCullingToolsBackend_Desktop()
    {
        if (AppManager.Instance._UIData.DICOMSlicingPanelsPrefabs != null)
        {
            for (int i = 0; i < AppManager.Instance._UIData.DICOMSlicingPanelsPrefabs.Count; i++)
            {
                _activeSlicingPlanes.Add((SlicingPlaneAngle)i, Object.Instantiate(AppManager.Instance._UIData.DICOMSlicingPanelsPrefabs[i], DICOMInfoHolder._SliceHolder.transform));
            }

            SetCurrentSlicingPlane((SlicingPlaneAngle)DICOMInfoHolder._GlobalInfo._VolumeScene._SliceAngle);

            _activeSlicingPlanes[_CurrentPlaneAngle].SetActive(false);

            // The handler takes the desktop branch here, moving all three planes to their default
            // offsets.
            OnResetSlice?.Invoke();
        }
    }

    /// <summary>
    /// Requried by IFeature
    /// <para>Called upon DICOMCullingToolsManager.Instance.LoadFeature</para>
    /// </summary> 
    public IEnumerator InitializeFeature(System.Action<DICOMCullingToolsManager> actionOnSelf = null, System.Action onComplete = null, System.Action onSuccess = null,
                                         System.Action onError = null, object[] parameters = null)
	{
		SetupCullingToolsBackend();

        if (AppManager.Instance._IsVR)
        {
			SetupCullingToolsBackend_VR();
        }
        else
        {
            SetupCullingToolsBackend_Desktop();
        }

        actionOnSelf?.Invoke(this);

		yield return null;
	}

	/// <summary>
	/// Required by IFeature
	/// <para>Called upon DICOMCullingToolsManager.Instance.UnloadFeature</para>
	/// </summary>
	public IEnumerator DestroyFeature(System.Action onComplete = null, System.Action onSuccess = null, System.Action onError = null)
	{
        if (_activeSlicingPlanes != null)
        {
            foreach (var plane in _activeSlicingPlanes)
            {
                Object.Destroy(plane.Value);
            }
        }

        if (_cutoffTool != null)
		{
			Object.Destroy(_cutoffTool);
		}

		if (SetSelectRightHoldActionHolder._InputAction != null)
        {
			InputManager.RemoveAction(SetSelectRightHoldActionHolder);
        }
        if (SetSelectRightPressUpActionHolder._InputAction != null)
        {
			InputManager.RemoveAction(SetSelectRightPressUpActionHolder);
        }
        if (SetSelectLeftHoldActionHolder._InputAction != null)
        {
			InputManager.RemoveAction(SetSelectLeftHoldActionHolder);
        }
        if (SetSelectLeftPressUpActionHolder._InputAction != null)
        {
			InputManager.RemoveAction(SetSelectLeftPressUpActionHolder);
        }

		_activeSlicingPlanes.Clear();
		_slicingPlanesDefaultPositions.Clear();

		DICOMScaleChanged = null;
        // After this, Instance creates a new manager; this object is no longer reachable through
        // it.
        instance = null;

        if (AppManager.Instance._IsVR)
        {
            if (_initialized)
            {
				// Unsubscribes only if UpdateValues had subscribed.
				DICOMInfoHolder._VolumeObject.GetComponent<ModelTransformInteractionControllerVR>().OnScaleUpdate -= AdjustCutoffBasedOnScale;
			}

			LoadingUIManager.Instance._OnLoadingStarted -= DisableInteraction;
			LoadingUIManager.Instance._OnLoadingFinished -= EnableInteraction;
		}
		

		// Adds both tool layers back to the camera mask, undoing the hiding done at setup.
		HandleToolVisibility(true, DICOMConstants._CUTOFF_TOOL_LAYER);
		HandleToolVisibility(true, DICOMConstants._SLICE_TOOL_LAYER);
		onComplete?.Invoke();
		yield return null;
	}
}

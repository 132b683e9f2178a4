/*
 * Runs a singleton tool feature that keeps an on/off flag per tool mode, with at most one mode on
 * at a time, plus a separate current mode. Left clicks on the projection rect create coloured
 * pins, but only in pin mode; the other modes just log. Each pin gets pointer handlers that show,
 * hold open or hide its label, or delete the pin in removal mode. InitializeFeature must run
 * before ToggleToolMode, because the mode keys are added there and reading a missing key throws.
 */
using LanteMex.Scheduling.Coroutines;
using LanteMex.Tools;

using System;
using System.Collections;
using System.Collections.Generic;


using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ToolsManagerTester : MonoBehaviour, IFeature
{
	/// <summary>
	/// Holds one entry per mode. The entries are filled by InitializeToolModes.
	/// </summary>
	public Dictionary<ToolMode, bool> _ActiveModes = new Dictionary<ToolMode, bool>();
	public static ToolsManagerTester instance;
	public Color _CurrentColorPreset = Color.black;

	public GameObject _ObjectToFollow;
	public GameObject _PinPrefab;

	public Transform _ToolSpawner;

	private ToolMode _currentToolMode;
	private List<GameObject> _spawnedPins = new List<GameObject>();

	/// <summary>
	/// Supplied from outside. The returned object is the parent of every pin and the only raycast
	/// target that can spawn one.
	/// </summary>
	public Func<GameObject> GetPinProjectionRect;
	public Func<ColorPicker> _GetColorPicker;

	/// <summary>
	/// When true, clicking a pin destroys it and clicks on the rect spawn nothing.
	/// </summary>
	[HideInInspector] public bool _RemovePinsMode = false;

	/// <summary>
	/// The first instance claims the singleton. A later duplicate destroys only this component,
	/// leaving its GameObject in place.
	/// </summary>
	private void Awake()
	{
		if (instance == null)
		{
			instance = this;
			return;
		}

		if (instance != this)
		{
			Destroy(this);
			return;
		}
	}

	/// <summary>
	/// Turns off every other mode and flips the chosen one, and ToolBlocker mirrors the result. For
	/// example, with Pin on, toggling Draw gives Pin false, Draw true and the blocker true.
	/// Toggling Draw again turns it off.
	/// </summary>
	private void HandleActiveMode(ToolMode modeEnabled)
	{
		List<ToolMode> modesToDisable = new List<ToolMode>();

		foreach (var mode in _ActiveModes)
		{
			if (mode.Key != modeEnabled) modesToDisable.Add(mode.Key);
		}

		foreach (var mode in modesToDisable)
		{
			_ActiveModes[mode] = false;
		}

		_ActiveModes[modeEnabled] = !_ActiveModes[modeEnabled];
		GenericToolsManager.ToolBlocker = _ActiveModes[modeEnabled];

	}

	/// <summary>
	/// The dictionary flag and _currentToolMode are tracked separately. This method updates both,
	/// in this order.
	/// </summary>
	public void ToggleToolMode(ToolMode modeEnabled)
	{
		HandleActiveMode(modeEnabled);
		ChangeToolMode(modeEnabled);
	}

	/// <summary>
	/// Choosing the current mode again falls back to NeutralMode. That case overrides the
	/// ToolBlocker value HandleActiveMode set, clearing it to false.
	/// </summary>
	private void ChangeToolMode(ToolMode modeToChangeInto)
	{
		if (_currentToolMode == modeToChangeInto)
		{
			_currentToolMode = ToolMode.NeutralMode;
		}
		else
		{
			_currentToolMode = modeToChangeInto;
		}

		switch (_currentToolMode)
		{
			case ToolMode.NeutralMode:

				GenericToolsManager.ToolBlocker = false;
				break;

			default:
				break;
		}
	}

	/// <summary>
	/// Only pins spawned after this call take the new colour. Existing pins keep the colour they
	/// were given.
	/// </summary>
	public void UpdatePinColor()
	{
		if (_GetColorPicker.Invoke() != null)
		{
			_CurrentColorPreset = _GetColorPicker.Invoke().CurrentColor;
		}
	}

	public void ToggleColorPicker(bool enabled)
	{
		var colorPicker = _GetColorPicker?.Invoke();
		if (colorPicker != null) colorPicker.gameObject.SetActive(enabled);
	}

	/// <summary>
	/// Ignores pointers over UI-layer elements, any button other than left (0), and any raycast hit
	/// that is not the projection rect.
	/// </summary>
	public void HandleToolDICOM(PointerEventData eventData)
	{
		if (HelperFunctions.IsPointerOverUIElement(HelperFunctions.GetEventSystemRaycastResults(), LayerMask.NameToLayer("UI")))
			return;

		if (eventData.button != 0 || eventData.pointerCurrentRaycast.gameObject != GetPinProjectionRect?.Invoke())
			return;

		switch (_currentToolMode)
		{
			case ToolMode.PinMode:
				SpawnPin(eventData);
				break;

			case ToolMode.DrawMode:
				Tester.Log("DRAW SPAWNED");
				break;

			case ToolMode.DistanceMode:
				Tester.Log("DISTANCE SPAWNED");
				break;

			case ToolMode.ScreenshotMode:
				Tester.Log("SCREENSHOT SPAWNED");
				break;

			default:
				break;
		}
	}

	/// <summary>
	/// A null camera is what Unity expects for a Screen Space Overlay canvas. The result is in the
	/// rect's local space, which matches the pin's parent.
	/// </summary>
	private Vector2 PointerDataToRelativePos(PointerEventData eventData)
	{
		RectTransformUtility.ScreenPointToLocalPointInRectangle(GetPinProjectionRect?.Invoke().GetComponent<RectTransform>(), eventData.position, null, out Vector2 relativePositionWithinParentSpace);
		return relativePositionWithinParentSpace;
	}

	/// <summary>
	/// The pin is parented to the rect, coloured, placed and wired. It is then tracked so that
	/// ResetPins can destroy it.
	/// </summary>
	private void SpawnPin(PointerEventData eventData)
	{
		if (_RemovePinsMode) return;
		if (eventData == null) return;

		var pinInst = Instantiate(_PinPrefab, GetPinProjectionRect?.Invoke().transform);

		pinInst.GetComponent<Image>().color = _CurrentColorPreset;
		pinInst.transform.localPosition = PointerDataToRelativePos(eventData);

		SetupPinEvents(pinInst);
		_spawnedPins.Add(pinInst);
	}

	/// <summary>
	/// Also drops the pin from the list, so ResetPins does not touch it again.
	/// </summary>
	private void RemovePin(GameObject pinToRemove)
	{
		if (pinToRemove != null)
		{
			Destroy(pinToRemove);
			_spawnedPins.Remove(pinToRemove);
		}
	}

	/// <summary>
	/// Destroys every tracked pin, then empties the list.
	/// </summary>
	public void ResetPins()
	{
		foreach (var pin in _spawnedPins)
		{
			Destroy(pin);
		}
		_spawnedPins.Clear();
	}

	public void ResetAllTools()
	{
		ResetPins();
	}

	/// <summary>
	/// Requires a PinLabel on the pin. Ending an edit or submitting releases the label, so the next
	/// pointer exit hides it. Enter shows the label. A click removes the pin in removal mode;
	/// otherwise it keeps the label open and focuses its text.
	/// </summary>
	public void SetupPinEvents(GameObject newPin)
	{
		var pinLabel = newPin.GetComponent<PinLabel>();
		pinLabel._LabelText.onEndEdit.AddListener(
			delegate  // simply add the parameter if it doesnt exist because onEndEdit includes it.
		{
			pinLabel._labelRemains = false;
		});
		pinLabel._LabelText.onSubmit.AddListener(delegate { pinLabel._labelRemains = false; });

		// An existing trigger is reused. The early return stops the same three handlers from being
		// added a second time below.
		if (newPin.TryGetComponent<EventTrigger>(out EventTrigger trigger))
		{
			trigger.AddPointerEventTrigger(EventTriggerType.PointerEnter, delegate
			{
				pinLabel._Label.SetActive(true);
			});

			trigger.AddPointerEventTrigger(EventTriggerType.PointerClick, delegate
			{
				if (_RemovePinsMode)
				{
					RemovePin(newPin);
				}
				else
				{
					pinLabel._labelRemains = true;
					pinLabel._LabelText.Select();

				}
			});

			trigger.AddPointerEventTrigger(EventTriggerType.PointerExit, delegate
			{
				if (!pinLabel._labelRemains)
				{
					pinLabel._Label.SetActive(false);
				}
			});

			return;
		}

		// If the pin has no trigger, one is added and given handlers that match those above.
		var component = newPin.AddComponent<EventTrigger>();

		component.AddPointerEventTrigger(EventTriggerType.PointerEnter, delegate
		{
			pinLabel._Label.SetActive(true);

		});

		component.AddPointerEventTrigger(EventTriggerType.PointerClick, delegate
		{
			if (_RemovePinsMode)
			{
				RemovePin(newPin);
			}
			else
			{
				pinLabel._labelRemains = true;
				pinLabel._LabelText.Select();

			}
		});

		component.AddPointerEventTrigger(EventTriggerType.PointerExit, delegate
		{
			if (!pinLabel._labelRemains)
			{
				pinLabel._Label.SetActive(false);
			}
		});
	}

	/// <summary>
	/// Dictionary.Add throws on a duplicate key, so this can run only once per instance.
	/// </summary>
	private void InitializeToolModes()
	{
		_ActiveModes.Add(ToolMode.NeutralMode, false);
		_ActiveModes.Add(ToolMode.PinMode, false);
		_ActiveModes.Add(ToolMode.DrawMode, false);
		_ActiveModes.Add(ToolMode.DistanceMode, false);
		_ActiveModes.Add(ToolMode.ScreenshotMode, false);
	}

	/// <summary>
	/// None of the onComplete, onSuccess or onError callbacks are invoked.
	/// </summary>
	public IEnumerator InitializeFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
	{
		InitializeToolModes();
		yield return null;
	}

	/// <summary>
	/// Destroys the whole GameObject, unlike the duplicate case in Awake, which removes only the
	/// component.
	/// </summary>
	public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
	{
		Destroy(gameObject);
		yield return null;
	}
}

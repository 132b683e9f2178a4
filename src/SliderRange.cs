/*
 * A two-handle range slider built on Selectable. It keeps a lower value m_Value and an upper value
 * m_ValueMax, each clamped to minValue..maxValue, and drives the anchors of the fill rect and the
 * two handle rects from their normalized positions. A pointer press picks the lower handle, the
 * upper handle, or the fill (to move the whole range), and UpdateDrag turns later pointer
 * positions into normalized values for that choice. Every value change passes through Set or
 * SetMax, which clamp, ignore unchanged values, redraw through UpdateVisuals and can fire the
 * matching event. Keyboard or gamepad moves step only the lower value.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class SliderRange : Selectable, IDragHandler, IInitializePotentialDragHandler, ICanvasElement 
{
	/// <summary>
	/// Records which part the current press controls; it stays None until OnPointerDown or the
	/// first UpdateDrag picks one, and OnDrag keeps using that choice.
	/// </summary>
	public enum Handle
    {
		None,
		Min,
		Max,
		Drag
	};
	/// <summary>
	/// The fill stretches along the slider axis from the lower value to the upper value.
	/// </summary>
	[SerializeField]
    private RectTransform m_FillRect;
	[SerializeField]
	private RectTransform m_HandleRect;
	/// <summary>
	/// The upper-value handle; it is placed in the same container that UpdateCachedReferences finds
	/// from m_HandleRect's parent.
	/// </summary>
	[SerializeField]
	private RectTransform m_HandleMaxRect;
	public enum Direction
	{
		LeftToRight,
		RightToLeft,
		BottomToTop,
		TopToBottom
	}

	/// <summary>
	/// Changing any of the three rects re-reads the cached parent containers and then redraws,
	/// because UpdateVisuals reads only those cached containers.
	/// </summary>
	public RectTransform fillRect
	{
		get
		{
			return this.m_FillRect;
		}
		set
		{
			this.m_FillRect = value;
			this.UpdateCachedReferences();
			this.UpdateVisuals();
		}
	}

	public RectTransform handleRect
	{
		get
		{
			return this.m_HandleRect;
		}
		set
		{
			this.m_HandleRect = value;
			this.UpdateCachedReferences();
			this.UpdateVisuals();
		}
	}

	public RectTransform handleMaxRect
	{
		get
		{
			return this.m_HandleMaxRect;
		}
		set
		{
			this.m_HandleMaxRect = value;
			this.UpdateCachedReferences();
			this.UpdateVisuals();
		}
	}

	public SliderRange.Direction direction
	{
		get
		{
			return this.m_Direction;
		}
		set
		{
			this.m_Direction = value;
			this.UpdateVisuals();
		}
	}

	/// <summary>
	/// Re-clamps both stored values with callbacks on, so narrowing the range can fire events: with
	/// value 2, raising minValue to 5 makes Set store 5 and invoke onValueChanged(5).
	/// </summary>
	public float minValue
	{
		get
		{
			return this.m_MinValue;
		}
		set
		{
			this.m_MinValue = value;
			this.Set(this.m_Value);
			this.SetMax(this.m_ValueMax);
			this.UpdateVisuals();
		}
	}

	public float maxValue
	{
		get
		{
			return this.m_MaxValue;
		}
		set
		{
			this.m_MaxValue = value;
			this.Set(this.m_Value);
			this.SetMax(this.m_ValueMax);
			this.UpdateVisuals();
		}
	}

	/// <summary>
	/// Turning whole numbers on rounds both stored values through Set and SetMax, which can fire
	/// their events.
	/// </summary>
	public bool wholeNumbers
	{
		get
		{
			return this.m_WholeNumbers;
		}
		set
		{
			this.m_WholeNumbers = value;
			this.Set(this.m_Value);
			this.SetMax(this.m_ValueMax);
			this.UpdateVisuals();
		}
	}
	/// <summary>
	/// Rounds on read as well, so the getter returns a whole number whenever wholeNumbers is set.
	/// </summary>
	public virtual float value
	{
		get
		{
			if (wholeNumbers)
			{
				return Mathf.Round(m_Value);
			}
			return m_Value;
		}
		set
		{
			Set(value);
		}
	}
	public virtual float valueMax
	{
		get
		{
			if (wholeNumbers)
			{
				return Mathf.Round(m_ValueMax);
			}
			return m_ValueMax;
		}
		set
		{
			SetMax(value);
		}
	}

	/// <summary>
	/// The current value of the slider normalized into a value between 0 and 1.
	/// </summary>
	public float normalizedValue
	{
		get
		{
			// A zero-width range returns 0 instead of dividing by zero; otherwise with min 0, max
			// 10 and value 2.5 the result is 0.25.
			if (Mathf.Approximately(minValue, maxValue))
				return 0;
			return Mathf.InverseLerp(minValue, maxValue, value);
		}
		set
		{
			// Writing goes through the value setter and therefore through Set, so the result is
			// clamped and onValueChanged fires if it changed.
			this.value = Mathf.Lerp(minValue, maxValue, value);
		}
	}
	public float normalizedValueMax
	{
		get
		{
			if (Mathf.Approximately(minValue, maxValue))
				return 0;
			return Mathf.InverseLerp(minValue, maxValue, valueMax);
		}
		set
		{
			valueMax = Mathf.Lerp(minValue, maxValue, value);
		}
	}

	public SliderEvent onValueChanged
	{
		get
		{
			return this.m_OnValueChanged;
		}
		set
		{
			this.m_OnValueChanged = value;
		}
	}

	public SliderMaxEvent onValueMaxChanged
	{
		get
		{
			return this.m_OnValueMaxChanged;
		}
		set
		{
			this.m_OnValueMaxChanged = value;
		}
	}

	/// <summary>
	/// One keyboard step is a tenth of the range, for example 2 for a 0..20 slider, or 1 when whole
	/// numbers are on.
	/// </summary>
	private float stepSize
	{
		get
		{
			if (!wholeNumbers)
            {
				return (maxValue - minValue) * 0.1f;
			}
			return 1f;
		}
	}

	/// <summary>
	/// The enum value doubles as the Vector2 component index: 0 is x for horizontal, 1 is y for
	/// vertical.
	/// </summary>
	private SliderRange.Axis axis
	{
		get
		{
			if (this.m_Direction != SliderRange.Direction.LeftToRight && this.m_Direction != SliderRange.Direction.RightToLeft)
			{
				return SliderRange.Axis.Vertical;
			}
			return SliderRange.Axis.Horizontal;
		}
	}

	/// <summary>
	/// Reversed directions flip every normalized position p to 1 - p before it is placed or read
	/// back.
	/// </summary>
	private bool reverseValue
	{
		get
		{
			return this.m_Direction == SliderRange.Direction.RightToLeft || this.m_Direction == SliderRange.Direction.TopToBottom;
		}
	}

	protected SliderRange()
	{
	}

	/// <summary>
	/// These ICanvasElement callbacks do nothing; redrawing happens directly in UpdateVisuals.
	/// </summary>
	public virtual void Rebuild(CanvasUpdate executing)
	{
	}

	public virtual void LayoutComplete()
	{
	}

	public virtual void GraphicUpdateComplete()
	{
	}

	/// <summary>
	/// References are cached before the values are set, so the redraw inside Set and SetMax already
	/// sees the containers; values are re-clamped without events.
	/// </summary>
	protected override void OnEnable()
	{
		base.OnEnable();
		this.UpdateCachedReferences();
		this.Set(this.m_Value, false);
		this.SetMax(this.m_ValueMax, false);
		this.UpdateVisuals();
	}

	protected override void OnDisable()
	{
		// Releases the driven anchors so they can be edited again while the slider is disabled.
		this.m_Tracker.Clear();
		base.OnDisable();
	}

	/// <summary>
	/// After an animation writes the serialized fields, both values are re-clamped. The positions
	/// the handles showed are read from the handle anchors before the redraw, then compared with
	/// the new normalized values, and only a value that moved fires its event.
	/// </summary>
	protected override void OnDidApplyAnimationProperties()
	{
		this.m_Value = this.ClampValue(this.m_Value);
		this.m_ValueMax = this.ClampValue(this.m_ValueMax);
		float num = this.normalizedValue;
		float num2 = this.normalizedValueMax;
		if (this.m_HandleContainerRect != null)
		{
			num = (this.reverseValue ? (1f - this.m_HandleRect.anchorMin[(int)this.axis]) : this.m_HandleRect.anchorMin[(int)this.axis]);
			num2 = (this.reverseValue ? (1f - this.m_HandleMaxRect.anchorMin[(int)this.axis]) : this.m_HandleMaxRect.anchorMin[(int)this.axis]);
		}
		this.UpdateVisuals();
		if (num != this.normalizedValue)
		{
			this.onValueChanged.Invoke(this.m_Value);
		}
		if(num2 != this.normalizedValueMax)
        {
			this.onValueMaxChanged.Invoke(this.m_ValueMax);
        }
	}

	/// <summary>
	/// Like Set with callbacks off: the value is clamped and drawn, but onValueChanged is not
	/// invoked.
	/// </summary>
	public virtual void SetMinValueWithoutNotify(float input)
	{
		this.Set(input, false);
	}

	public virtual void SetMaxValueWithoutNotify(float input)
    {
		this.SetMax(input, false);
    }

	/// <summary>
	/// Each container is the RectTransform of the referenced rect's parent; a missing fill or
	/// handle reference clears its container, which skips that part of UpdateVisuals and makes
	/// UpdateDrag do nothing.
	/// </summary>
	private void UpdateCachedReferences()
	{
		if (this.m_FillRect)
		{
			this.m_FillTransform = this.m_FillRect.transform;
			if (this.m_FillTransform.parent != null)
				this.m_FillContainerRect = this.m_FillTransform.parent.GetComponent<RectTransform>();
		}
		else
			this.m_FillContainerRect = null;
		if (this.m_HandleRect)
		{
			this.m_HandleTransform = this.m_HandleRect.transform;
			if (this.m_HandleTransform.parent != null)
			{
				this.m_HandleContainerRect = this.m_HandleTransform.parent.GetComponent<RectTransform>();
				return;
			}
		}
		else
			this.m_HandleContainerRect = null;
	}

	/// <summary>
	/// For a 0..10 range, 12.6 becomes 10, and with whole numbers 3.4 becomes 3.
	/// </summary>
	private float ClampValue(float input)
	{
		float num = Mathf.Clamp(input, this.minValue, this.maxValue);
		if (this.wholeNumbers)
		{
			num = Mathf.Round(num);
		}
		return num;
	}

	private void Set(float input)
	{
		this.Set(input, true);
	}
	private void SetMax(float input)
    {
		this.SetMax(input, true);
    }

	/// <summary>
	/// The clamped result is compared with the stored value, so repeating the same input neither
	/// redraws nor fires; the event receives the clamped value, not the raw input.
	/// </summary>
	public virtual void Set(float input, bool sendCallback)
	{
		float num = this.ClampValue(input);
		if (this.m_Value == num)
		{
			return;
		}

		this.m_Value = num;
		this.UpdateVisuals();
		if (sendCallback)
		{
			this.m_OnValueChanged.Invoke(num);
		}
    }

	/// <summary>
	/// Same as Set for the upper value. Neither method orders the two values against each other;
	/// only the drag cases in UpdateDrag keep the lower value at or below the upper.
	/// </summary>
	public virtual void SetMax(float input, bool sendCallback)
	{
		float num = this.ClampValue(input);
		if (this.m_ValueMax == num)
		{
			return;
		}

		this.m_ValueMax = num;
		this.UpdateVisuals();
		if (sendCallback)
		{
			this.m_OnValueMaxChanged.Invoke(num);
		}
    }

	protected override void OnRectTransformDimensionsChange()
	{
		base.OnRectTransformDimensionsChange();
		// Layout changes while inactive are ignored; OnEnable redraws anyway.
		if (!this.IsActive())
		{
			return;
		}
		this.UpdateVisuals();
	}

	private void UpdateVisuals()
	{
		// The tracker is cleared and rebuilt on each redraw so that only the rects drawn this time
		// are marked as driven.
		this.m_Tracker.Clear();
		if (this.m_FillContainerRect != null)
		{
			this.m_Tracker.Add(this, this.m_FillRect, DrivenTransformProperties.Anchors);
			Vector2 zero = Vector2.zero;
			Vector2 one = Vector2.one;
			if (this.reverseValue)
			{
				// Reversed, the fill runs from 1 - upper to 1 - lower: lower 0.2 and upper 0.6
				// give anchors 0.4..0.8. The other axis keeps 0..1, so the fill spans the full
				// cross size.
				zero[(int)this.axis] = 1f - this.normalizedValueMax;
				one[(int)this.axis] = 1f - this.normalizedValue;
			}
			else
			{
				zero[(int)this.axis] = this.normalizedValue;
				one[(int)this.axis] = this.normalizedValueMax;
			}
			this.m_FillRect.anchorMin = zero;
			this.m_FillRect.anchorMax = one;
		}
		if (this.m_HandleContainerRect != null)
		{
			this.m_Tracker.Add(this, this.m_HandleRect, DrivenTransformProperties.Anchors);
			this.m_Tracker.Add(this, this.m_HandleMaxRect, DrivenTransformProperties.Anchors);
			Vector2 zero = Vector2.zero;
			Vector2 one = Vector2.one;
			// Anchor min and max are set equal on the axis, pinning each handle to a single point
			// at its value.
			zero[(int)this.axis] = (reverseValue ? (1f - normalizedValue) : normalizedValue);
			one[(int)this.axis] = (reverseValue ? (1f - normalizedValue) : normalizedValue);
			this.m_HandleRect.anchorMin = zero;
			this.m_HandleRect.anchorMax = one;
			zero[(int)this.axis] = (reverseValue ? (1f - normalizedValueMax) : normalizedValueMax);
			one[(int)this.axis] = (reverseValue ? (1f - normalizedValueMax) : normalizedValueMax);
			this.m_HandleMaxRect.anchorMin = zero;
			this.m_HandleMaxRect.anchorMax = one;
		}
	}

	/// <summary>
	/// The pointer is mapped into the handle container, shifted so the rect's lower-left corner is
	/// the origin, reduced by m_Offset, divided by the container size and clamped to 0..1. For a
	/// 200-wide container, a pointer 50 in with no offset gives 0.25, or 0.75 when reversed.
	/// </summary>
	private void UpdateDrag(PointerEventData eventData, Camera cam)
	{
		RectTransform clickRect = this.m_HandleContainerRect;
		// A zero-size container is skipped to avoid dividing by zero.
		if (clickRect != null && clickRect.rect.size[(int)this.axis] > 0f)
		{
			Vector2 localCursor;
			if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(clickRect, eventData.position, cam, out localCursor))
			{
				return;
			}
			localCursor -= clickRect.rect.position;

			float val = Mathf.Clamp01((localCursor - this.m_Offset)[(int)this.axis] / clickRect.rect.size[(int)this.axis]);
			val = ((this.reverseValue) ? (1f - val) : (val));
			switch (m_SelectedHandle)
			{
				case Handle.None:
					// A press outside both handles picks by position: below the lower value moves
					// the lower handle there, above the upper value moves the upper handle there,
					// and anything between starts dragging the whole range.
					if (val < normalizedValue) {
						m_SelectedHandle = Handle.Min;
						this.targetGraphic = m_HandleRect.GetComponent<Image>();
						normalizedValue = val;
					}
					else if (val > normalizedValueMax) {
						m_SelectedHandle = Handle.Max;
						this.targetGraphic = m_HandleMaxRect.GetComponent<Image>();
						normalizedValueMax = val;
					}
					else {
						m_SelectedHandle = Handle.Drag;
						this.targetGraphic = m_FillRect.GetComponent<Image>();
						Vector2 localCenter;
						if (RectTransformUtility.ScreenPointToLocalPointInRectangle(m_FillRect, eventData.position, eventData.pressEventCamera, out localCenter))
                        {
							// The press point in the fill's local space is kept and subtracted
							// from later pointer positions during this drag.
							m_Offset = localCenter;
                        }
					}
					break;
				case Handle.Min:
					// The lower value is capped at the upper one so the handles cannot pass each
					// other.
					normalizedValue = val > normalizedValueMax ? normalizedValueMax : val;
					break;

				case Handle.Max:
					normalizedValueMax = val < normalizedValue ? normalizedValue : val;
					break;
				case Handle.Drag:
					// Moves the range's centre to the pointer while keeping its width, then keeps
					// the range inside 0..1. With lower 0.2 and upper 0.6 (half-width 0.2), a
					// pointer at 0.1 gives 0..0.4 and a pointer at 0.95 gives 0.6..1.0. Each
					// assignment goes through Set or SetMax, so both events can fire.
					var drag = (normalizedValueMax - normalizedValue) / 2;
					float mid = val - drag < 0f ? drag : val;
					mid = mid + drag > 1f ? 1f - drag : mid;
					normalizedValue = mid - drag;
					normalizedValueMax = mid + drag;
					break;
			}
		}
	}

	private bool MayDrag(PointerEventData eventData)
	{
		// Only the left button can drag, and only while the slider is active and interactable.
		return IsActive() && IsInteractable() && eventData.button == PointerEventData.InputButton.Left;
    }

	/// <summary>
	/// Handling for when the object is first pressed.
	/// </summary>
	/// <param name="eventData">Current event data.</param>
	public override void OnPointerDown(PointerEventData eventData)
	{
		if (!MayDrag(eventData))
		{
			return;
		}

		// The handle choice and offset are reset on every press, so clicks on the track start with
		// no offset.
		this.m_SelectedHandle = Handle.None;
		this.m_Offset = Vector2.zero;

		if (m_HandleContainerRect != null)
		{
			// The lower handle is tested first, so where the two handles overlap a press grabs the
			// lower one. The grab point inside the handle becomes m_Offset for the drags that
			// follow.
			if (RectTransformUtility.RectangleContainsScreenPoint(m_HandleRect, eventData.position, eventData.enterEventCamera))
			{
				this.m_SelectedHandle = Handle.Min;
				this.targetGraphic = m_HandleRect.GetComponent<Image>();
				Vector2 localCoords;
				if (RectTransformUtility.ScreenPointToLocalPointInRectangle(m_HandleRect, eventData.position, eventData.pressEventCamera, out localCoords)) {
					this.m_Offset = localCoords;
				}
			}
			else if (RectTransformUtility.RectangleContainsScreenPoint(m_HandleMaxRect, eventData.position, eventData.enterEventCamera))
			{
				this.m_SelectedHandle = Handle.Max;
				this.targetGraphic = m_HandleMaxRect.GetComponent<Image>();
				Vector2 localCoords;
				if (RectTransformUtility.ScreenPointToLocalPointInRectangle(m_HandleMaxRect, eventData.position, eventData.pressEventCamera, out localCoords))
				{
					this.m_Offset = localCoords;
				}
			}
			else
			{
				// A press that hits neither handle is handled at once by UpdateDrag with no handle
				// chosen yet.
				UpdateDrag(eventData, eventData.pressEventCamera);
			}
		}
		else {
			UpdateDrag(eventData, eventData.pressEventCamera);
		}
		// The base call runs after the handle choice, so it sees the targetGraphic assigned above.
		base.OnPointerDown(eventData);
	}
    /// <summary>
    /// Handling for when the object is being dragged.
    /// </summary>
    /// <param name="eventData">Current event data.</param>
    public virtual void OnDrag(PointerEventData eventData)
	{
		if (!MayDrag(eventData))
		{
			return;
		}
		// Continues with the handle, or the whole-range drag, chosen when the press began.
		UpdateDrag(eventData, eventData.pressEventCamera);
	}

	public override void OnMove(AxisEventData eventData)
	{
		if (!IsActive() || !IsInteractable())
		{
			base.OnMove(eventData);
			return;
		}

		// An arrow along the slider's axis with no neighbour in that direction steps only the
		// lower value, inverted when reversed; every other arrow falls back to normal navigation.
		switch (eventData.moveDir)
		{
			case MoveDirection.Left:
				if (axis == Axis.Horizontal && FindSelectableOnLeft() == null)
					Set(reverseValue ? value + stepSize : value - stepSize);
				else
					base.OnMove(eventData);
				break;
			case MoveDirection.Right:
				if (axis == Axis.Horizontal && FindSelectableOnRight() == null)
					Set(reverseValue ? value - stepSize : value + stepSize);
				else
					base.OnMove(eventData);
				break;
			case MoveDirection.Up:
				if (axis == Axis.Vertical && FindSelectableOnUp() == null)
					Set(reverseValue ? value - stepSize : value + stepSize);
				else
					base.OnMove(eventData);
				break;
			case MoveDirection.Down:
				if (axis == Axis.Vertical && FindSelectableOnDown() == null)
					Set(reverseValue ? value + stepSize : value - stepSize);
				else
					base.OnMove(eventData);
				break;
		}
	}

	public override Selectable FindSelectableOnLeft()
	{
		// In automatic navigation, arrows along the slider's own axis find no neighbour, so OnMove
		// uses them to change the value instead of moving focus.
		if (navigation.mode == Navigation.Mode.Automatic && axis == Axis.Horizontal)
			return null;
		return base.FindSelectableOnLeft();
	}

	public override Selectable FindSelectableOnRight()
	{
		if (navigation.mode == Navigation.Mode.Automatic && axis == Axis.Horizontal)
			return null;
		return base.FindSelectableOnRight();
	}

	public override Selectable FindSelectableOnUp()
	{
		if (navigation.mode == Navigation.Mode.Automatic && axis == Axis.Vertical)
			return null;
		return base.FindSelectableOnUp();
	}

	public override Selectable FindSelectableOnDown()
	{
		if (navigation.mode == Navigation.Mode.Automatic && axis == Axis.Vertical)
			return null;
		return base.FindSelectableOnDown();
	}

	public virtual void OnInitializePotentialDrag(PointerEventData eventData)
	{
		// The drag threshold is turned off so OnDrag updates begin from the first pointer
		// movement.
		eventData.useDragThreshold = false;
	}

	public void SetDirection(SliderRange.Direction direction, bool includeRectLayouts)
	{
		// The old axis and reversal are captured before the change. When includeRectLayouts is
		// set, this transform's layout is flipped across axes if the axis changed, and along the
		// new axis if the reversal changed.
		SliderRange.Axis axis = this.axis;
		bool reverseValue = this.reverseValue;
		this.direction = direction;
		if (!includeRectLayouts)
		{
			return;
		}
		if (this.axis != axis)
		{
			RectTransformUtility.FlipLayoutAxes((RectTransform)this.transform, true, true);
		}
		if (this.reverseValue != reverseValue)
		{
			RectTransformUtility.FlipLayoutOnAxis((RectTransform)this.transform, (int)this.axis, true, true);
		}
	}

	/// <summary>
	/// With m_MinValue defaulting to 0, a new slider spans 0..1.
	/// </summary>
	[SerializeField]
	private float m_MaxValue = 1f;
	[Space(10f)]
	[SerializeField]
	private SliderEvent m_OnValueChanged = new SliderEvent();
	[SerializeField]
	private SliderMaxEvent m_OnValueMaxChanged = new SliderMaxEvent();

	private Transform m_FillTransform;

	private RectTransform m_FillContainerRect;

	private Transform m_HandleTransform;

	private RectTransform m_HandleContainerRect;

	[Space(10f)]
	[SerializeField]
	private Direction m_Direction;

	[SerializeField]
	private float m_MinValue;

	[SerializeField]
	private bool m_WholeNumbers;

	/// <summary>
	/// Both stored values are protected so subclasses can read them; the public getters add
	/// rounding on top.
	/// </summary>
	[SerializeField]
	protected float m_Value;

	[SerializeField]
	protected float m_ValueMax;
	/// <summary>
	/// Holds the grab point recorded at press time; UpdateDrag subtracts it from each pointer
	/// position.
	/// </summary>
	private Vector2 m_Offset = Vector2.zero;

	private Handle m_SelectedHandle = Handle.None;

	/// <summary>
	/// Marks the fill and handle anchors as driven by this component so they are not edited by hand
	/// while it controls them.
	/// </summary>
	private DrivenRectTransformTracker m_Tracker;

	Transform ICanvasElement.transform
	{
		get
		{
			return transform;
		}
	}

	/// <summary>
	/// Horizontal is 0 and Vertical is 1, matching Vector2 component indices.
	/// </summary>
	enum Axis
	{
		Horizontal,
		Vertical
	}

	[Serializable]
	public class SliderEvent : UnityEvent<float>
	{
	}

	[Serializable]
	public class SliderMaxEvent : UnityEvent<float>
	{
	}
}

// Stand-in for Unity's UnityEngine.UI.Slider, Scrollbar and ScrollRect (UI package): values clamped as Unity does, listeners told of changes; nothing moves on screen.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField]
        private float m_MinValue;
        [SerializeField]
        private float m_MaxValue = 1f;
        [SerializeField]
        private bool m_WholeNumbers;
        [SerializeField]
        private float m_Value;
        [SerializeField]
        private SliderEvent m_OnValueChanged = new SliderEvent();

        public SliderEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public float minValue
        {
            get { return m_MinValue; }
            set
            {
                m_MinValue = value;
                Set(m_Value, true);
            }
        }

        public float maxValue
        {
            get { return m_MaxValue; }
            set
            {
                m_MaxValue = value;
                Set(m_Value, true);
            }
        }

        public bool wholeNumbers
        {
            get { return m_WholeNumbers; }
            set
            {
                m_WholeNumbers = value;
                Set(m_Value, true);
            }
        }

        public virtual float value
        {
            get { return m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; }
            set { Set(value, true); }
        }

        public float normalizedValue
        {
            get { return Mathf.Approximately(m_MinValue, m_MaxValue) ? 0f : Mathf.InverseLerp(m_MinValue, m_MaxValue, value); }
            set { this.value = Mathf.Lerp(m_MinValue, m_MaxValue, value); }
        }

        public virtual void SetValueWithoutNotify(float input)
        {
            Set(input, false);
        }

        protected virtual void Set(float input, bool sendCallback)
        {
            float clamped = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_WholeNumbers)
            {
                clamped = Mathf.Round(clamped);
            }
            if (m_Value == clamped)
            {
                return;
            }
            m_Value = clamped;
            if (sendCallback)
            {
                m_OnValueChanged.Invoke(clamped);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            Set(m_Value, false);
        }
    }

    public class Scrollbar : Selectable
    {
        [SerializeField]
        private float m_Value;

        /// <summary>
        /// Unity's Scrollbar also rounds to its number of steps and notifies onValueChanged
        /// listeners; this stub only clamps to 0..1.
        /// </summary>
        public float value
        {
            get { return m_Value; }
            set { m_Value = Mathf.Clamp01(value); }
        }
    }

    public class ScrollRect : UnityEngine.EventSystems.UIBehaviour
    {
        [SerializeField]
        private RectTransform m_Content;
        [SerializeField]
        private Scrollbar m_VerticalScrollbar;
        private float _verticalPosition = 1f;

        public RectTransform content
        {
            get { return m_Content; }
            set { m_Content = value; }
        }

        public Scrollbar verticalScrollbar
        {
            get { return m_VerticalScrollbar; }
            set { m_VerticalScrollbar = value; }
        }

        // 1 is the top, 0 the bottom; a vertical scrollbar shows the same position.
        public float verticalNormalizedPosition
        {
            get { return m_VerticalScrollbar != null ? m_VerticalScrollbar.value : _verticalPosition; }
            // Unity computes this position from the content's bounds in the viewport and moves the
            // content when it is set. Here only a number is kept and no content moves, and with a
            // scrollbar the getter reads the scrollbar's value back.
            set
            {
                _verticalPosition = Mathf.Clamp01(value);
                if (m_VerticalScrollbar != null)
                {
                    m_VerticalScrollbar.value = _verticalPosition;
                }
            }
        }
    }
}

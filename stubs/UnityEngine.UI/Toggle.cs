// Stand-in for Unity's UnityEngine.UI.Toggle and ToggleGroup (UI package): isOn with group rules, onValueChanged, a click flips it.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        [SerializeField]
        private ToggleGroup m_Group;
        [SerializeField]
        private bool m_IsOn;

        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get { return m_IsOn; }
            set { Set(value, true); }
        }

        public ToggleGroup group
        {
            get { return m_Group; }
            set
            {
                SetGroup(value);
                if (value != null && m_IsOn && IsActive())
                {
                    value.NotifyToggleOn(this, true);
                }
            }
        }

        public void SetIsOnWithoutNotify(bool value)
        {
            Set(value, false);
        }

        private void SetGroup(ToggleGroup newGroup)
        {
            if (m_Group != null)
            {
                m_Group.UnregisterToggle(this);
            }
            if (newGroup != null && IsActive())
            {
                newGroup.RegisterToggle(this);
            }
            m_Group = newGroup;
        }

        // In an active group an on toggle turns the others off, and the last on toggle stays on
        // unless the group allows all off; then the event is sent even though the value held.
        private void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value)
            {
                return;
            }
            m_IsOn = value;
            if (m_Group != null && m_Group.isActiveAndEnabled && IsActive())
            {
                if (m_IsOn || (!m_Group.allowSwitchOff && !m_Group.AnyTogglesOn()))
                {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this, sendCallback);
                }
            }
            if (sendCallback)
            {
                onValueChanged.Invoke(m_IsOn);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetGroup(m_Group);
        }

        // A disabled toggle leaves its group's list but keeps its group, so it rejoins when enabled again.
        protected override void OnDisable()
        {
            m_Group?.UnregisterToggle(this);
            base.OnDisable();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable())
            {
                isOn = !isOn;
            }
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        [SerializeField]
        private bool m_AllowSwitchOff;

        private readonly List<Toggle> _toggles = new List<Toggle>();

        public bool allowSwitchOff
        {
            get { return m_AllowSwitchOff; }
            set { m_AllowSwitchOff = value; }
        }

        internal void RegisterToggle(Toggle toggle)
        {
            if (!_toggles.Contains(toggle))
            {
                _toggles.Add(toggle);
            }
        }

        internal void UnregisterToggle(Toggle toggle)
        {
            _toggles.Remove(toggle);
        }

        internal bool AnyTogglesOn()
        {
            return _toggles.Exists(t => t.isOn);
        }

        /// <summary>
        /// Unity throws ArgumentException for a toggle not registered in the group; this stub turns
        /// the others off anyway.
        /// </summary>
        internal void NotifyToggleOn(Toggle toggle, bool sendCallback)
        {
            foreach (Toggle other in _toggles.ToArray())
            {
                if (other == toggle)
                {
                    continue;
                }
                if (sendCallback)
                {
                    other.isOn = false;
                }
                else
                {
                    other.SetIsOnWithoutNotify(false);
                }
            }
        }

        // With switch-off forbidden one registered toggle must be on; with several on, only the first stays on.
        private void EnsureValidState()
        {
            if (!m_AllowSwitchOff && !AnyTogglesOn() && _toggles.Count != 0)
            {
                _toggles[0].isOn = true;
                NotifyToggleOn(_toggles[0], true);
            }
            Toggle first = _toggles.Find(t => t.isOn);
            if (first != null)
            {
                NotifyToggleOn(first, true);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            EnsureValidState();
        }

        private void Start()
        {
            EnsureValidState();
        }
    }
}

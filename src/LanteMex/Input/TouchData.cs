/*
 * Refers to a touch by its index in the active-finger list and re-reads that list each time the
 * finger is requested, so it holds no Finger reference of its own.
 */
using UnityEngine;
using UnityEngine.InputSystem.EnhancedTouch;
using UnityEngine.InputSystem;
using Touch = UnityEngine.InputSystem.EnhancedTouch.Touch;

namespace LanteMex.Input
{
    public struct TouchData
    {
        #region Variables

        public int _FingerIndex;

        #endregion Variables

        #region Properties

        public Finger _Finger
        {
            get
            {
                // Returns null when the index is out of range, instead of letting the list indexer
                // throw.
                if (!_IsPressent)
                {
                    return null;
                }

                return Touch.activeFingers[_FingerIndex];
            }
        }

        /// <summary>
        /// True when the active-finger count exceeds the index; for example, index 2 needs at least
        /// three active fingers.
        /// </summary>
        public bool _IsPressent { get { return Touch.activeFingers.Count > _FingerIndex; } }

        #endregion Properties

        #region Constructors

        public TouchData(int fingerIndex) { _FingerIndex = fingerIndex; }

        #endregion Constructors
    }
}

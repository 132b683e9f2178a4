/*
 * Asset grouping player-controller tuning per platform, with one serializable struct each for VR,
 * PC and mobile. RTISettingsManager loads the asset named PlayerSettings from Resources into its
 * static s_PlayerControllerSettings.
 */
using LanteMex.Input;
using UnityEngine;

namespace LanteMex.RTI.Settings
{
    [CreateAssetMenu(fileName = "PlayerSettings", menuName = "RTI/PlayerSettings", order = 1)]
    public class PlayerControllerSettings : ScriptableObject
    {
        public VrPlayerControllerSettings _VrPlayerControllerSettings;
        public PcPlayerControllerSettings _PcPlayerControllerSettings;
        public MobilePlayerControllerSettings _MobilePlayerControllerSettings;

        /// <summary>
        /// VR tuning: strengths for scaling, moving and rotating the model, plus minimum and
        /// maximum bounds for the model's scale and Y position.
        /// </summary>
        [System.Serializable]
        public struct VrPlayerControllerSettings
        {
            public float _ScaleStrenght;
            public float _MovementStrenght;
            public float _RotationStrenght;
            public float _MaxModelScale;
            public float _MinModelScale;
            public float _MaxModelY;
            public float _MinModelY;
        }

        /// <summary>
        /// The PC and mobile structs have the same fields but are distinct types, so values move
        /// between them only field by field.
        /// </summary>
        [System.Serializable]
        public struct PcPlayerControllerSettings
        {
            public float _ZoomStrength;
            public float _CameraMoveSmoothness;
            public Vector3 CameraInitialPosition;
            public float _MoveStrength;
            public float _RotationStrenght;
            public float _ZoomThreshold;
        }

        [System.Serializable]
        public struct MobilePlayerControllerSettings
        {
            public float _ZoomStrength;
            public float _CameraMoveSmoothness;
            public Vector3 CameraInitialPosition;
            public float _MoveStrength;
            public float _RotationStrenght;
            public float _ZoomThreshold;
        }
    }
}

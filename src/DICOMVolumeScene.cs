/*
 * Bundles one saved scene as public serializable fields: a volume preset, a name, the slicing
 * plane's pose and options, the cut-out box's pose and mode, a tools string, and the volume
 * dataset itself.
 */
using UnityEngine;
using UnityVolumeRendering;
[System.Serializable]
public class DICOMVolumeScene
{
    public DICOMVolumePreset _VolumePreset;

    public string _SceneName;
    // Slicing data
    public bool _SlicingEnabled;
    public Vector3 _SlicingPanelPosition;
    public Quaternion _SlicingPanelRotation;
    // Slicing properties
    public bool _GrayscaleEnabled;
    public int _SliceAngle;
    // Cutout data
    public bool _CutoffEnabled;
    public Vector3 _CutOutBoxPosition;
    public Quaternion _CutOutBoxRotation;
    public Vector3 _CutOutBoxScale;
    // Cutout properties
    public CutoutType _CutOutMode;

    // Tools
    public string _SceneTools;

    [SerializeField] public VolumeDataset _VolumeDataset;

}

/*
 * Holds the saved state of one rendered volume: render mode, transform values, density, visible
 * range, scale modifier and PC camera pose, all as plain fields. The transfer function is kept
 * only in serialized form, and its property converts through TransferFunctionDatabase on every
 * read and write.
 */
using UnityEngine;
using UnityVolumeRendering;

[System.Serializable]
public class DICOMVolumePreset
{
    [SerializeField] public VolumeRenderMode _RenderMode;
        [SerializeField] public DICOMTransferFunction _TransferFunction {
            get {
                return TransferFunctionDatabase.DeserializeTransferFunction(serializedTransferFunction);
            }
            set {
                serializedTransferFunction = TransferFunctionDatabase.SerializeTransferFunction(value);
            }
        }
    [SerializeField] public Vector3 _Position;
    [SerializeField] public Vector3 _Scale;
    [SerializeField] public Vector3 _ParentPosition;
    [SerializeField] public Quaternion _Rotation;
    [SerializeField] public float _Density;
    [SerializeField] public float _VisibleRangeMin;
    [SerializeField] public float _VisibleRangeMax;
    [SerializeField] public float _ScaleModifier;
    public Vector3 _CameraPositionPC;
    public Quaternion _CameraRotationPC;
    /// <summary>
    /// Only this field holds the transfer function's data; the _TransferFunction property reads and
    /// writes through it.
    /// </summary>
    public TransferFunctionDatabase.TF1DSerialisationData serializedTransferFunction;
}

// Stand-in for the volume-rendering package's VolumeRenderedObject, VolumeObjectFactory, VolumeDatasetMetaData and
// VolumeRenderMode: the volume's material gets its data and transfer-function textures and shader keywords; nothing
// is drawn.
using System;
using System.Collections;
using System.Threading.Tasks;
using UnityEngine;

namespace UnityVolumeRendering
{
    public enum VolumeRenderMode { DirectVolumeRendering, IsosurfaceRendering }

    public class VolumeRenderedObject : MonoBehaviour
    {
        public Material _VolumeMaterial;
        public DICOMTransferFunction transferFunction;
        public VolumeDataset _GlobalDataset;
        public VolumeDatasetMetaData _GlobalMetadata;

        // Binds the dataset: the metadata gets a thumbnail (the middle slice in grey), the material (the renderer's,
        // else a new one) gets _DataTex, _TFTex, the full 0..1 window and direct volume rendering; then onComplete
        // runs. Done before the task returns.
        public Task InitializeDataset(VolumeDataset dataset, Action onComplete)
        {
            _GlobalDataset = dataset;
            _GlobalMetadata = new VolumeDatasetMetaData { FileName = dataset.DatasetName };
            Texture3D data = (Texture3D)dataset.GetDataTexture();
            Texture2D thumbnail = new Texture2D(data.width, data.height, TextureFormat.RGB24, false);
            for (int i = 0; i < data.width * data.height; i++)
            {
                float grey = data.GetPixel(i % data.width, i / data.width, data.depth / 2).r;
                thumbnail.SetPixel(i % data.width, i / data.width, new Color(grey, grey, grey));
            }
            _GlobalMetadata.Thumbnail = thumbnail;
            if (transferFunction == null)
            {
                transferFunction = TransferFunctionDatabase.CreateTransferFunction();
            }
            MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
            if (_VolumeMaterial == null)
            {
                _VolumeMaterial = meshRenderer != null && meshRenderer.sharedMaterial != null ? meshRenderer.sharedMaterial
                    : new Material(Shader.Find("VolumeRendering/DirectVolumeRenderingShader"));
            }
            if (meshRenderer != null)
            {
                meshRenderer.sharedMaterial = _VolumeMaterial;
            }
            _VolumeMaterial.SetTexture("_DataTex", dataset.GetDataTexture());
            _VolumeMaterial.SetTexture("_TFTex", transferFunction.GetTexture());
            _VolumeMaterial.SetFloat("_MinVal", 0f);
            _VolumeMaterial.SetFloat("_MaxVal", 1f);
            _VolumeMaterial.EnableKeyword("MODE_DVR");
            _VolumeMaterial.DisableKeyword("MODE_MIP");
            _VolumeMaterial.DisableKeyword("MODE_SURF");
            // Sized to the scan: the dataset's scale is in millimetres, the object's in metres.
            transform.localScale = new Vector3(dataset.scaleX, dataset.scaleY, dataset.scaleZ) / 1000f;
            onComplete?.Invoke();
            return Task.CompletedTask;
        }

        public IEnumerator DestroyFeature()
        {
            _GlobalDataset = null;
            _GlobalMetadata = null;
            yield break;
        }
    }

    public static class VolumeObjectFactory
    {
        // The scene's volume object (the DICOM module's, from its prefab) is reused; without one a new object is made.
        public static VolumeRenderedObject CreateObject(VolumeDataset dataset)
        {
            VolumeRenderedObject volume = UnityEngine.Object.FindObjectOfType<VolumeRenderedObject>();
            if (volume == null)
            {
                GameObject gameObject = new GameObject(dataset.DatasetName);
                gameObject.AddComponent<MeshRenderer>();
                gameObject.AddComponent<BoxCollider>();
                volume = gameObject.AddComponent<VolumeRenderedObject>();
            }
            return volume;
        }
    }

    // The thumbnail travels in the JSON as a base64 PNG (_ThumbnailPNG); Thumbnail decodes it on first read.
    [Serializable]
    public class VolumeDatasetMetaData
    {
        public string FileName;
        public bool _IsVR;
        [SerializeField] private string _ThumbnailPNG;
        private Texture2D _thumbnail;

        public Texture2D Thumbnail
        {
            get
            {
                if (_thumbnail == null && !string.IsNullOrEmpty(_ThumbnailPNG))
                {
                    _thumbnail = new Texture2D(2, 2);
                    _thumbnail.LoadImage(Convert.FromBase64String(_ThumbnailPNG));
                }
                return _thumbnail;
            }
            set
            {
                _thumbnail = value;
                _ThumbnailPNG = value == null ? null : Convert.ToBase64String(value.EncodeToPNG());
            }
        }
    }
}

// Stand-in for the volume-rendering package's VolumeDataset: a scalar volume (values in HU, x fastest, then y,
// then z), its size in voxels and in millimetres, and the 3D texture made from it. Public fields only, so it
// round-trips through JsonUtility and Newtonsoft.Json.
using System;
using UnityEngine;

namespace UnityVolumeRendering
{
    [Serializable]
    public class VolumeDataset
    {
        private const int MaxDimension = 2048;
        private const float MinHU = -1024f, MaxHU = 3071f;

        public float[] Data;
        public int dimX, dimY, dimZ;
        public float scaleX, scaleY, scaleZ;
        public string DatasetName;

        private Texture3D _dataTexture;

        // One channel per voxel: the value mapped from HU -1024..3071 onto 0..1 (clamped), the range the
        // editor's HU scale and tissue window assume.
        public Texture GetDataTexture()
        {
            if (_dataTexture == null)
            {
                float[] normalised = new float[Data.Length];
                for (int i = 0; i < normalised.Length; i++)
                {
                    normalised[i] = Mathf.Clamp01((Data[i] - MinHU) / (MaxHU - MinHU));
                }
                _dataTexture = new Texture3D(dimX, dimY, dimZ, TextureFormat.RFloat, false) { wrapMode = TextureWrapMode.Clamp };
                _dataTexture.SetPixelData(normalised, 0);
                _dataTexture.Apply();
            }
            return _dataTexture;
        }

        // A 3D texture side can't exceed 2048 voxels: larger volumes are halved on every axis (each voxel the mean
        // of a 2x2x2 block) until they fit. The size in millimetres stays.
        public void FixDimensions()
        {
            while (Math.Max(dimX, Math.Max(dimY, dimZ)) > MaxDimension)
            {
                int nx = Math.Max(1, dimX / 2), ny = Math.Max(1, dimY / 2), nz = Math.Max(1, dimZ / 2);
                float[] data = new float[nx * ny * nz];
                for (int z = 0; z < nz; z++)
                for (int y = 0; y < ny; y++)
                for (int x = 0; x < nx; x++)
                {
                    float sum = 0;
                    for (int i = 0; i < 8; i++)
                    {
                        int sx = Math.Min(x * 2 + (i & 1), dimX - 1), sy = Math.Min(y * 2 + (i >> 1 & 1), dimY - 1), sz = Math.Min(z * 2 + (i >> 2), dimZ - 1);
                        sum += Data[sx + sy * dimX + sz * dimX * dimY];
                    }
                    data[x + y * nx + z * nx * ny] = sum / 8;
                }
                Data = data;
                dimX = nx;
                dimY = ny;
                dimZ = nz;
                _dataTexture = null;
            }
        }
    }
}

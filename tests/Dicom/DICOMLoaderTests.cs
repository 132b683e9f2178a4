/*
 * Writes a three-slice series with known raw values, imports it through DICOMLoader, and pumps
 * frames until either callback fires. It then checks the name, dimensions, physical scale and HU
 * values.
 */
using System.IO;
using UnityEngine;
using UnityVolumeRendering;
using Xunit;

namespace Program.Tests.Dicom
{
    public class DICOMLoaderTests : PlayerTest
    {
        [Fact]
        public void ImportingAThreeSliceSeriesGivesTheVolumeInHounsfieldUnits()
        {
            string folder = Path.Combine(DataDir, "Chest");
            // 4 columns, 3 rows, 3 slices; 0.5 mm pixels, 2 mm slices; HU = raw * 2 - 1000.
            DicomSeriesWriter.Write(folder, 4, 3, 3, 0.5, 2.0, 2.0, -1000.0, (x, y, z) => (short)(100 * z + 10 * y + x));

            VolumeDataset dataset = null;
            bool failed = false;
            DICOMLoader.ImportDICOMSlices(folder, d => dataset = d, () => failed = true);
            UnityPlayer.RunUntil(() => dataset != null || failed, 300);

            Assert.False(failed);
            Assert.NotNull(dataset);
            Assert.Equal("Chest", dataset.DatasetName);
            Assert.Equal((4, 3, 3), (dataset.dimX, dataset.dimY, dataset.dimZ));
            // Scale is the extent in mm: 4 columns × 0.5 = 2, 3 rows × 0.5 = 1.5, 3 slices × 2 =
            // 6.
            Assert.Equal(2f, dataset.scaleX, 3);
            Assert.Equal(1.5f, dataset.scaleY, 3);
            Assert.Equal(6f, dataset.scaleZ, 3);
            // Voxel (x=3, y=2, z=1): raw 123 → 246 - 1000.
            Assert.Equal(-754f, dataset.Data[3 + 2 * 4 + 1 * 12], 3);
            // Voxel 0 has raw 0, so its HU is 0 × 2 − 1000 = −1000.
            Assert.Equal(-1000f, dataset.Data[0], 3);
        }
    }
}

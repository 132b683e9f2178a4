// Stand-in for the volume-rendering package's importers: ImporterFactory and the DICOM image-sequence importer,
// which reads the files (openDicom stand-in), groups them into series by series instance UID, sorts each series'
// slices along the slice normal (else by instance number) and builds a VolumeDataset in HU with its spacing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using openDicom.DataStructure;
using openDicom.Encoding;
using openDicom.IO.Reader;
using UnityEngine;

namespace UnityVolumeRendering
{
    public enum ImageSequenceFormat { DICOM }

    public interface IImageSequenceSeries { }

    public interface IImageFileImporter
    {
        VolumeDataset Import(string filePath);
    }

    public interface IImageSequenceImporter
    {
        Task<IEnumerable<IImageSequenceSeries>> LoadSeriesAsync(IEnumerable<string> files);
        Task<VolumeDataset> ImportSeriesAsync(IImageSequenceSeries series);
        VolumeDataset LoadedDataset { get; }
    }

    public static class ImporterFactory
    {
        /// <summary>
        /// The format is ignored in this stub, which always returns a DICOMImporter; the package's
        /// factory picks the importer by format, though DICOM is the only value this enum has.
        /// </summary>
        public static IImageSequenceImporter CreateImageSequenceImporter(ImageSequenceFormat format) => new DICOMImporter();
    }

    // The work runs on the caller's thread and the tasks come back completed, so the callers' continuations
    // stay on the player loop.
    internal class DICOMImporter : IImageSequenceImporter
    {
        private sealed class Slice
        {
            public string File;
            public int Instance, Rows, Columns, BitsAllocated, BitsStored, PixelRepresentation;
            public double[] Position, Orientation, Spacing;
            public double Thickness, Between, Slope, Intercept;
            public byte[] Pixels;
        }

        private sealed class Series : IImageSequenceSeries
        {
            public readonly List<Slice> Slices = new List<Slice>();
        }

        public VolumeDataset LoadedDataset { get; private set; }

        public Task<IEnumerable<IImageSequenceSeries>> LoadSeriesAsync(IEnumerable<string> files)
        {
            List<Series> series = new List<Series>();
            Dictionary<string, Series> byUid = new Dictionary<string, Series>();
            foreach (string file in files)
            {
                Slice slice = ReadSlice(file, out string uid);
                if (slice == null)
                {
                    continue;
                }
                if (!byUid.TryGetValue(uid, out Series s))
                {
                    series.Add(byUid[uid] = s = new Series());
                }
                s.Slices.Add(slice);
            }
            return Task.FromResult<IEnumerable<IImageSequenceSeries>>(series);
        }

        public Task<VolumeDataset> ImportSeriesAsync(IImageSequenceSeries series)
        {
            List<Slice> all = ((Series)series).Slices;
            Slice first = all[0];
            double[] o = first.Orientation != null && first.Orientation.Length >= 6 ? first.Orientation : new double[] { 1, 0, 0, 0, 1, 0 };
            double[] normal = { o[1] * o[5] - o[2] * o[4], o[2] * o[3] - o[0] * o[5], o[0] * o[4] - o[1] * o[3] };
            bool byPosition = all.All(s => s.Position != null && s.Position.Length >= 3);
            List<Slice> slices = all.Where(s => s.Rows == first.Rows && s.Columns == first.Columns)
                .OrderBy(s => byPosition ? Dot(s.Position, normal) : 0).ThenBy(s => s.Instance).ToList();

            int w = first.Columns, h = first.Rows, d = slices.Count;
            float[] data = new float[w * h * d];
            for (int z = 0; z < d; z++)
            {
                Slice s = slices[z];
                int bytes = s.BitsAllocated / 8, stored = Math.Min(s.BitsStored, s.BitsAllocated);
                ulong mask = (1UL << stored) - 1;
                for (int i = 0; i < w * h; i++)
                {
                    ulong raw = 0;
                    for (int b = 0; b < bytes; b++)
                    {
                        raw |= (ulong)s.Pixels[i * bytes + b] << (8 * b);
                    }
                    raw &= mask;
                    long value = s.PixelRepresentation == 1 && (raw >> (stored - 1) & 1) == 1 ? (long)raw - (1L << stored) : (long)raw;
                    data[z * w * h + i] = (float)(value * s.Slope + s.Intercept);
                }
            }

            double spacingZ = byPosition && d > 1 ? Math.Abs(Dot(slices[d - 1].Position, normal) - Dot(slices[0].Position, normal)) / (d - 1) : 0;
            if (spacingZ <= 0)
            {
                spacingZ = first.Between > 0 ? first.Between : first.Thickness > 0 ? first.Thickness : 1;
            }
            VolumeDataset dataset = new VolumeDataset
            {
                Data = data,
                dimX = w,
                dimY = h,
                dimZ = d,
                scaleX = (float)((first.Spacing?.Length >= 2 ? first.Spacing[1] : 1) * w),
                scaleY = (float)((first.Spacing?.Length >= 2 ? first.Spacing[0] : 1) * h),
                scaleZ = (float)(spacingZ * d),
                DatasetName = Path.GetFileName(Path.GetDirectoryName(Path.GetFullPath(first.File))),
            };
            dataset.FixDimensions();
            LoadedDataset = dataset;
            return Task.FromResult(dataset);
        }

        // A file that isn't an uncompressed single-channel little-endian DICOM image is skipped with a warning.
        private static Slice ReadSlice(string file, out string seriesUid)
        {
            seriesUid = null;
            try
            {
                Sequence set;
                using (FileStream stream = File.OpenRead(file))
                {
                    set = Part10Reader.Read(stream);
                }
                if (set.TransferSyntax.Uid != TransferSyntax.ImplicitVRLittleEndian && set.TransferSyntax.Uid != TransferSyntax.ExplicitVRLittleEndian)
                {
                    throw new NotSupportedException("compressed transfer syntax " + set.TransferSyntax.Uid);
                }
                Dictionary<string, object[]> values = new Dictionary<string, object[]>();
                foreach (DataElement element in set)
                {
                    values[element.Tag.ToString()] = element.Value;
                }
                object[] Get(string tag) => values.TryGetValue(tag, out object[] v) ? v : null;
                double Number(string tag, double fallback) => Get(tag) is object[] v && v.Length > 0 && !(v[0] is string) ? Convert.ToDouble(v[0], CultureInfo.InvariantCulture) : fallback;
                double[] Numbers(string tag) => Get(tag)?.Select(v => Convert.ToDouble(v, CultureInfo.InvariantCulture)).ToArray();

                if (!(Get("(7FE0,0010)") is object[] pixels) || pixels.Length != 1 || Number("(0028,0002)", 1) != 1)
                {
                    throw new NotSupportedException("no single-channel pixel data");
                }
                Slice slice = new Slice
                {
                    File = file,
                    Instance = (int)Number("(0020,0013)", 0),
                    Rows = (int)Number("(0028,0010)", 0),
                    Columns = (int)Number("(0028,0011)", 0),
                    BitsAllocated = (int)Number("(0028,0100)", 16),
                    PixelRepresentation = (int)Number("(0028,0103)", 0),
                    Position = Numbers("(0020,0032)"),
                    Orientation = Numbers("(0020,0037)"),
                    Spacing = Numbers("(0028,0030)"),
                    Thickness = Number("(0018,0050)", 0),
                    Between = Number("(0018,0088)", 0),
                    Slope = Number("(0028,1053)", 1),
                    Intercept = Number("(0028,1052)", 0),
                    Pixels = (byte[])pixels[0],
                };
                slice.BitsStored = (int)Number("(0028,0101)", slice.BitsAllocated);
                if (slice.Rows * slice.Columns == 0 || slice.BitsAllocated % 8 != 0 || slice.BitsAllocated > 32 || slice.Pixels.Length < slice.Rows * slice.Columns * (slice.BitsAllocated / 8))
                {
                    throw new NotSupportedException("pixel data of " + slice.BitsAllocated + " bits does not fit " + slice.Rows + "x" + slice.Columns);
                }
                seriesUid = Get("(0020,000E)")?.FirstOrDefault() as string ?? "";
                return slice;
            }
            catch (Exception e)
            {
                Debug.LogWarning("DICOM import: skipped " + file + ": " + e.Message);
                return null;
            }
        }

        private static double Dot(double[] a, double[] b) => a[0] * b[0] + a[1] * b[1] + a[2] * b[2];
    }
}

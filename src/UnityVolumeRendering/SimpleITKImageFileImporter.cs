/*
 * Reads an image file through SimpleITK, converts its pixels to 32-bit floats and copies them into
 * a managed array inside a VolumeDataset. The physical scale on each axis is spacing times voxel
 * count, so a spacing of 0.5 with 256 voxels gives 128.
 */
using System.Runtime.InteropServices;

namespace UnityVolumeRendering
{
    public class SimpleITKImageFileImporter : IImageFileImporter
    {
        public VolumeDataset Import(string filePath)
        {
            itk.simple.ImageFileReader imageFileReader = new itk.simple.ImageFileReader();
            imageFileReader.SetFileName(filePath);
            itk.simple.Image image = imageFileReader.Execute();
            image = itk.simple.SimpleITK.Cast(image, itk.simple.PixelIDValueEnum.sitkFloat32);
            itk.simple.VectorUInt32 imageSize = image.GetSize();
            // The buffer length is the product of all dimension sizes; for example, 256×256×100
            // gives 6,553,600 floats. Reading imageSize[2] below requires at least three
            // dimensions.
            int bufferSize = 1;
            for (int i = 0; i < image.GetDimension(); i++)
            {
                bufferSize *= (int)imageSize[i];
            }
            float[] dataArray = new float[bufferSize];
            Marshal.Copy(image.GetBufferAsFloat(), dataArray, 0, bufferSize);
            
            itk.simple.VectorDouble spacing = image.GetSpacing();

            VolumeDataset dataset = new VolumeDataset();
            dataset.Data = dataArray;
            dataset.dimX = (int)imageSize[0];
            dataset.dimY = (int)imageSize[1];
            dataset.dimZ = (int)imageSize[2];
            try
            {
                // The dataset is named after the folder that holds the file. If that throws, the
                // name falls back to the last '/' segment of the path.
                string n = System.IO.Path.GetDirectoryName(filePath);
                dataset.DatasetName = n;
            }
            catch
            {
                var temp = filePath.Split('/');
                dataset.DatasetName = temp[temp.Length - 1];
            }
            dataset.scaleX = (float)(spacing[0] * imageSize[0]);
            dataset.scaleY = (float)(spacing[1] * imageSize[1]);
            dataset.scaleZ = (float)(spacing[2] * imageSize[2]);
            dataset.FixDimensions();
            return dataset;
        }
    }
}

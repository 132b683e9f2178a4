// Stand-in for SimpleITK's C# binding (itk.simple): only the members SimpleITKImageFileImporter calls. No image
// library is here, so reading a file fails with NotSupportedException.
using System;

namespace itk.simple
{
    public enum PixelIDValueEnum { sitkFloat32 }

    public class ImageFileReader
    {
        private string _fileName;

        public void SetFileName(string fileName) => _fileName = fileName;
        public Image Execute() => throw new NotSupportedException("SimpleITK is not available to read " + _fileName);
    }

    public static class SimpleITK
    {
        /// <summary>
        /// Returns the same image unchanged, unlike SimpleITK, which returns a new image converted
        /// to the requested pixel type.
        /// </summary>
        public static Image Cast(Image image, PixelIDValueEnum pixelId) => image;
    }

    public class Image
    {
        private Image() { }

        public VectorUInt32 GetSize() => throw new NotSupportedException();
        public uint GetDimension() => throw new NotSupportedException();
        public VectorDouble GetSpacing() => throw new NotSupportedException();
        public IntPtr GetBufferAsFloat() => throw new NotSupportedException();
    }

    public class VectorUInt32
    {
        public uint this[int index] => throw new NotSupportedException();
    }

    public class VectorDouble
    {
        public double this[int index] => throw new NotSupportedException();
    }
}

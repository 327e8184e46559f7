// Stand-in for the Windows Runtime's Windows.Graphics.Imaging, which no package registry serves
// here. There is no imaging codec on this machine: encoding, decoding and converting throw
// NotSupportedException.
using System;
using System.Threading.Tasks;
using Windows.Storage.Streams;

namespace Windows.Graphics.Imaging
{
    public enum BitmapPixelFormat
    {
        Unknown = 0,
        Bgra8 = 87,
        Nv12 = 103
    }

    public enum BitmapAlphaMode
    {
        Ignore = 2
    }

    public enum BitmapRotation
    {
        None = 0,
        Clockwise90Degrees = 1,
        Clockwise180Degrees = 2,
        Clockwise270Degrees = 3
    }

    public sealed class BitmapTransform
    {
        public BitmapRotation Rotation { get; set; }
    }

    public sealed class SoftwareBitmap : IDisposable
    {
        public BitmapPixelFormat BitmapPixelFormat { get; set; }

        public static SoftwareBitmap Convert(SoftwareBitmap source, BitmapPixelFormat format)
        {
            throw new NotSupportedException("No imaging codec on this machine.");
        }

        public void Dispose()
        {
        }
    }

    public sealed class BitmapEncoder
    {
        public static Guid JpegEncoderId { get; } = new Guid("1a34f5c1-4a5a-46dc-b644-1f4567e7a676");

        public BitmapTransform BitmapTransform { get; } = new BitmapTransform();

        public static Task<BitmapEncoder> CreateAsync(Guid encoderId, IRandomAccessStream stream)
        {
            throw new NotSupportedException("No imaging codec on this machine.");
        }

        public void SetSoftwareBitmap(SoftwareBitmap bitmap)
        {
            throw new NotSupportedException("No imaging codec on this machine.");
        }

        public Task FlushAsync()
        {
            throw new NotSupportedException("No imaging codec on this machine.");
        }
    }

    public sealed class BitmapDecoder
    {
        public static Guid JpegDecoderId { get; } = new Guid("9456a480-e88b-43ea-9e73-0b2d9b71b1ca");

        public static Task<BitmapDecoder> CreateAsync(Guid decoderId, IRandomAccessStream stream)
        {
            throw new NotSupportedException("No imaging codec on this machine.");
        }

        public Task<SoftwareBitmap> GetSoftwareBitmapAsync(BitmapPixelFormat format, BitmapAlphaMode alphaMode)
        {
            throw new NotSupportedException("No imaging codec on this machine.");
        }
    }
}

// Stand-in for the Windows Runtime's Windows.Media.Capture, .Devices, .MediaProperties and
// .FaceAnalysis, which no package registry serves here. There is no camera and no face detection
// engine on this machine: the calls that need one throw NotSupportedException.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Graphics.Imaging;
using Windows.Media.Devices;
using Windows.Media.MediaProperties;
using Windows.Storage.Streams;

namespace Windows.Media.Devices
{
    public enum CaptureUse
    {
        None = 0,
        Photo = 1
    }

    public sealed class VideoDeviceController
    {
        public CaptureUse PrimaryUse { get; set; }
    }
}

namespace Windows.Media.MediaProperties
{
    public enum MediaPixelFormat
    {
        Bgra8 = 1
    }

    public sealed class ImageEncodingProperties
    {
        public static ImageEncodingProperties CreateJpeg()
        {
            return new ImageEncodingProperties();
        }

        public static ImageEncodingProperties CreateUncompressed(MediaPixelFormat format)
        {
            return new ImageEncodingProperties();
        }
    }
}

namespace Windows.Media.Capture
{
    public enum PhotoCaptureSource
    {
        Auto = 0,
        VideoPreview = 1
    }

    public enum StreamingCaptureMode
    {
        Video = 2
    }

    public enum MediaCategory
    {
        Other = 0
    }

    public sealed class MediaCaptureInitializationSettings
    {
        public string VideoDeviceId { get; set; }
        public PhotoCaptureSource PhotoCaptureSource { get; set; }
        public StreamingCaptureMode StreamingCaptureMode { get; set; }
        public MediaCategory MediaCategory { get; set; }
    }

    public sealed class CapturedFrame
    {
        public SoftwareBitmap SoftwareBitmap { get; set; }
    }

    public sealed class CapturedPhoto
    {
        public CapturedFrame Frame { get; set; }
    }

    public sealed class LowLagPhotoCapture
    {
        public Task<CapturedPhoto> CaptureAsync()
        {
            throw new NotSupportedException("No camera on this machine.");
        }

        public Task FinishAsync()
        {
            return Task.CompletedTask;
        }
    }

    public sealed class MediaCapture : IDisposable
    {
        public VideoDeviceController VideoDeviceController { get; } = new VideoDeviceController();

        public Task InitializeAsync(MediaCaptureInitializationSettings settings)
        {
            throw new NotSupportedException("No camera on this machine: " + settings.VideoDeviceId);
        }

        public Task<LowLagPhotoCapture> PrepareLowLagPhotoCaptureAsync(ImageEncodingProperties type)
        {
            throw new NotSupportedException("No camera on this machine.");
        }

        public Task CapturePhotoToStreamAsync(ImageEncodingProperties type, IRandomAccessStream stream)
        {
            throw new NotSupportedException("No camera on this machine.");
        }

        public void Dispose()
        {
        }
    }
}

namespace Windows.Media.FaceAnalysis
{
    public sealed class DetectedFace
    {
    }

    public sealed class FaceDetector
    {
        public static Task<FaceDetector> CreateAsync()
        {
            throw new NotSupportedException("No face detection engine on this machine.");
        }

        public Task<IList<DetectedFace>> DetectFacesAsync(SoftwareBitmap image)
        {
            throw new NotSupportedException("No face detection engine on this machine.");
        }
    }
}

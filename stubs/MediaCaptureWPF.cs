// Stand-in for MediaCaptureWPF's CapturePreview, which no package registry serves here. There is no
// camera and no preview renderer on this machine: starting a preview throws NotSupportedException.
using System;
using System.Threading.Tasks;
using Windows.Media.Capture;

namespace MediaCaptureWPF
{
    public sealed class CapturePreview : IDisposable
    {
        public CapturePreview(MediaCapture capture)
        {
        }

        public Task StartAsync()
        {
            throw new NotSupportedException("No preview renderer on this machine.");
        }

        public Task StopAsync()
        {
            return Task.CompletedTask;
        }

        public void Dispose()
        {
        }
    }
}

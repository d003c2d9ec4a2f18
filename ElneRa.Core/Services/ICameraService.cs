/*
 * Declares camera control, where setup takes callbacks for showing images, stopping QR scans and
 * analysing frames, plus contrast and grayscale options.
 */
using System;
using System.Drawing;
using System.Windows.Media.Imaging;
using AForge.Imaging.Filters;

namespace ElneRa.Core.Services
{
    public interface ICameraService
    {
        void SetupVideoAndCapture(Action<BitmapImage> showImage, Action stopQrScan, Action<Bitmap> analyzeFrame, ContrastCorrection contrastCorrection, bool grayScale);
        
        void Start();
        void Stop();
    }
}

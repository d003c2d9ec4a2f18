using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;
using AForge.Imaging.Filters;
using AForge.Video;
using AForge.Video.DirectShow;

namespace ElneRa.Core.Services
{
    /// <summary>
    /// Runs the first video input device. Each frame is shown, then handed to the analyser after
    /// the contrast filter and grey scale. Stop ends the frames and then runs the stop callback;
    /// it may be called from the analyser, on the frame thread.
    /// </summary>
    public class CameraService : ICameraService
    {
        private readonly object _lock = new object();
        private VideoCaptureDevice _videoSource;

        private Action<BitmapImage> _showImage;
        private Action _stop;
        private Action<Bitmap> _analyzeFrame;
        private ContrastCorrection _contrastCorrection;
        private bool _grayScale;

        public void SetupVideoAndCapture(Action<BitmapImage> showImage, Action stopQrScan, Action<Bitmap> analyzeFrame, ContrastCorrection contrastCorrection, bool grayScale)
        {
            _showImage = showImage;
            _stop = stopQrScan;
            _analyzeFrame = analyzeFrame;
            _contrastCorrection = contrastCorrection;
            _grayScale = grayScale;
        }

        public void Start()
        {
            lock (_lock)
            {
                if (_videoSource != null) { return; }

                var devices = new FilterInfoCollection(FilterCategory.VideoInputDevice);
                if (devices.Count == 0)
                {
                    Logger.Log("No camera found");
                    return;
                }

                _videoSource = new VideoCaptureDevice(devices[0].MonikerString);
                _videoSource.NewFrame += OnNewFrame;
                _videoSource.Start();
            }
        }

        /// <summary>
        /// Does not wait for the frame thread, which may be the caller. A frame already being
        /// handled is not shown once Stop has begun, so the stop callback sees the last frame shown.
        /// </summary>
        public void Stop()
        {
            VideoCaptureDevice source;
            lock (_lock)
            {
                source = _videoSource;
                _videoSource = null;
            }

            // Only a running camera has a frame for the stop callback.
            if (source == null) { return; }

            source.NewFrame -= OnNewFrame;
            source.SignalToStop();
            _stop?.Invoke();
        }

        private void OnNewFrame(object sender, NewFrameEventArgs eventArgs)
        {
            try
            {
                var image = ToBitmapImage(eventArgs.Frame);
                lock (_lock)
                {
                    if (sender != _videoSource) { return; }
                    _showImage?.Invoke(image);
                }

                if (_analyzeFrame == null) { return; }

                var frame = _contrastCorrection != null ? _contrastCorrection.Apply(eventArgs.Frame) : new Bitmap(eventArgs.Frame);
                if (_grayScale)
                {
                    var grey = Grayscale.CommonAlgorithms.BT709.Apply(frame);
                    frame.Dispose();
                    frame = grey;
                }

                using (frame)
                {
                    _analyzeFrame(frame);
                }
            }
            catch (Exception e)
            {
                Logger.Log("Could not handle a camera frame", e);
            }
        }

        /// <summary>
        /// Frozen, so the view can use it whichever thread the frame came from.
        /// </summary>
        private static BitmapImage ToBitmapImage(Bitmap frame)
        {
            using (var stream = new MemoryStream())
            {
                frame.Save(stream, ImageFormat.Bmp);
                stream.Position = 0;

                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
                image.Freeze();
                return image;
            }
        }
    }
}

// Stands in for AForge.NET's DirectShow VideoCaptureDevice: serves the image files of its folder as frames.
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;

namespace AForge.Video.DirectShow
{
    /// <summary>
    /// Cycles through the folder's .jpg, .jpeg, .png and .bmp files in name order at five frames a
    /// second on a background thread, reading the folder again for every frame.
    /// </summary>
    public class VideoCaptureDevice
    {
        private const int FrameInterval = 200;
        private static readonly string[] Extensions = { ".jpg", ".jpeg", ".png", ".bmp" };

        private readonly string _folder;
        private Thread _thread;
        private volatile bool _stopRequested;

        public VideoCaptureDevice(string deviceMoniker)
        {
            _folder = deviceMoniker;
        }

        public event NewFrameEventHandler NewFrame;

        public void Start()
        {
            if (_thread != null && _thread.IsAlive) { return; }

            _stopRequested = false;
            _thread = new Thread(Run) { IsBackground = true, Name = "VideoCaptureDevice" };
            _thread.Start();
        }

        /// <summary>The thread ends after the frame it is delivering, if any.</summary>
        public void SignalToStop()
        {
            _stopRequested = true;
        }

        private void Run()
        {
            var index = 0;
            while (!_stopRequested)
            {
                var files = Directory.Exists(_folder)
                    ? Directory.GetFiles(_folder).Where(f => Extensions.Contains(Path.GetExtension(f).ToLowerInvariant())).OrderBy(f => f, StringComparer.Ordinal).ToArray()
                    : new string[0];
                if (files.Length > 0)
                {
                    var frame = Load(files[index++ % files.Length]);
                    if (frame != null)
                    {
                        using (frame)
                        {
                            NewFrame?.Invoke(this, new NewFrameEventArgs(frame));
                        }
                    }
                }

                Thread.Sleep(FrameInterval);
            }
        }

        /// <summary>A copy, so the file is not held open; an unreadable file gives no frame.</summary>
        private static Bitmap Load(string path)
        {
            try
            {
                using (var file = new Bitmap(path))
                {
                    return new Bitmap(file);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}

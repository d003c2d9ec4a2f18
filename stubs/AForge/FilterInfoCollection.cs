// Stands in for AForge.NET's DirectShow device list: the camera is a folder of images named by ELNERA_CAMERA_FOLDER.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

namespace AForge.Video.DirectShow
{
    public static class FilterCategory
    {
        /// <summary>DirectShow's video input device category.</summary>
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11D0-BD3B-00A0C911CE86");
    }

    public class FilterInfo
    {
        public FilterInfo(string monikerString)
        {
            MonikerString = monikerString;
        }

        /// <summary>The folder the camera's frames are read from.</summary>
        public string MonikerString { get; }
    }

    /// <summary>
    /// Lists one video input device when ELNERA_CAMERA_FOLDER names an existing folder, none
    /// otherwise.
    /// </summary>
    public class FilterInfoCollection : ReadOnlyCollection<FilterInfo>
    {
        public FilterInfoCollection(Guid category)
            : base(Find(category))
        {
        }

        private static IList<FilterInfo> Find(Guid category)
        {
            var folder = Environment.GetEnvironmentVariable("ELNERA_CAMERA_FOLDER");
            if (category != FilterCategory.VideoInputDevice || string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                return new List<FilterInfo>();
            }

            return new List<FilterInfo> { new FilterInfo(Path.GetFullPath(folder)) };
        }
    }
}

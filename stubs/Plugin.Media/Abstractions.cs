// Stand-in for the media plug-in's abstractions (not served): the members the app calls.
using System;
using System.IO;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize
    {
        Small,
        Custom
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
        public int CustomPhotoSize { get; set; }
    }

    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
        public PhotoSize PhotoSize { get; set; }
        public int CustomPhotoSize { get; set; }
    }

    public class MediaFile : IDisposable
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Stream GetStream()
        {
            return File.OpenRead(Path);
        }

        /// <summary>Holds no handle of its own: each stream GetStream opens is its caller's to close.</summary>
        public void Dispose()
        {
        }
    }
}

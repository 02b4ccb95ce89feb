// Stand-in for the media plug-in's abstractions (not served): the members the app calls.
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

    public class MediaFile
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
    }
}

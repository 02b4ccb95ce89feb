// Stand-in for the file-picker plug-in (the phone's file browser), which is not served: only the
// members the app calls. The file picked is whatever the host hands over through HostPick, read from disk.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.FilePicker.Abstractions;

namespace Plugin.FilePicker
{
    public static class CrossFilePicker
    {
        public static FilePickerImplementation Current { get; } = new FilePickerImplementation();

        /// <summary>
        /// Set by the host (the phone stand-in or a test): returns the path of the file the user
        /// picks, or null when the user cancels. Unset, every pick is cancelled.
        /// </summary>
        public static Func<string> HostPick { get; set; }
    }

    public class FilePickerImplementation
    {
        public Task<FileData> PickFile()
        {
            var path = CrossFilePicker.HostPick?.Invoke();
            if (string.IsNullOrEmpty(path))
                return Task.FromResult<FileData>(null);
            return Task.FromResult(new FileData(path, Path.GetFileName(path), File.ReadAllBytes(path)));
        }
    }
}

namespace Plugin.FilePicker.Abstractions
{
    public class FileData
    {
        public FileData(string filePath, string fileName, byte[] dataArray)
        {
            FilePath = filePath;
            FileName = fileName;
            DataArray = dataArray;
        }

        public string FilePath { get; }
        public string FileName { get; }
        public byte[] DataArray { get; }
    }
}

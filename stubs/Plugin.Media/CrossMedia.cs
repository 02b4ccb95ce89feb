// Stand-in for the media plug-in (phone gallery and camera), which is not served: only the members the
// app calls. The photo picked or taken is whatever file the host hands over through HostPick.
using System;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static MediaImplementation Current { get; } = new MediaImplementation();

        /// <summary>
        /// Set by the host (the phone stand-in or a test): returns the path of the file the user
        /// picks or photographs, or null when the user cancels. Unset, every pick is cancelled.
        /// </summary>
        public static Func<string> HostPick { get; set; }
    }

    public class MediaImplementation
    {
        public bool IsPickPhotoSupported => true;

        public bool IsCameraAvailable => true;

        public bool IsTakePhotoSupported => true;

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
        {
            return Task.FromResult(Pick());
        }

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            return Task.FromResult(Pick());
        }

        static MediaFile Pick()
        {
            var path = CrossMedia.HostPick?.Invoke();
            return string.IsNullOrEmpty(path) ? null : new MediaFile(path);
        }
    }
}

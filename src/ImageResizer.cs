using System;
using System.Threading.Tasks;
using SkiaSharp;

namespace Financial
{
    public static class ImageResizer
    {
        /// <summary>
        /// Scales the picture down, keeping its aspect ratio, until it fits within width by height,
        /// and returns it as JPEG. A picture that already fits keeps its size.
        /// </summary>
        public static Task<byte[]> ResizeImage(byte[] imageData, float width, float height)
        {
            return Task.Run(() =>
            {
                using (var original = SKBitmap.Decode(imageData))
                {
                    var ratio = Math.Min(1f, Math.Min(width / original.Width, height / original.Height));
                    var info = new SKImageInfo(Math.Max(1, (int)Math.Round(original.Width * ratio)), Math.Max(1, (int)Math.Round(original.Height * ratio)));
                    using (var resized = original.Resize(info, new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear)))
                    using (var image = SKImage.FromBitmap(resized))
                    using (var data = image.Encode(SKEncodedImageFormat.Jpeg, 90))
                    {
                        return data.ToArray();
                    }
                }
            });
        }
    }
}

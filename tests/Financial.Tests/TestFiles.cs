/*
 * Writes files into one temporary folder, which is created once per test run by the static
 * initializer. The tests hand the returned paths to the app as gallery, camera or file picks. A
 * picture's name comes from its size and format, so a second call with the same arguments
 * overwrites the first file.
 */
using System.IO;
using SkiaSharp;

namespace Financial.Tests
{
    /// <summary>Files on disk for the gallery, camera and file browser to hand the app.</summary>
    static class TestFiles
    {
        static readonly string folder = Directory.CreateTempSubdirectory("financial-tests").FullName;

        public static string Picture(int width, int height, SKEncodedImageFormat format = SKEncodedImageFormat.Png)
        {
            var path = Path.Combine(folder, $"{width}x{height}.{format}");
            using (var bitmap = new SKBitmap(width, height))
            {
                // Fills the whole bitmap with one color, then encodes it at quality 90 in the
                // requested format.
                bitmap.Erase(SKColors.SteelBlue);
                System.IO.File.WriteAllBytes(path, bitmap.Encode(format, 90).ToArray());
            }
            return path;
        }

        public static string File(string name, string text)
        {
            var path = Path.Combine(folder, name);
            // Writes the text as the whole file content, replacing any file already at that path.
            System.IO.File.WriteAllText(path, text);
            return path;
        }
    }
}

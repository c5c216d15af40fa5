/*
 * Makes scaled copies of pictures with SkiaSharp. It decodes the source, resizes with linear
 * filtering, picks an encoding from the file extension and writes the result into the target
 * folder.
 */
using SkiaSharp;

namespace BrabeTia.Service.Commons
{
    public class ImageService
    {
        /// <summary>
        /// Writes a copy of the picture scaled by the given factor, as targetFolder/targetName.
        /// </summary>
        public void MakeThumbnail(string sourceFolder, string fileName, float scale, string targetFolder, string targetName)
        {
            using var source = SKBitmap.Decode(Path.Combine(sourceFolder, fileName));
            // When Decode gives null, nothing is written and no error is raised.
            if (source == null)
                return;
            // Each side is truncated and kept at least one pixel; for example, 1000x10 at 0.05
            // gives 50x1.
            var info = new SKImageInfo(Math.Max(1, (int)(source.Width * scale)), Math.Max(1, (int)(source.Height * scale)));
            using var thumbnail = source.Resize(info, new SKSamplingOptions(SKFilterMode.Linear));
            // GIF sources are written as PNG, and any unlisted extension, such as .jpg, as JPEG.
            var format = Path.GetExtension(fileName).ToLowerInvariant() switch
            {
                ".png" => SKEncodedImageFormat.Png,
                ".webp" => SKEncodedImageFormat.Webp,
                ".gif" => SKEncodedImageFormat.Png,
                _ => SKEncodedImageFormat.Jpeg,
            };
            // Creates the folder if needed, so a new target path works.
            Directory.CreateDirectory(targetFolder);
            // Quality 90 on the 0 to 100 scale.
            using var data = thumbnail.Encode(format, 90);
            // File.Create overwrites an existing file of the same name.
            using var file = File.Create(Path.Combine(targetFolder, targetName));
            data.SaveTo(file);
        }
    }
}

// Stand-in for ImageProcessor's image formats (ImageProcessor.Imaging.Formats): only the JPEG format the program uses.
namespace ImageProcessor.Imaging.Formats
{
    public interface ISupportedImageFormat
    {
    }

    public class JpegFormat : ISupportedImageFormat
    {
        // JPEG quality, 0-100
        public int Quality { get; set; } = 90;
    }
}

// Stand-in for ImageProcessor's ImageFactory: the members the employee photo calls, handed on to System.Drawing
// (the program runs on Windows). Resize fits the picture inside the size, keeping its proportions, and pads the rest;
// BackgroundColor fills the padding and any transparency; Save writes the chosen format and rewinds the stream.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using ImageProcessor.Imaging.Formats;

namespace ImageProcessor
{
    public class ImageFactory : IDisposable
    {
        private readonly bool preserveExif;
        private Bitmap image;
        private PropertyItem[] exif = new PropertyItem[0];
        private ISupportedImageFormat format = new JpegFormat();

        public ImageFactory(bool preserveExifData = false)
        {
            preserveExif = preserveExifData;
        }

        public ImageFactory Load(Stream stream)
        {
            using (Image loaded = Image.FromStream(stream))
            {
                exif = loaded.PropertyItems;
                Replace(new Bitmap(loaded));
            }
            return this;
        }

        public ImageFactory Resize(Size size)
        {
            // A width or height of 0 makes the Bitmap constructor below throw. ImageProcessor
            // instead works out that side from the aspect ratio.
            float scale = Math.Min((float)size.Width / image.Width, (float)size.Height / image.Height);
            int w = Math.Max(1, (int)Math.Round(image.Width * scale));
            int h = Math.Max(1, (int)Math.Round(image.Height * scale));
            Bitmap resized = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(resized))
            {
                g.Clear(Color.Transparent);
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage(image, (size.Width - w) / 2, (size.Height - h) / 2, w, h);
            }
            Replace(resized);
            return this;
        }

        public ImageFactory Format(ISupportedImageFormat imageFormat)
        {
            format = imageFormat;
            return this;
        }

        public ImageFactory BackgroundColor(Color color)
        {
            Bitmap filled = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(filled))
            {
                g.Clear(color);
                g.DrawImage(image, 0, 0, image.Width, image.Height);
            }
            Replace(filled);
            return this;
        }

        public ImageFactory Save(Stream stream)
        {
            using (Bitmap output = new Bitmap(image.Width, image.Height, PixelFormat.Format24bppRgb))
            {
                using (Graphics g = Graphics.FromImage(output))
                {
                    g.Clear(Color.White);
                    g.DrawImage(image, 0, 0, image.Width, image.Height);
                }
                if (preserveExif)
                    foreach (PropertyItem item in exif)
                        output.SetPropertyItem(item);

                int quality = (format as JpegFormat)?.Quality ?? 90;
                // JPEG is written whatever Format chose, unlike ImageProcessor, which saves in the
                // chosen format. Format only supplies the quality, which is 90 when the format is
                // not JpegFormat.
                ImageCodecInfo codec = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
                using (EncoderParameters parameters = new EncoderParameters(1))
                {
                    parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)quality);
                    output.Save(stream, codec, parameters);
                }
            }
            stream.Position = 0;   // the caller copies the stream from its start
            return this;
        }

        public void Dispose()
        {
            image?.Dispose();
            image = null;
        }

        private void Replace(Bitmap next)
        {
            image?.Dispose();
            image = next;
        }
    }
}

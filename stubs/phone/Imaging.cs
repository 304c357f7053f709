// Stand-in of Silverlight's bitmap decoding and the phone's SaveJpeg: decoding, resizing and JPEG encoding
// are done for real by SkiaSharp.
using System;
using System.IO;
using SkiaSharp;

namespace System.Windows.Media.Imaging
{
    public partial class BitmapImage
    {
        internal SKBitmap bitmap;
        public int PixelWidth { get { return bitmap == null ? 0 : bitmap.Width; } }
        public int PixelHeight { get { return bitmap == null ? 0 : bitmap.Height; } }

        public void SetSource(Stream streamSource)
        {
            var ms = new MemoryStream();
            streamSource.CopyTo(ms);
            bitmap = SKBitmap.Decode(ms.ToArray());
            if (bitmap == null) throw new Exception("Unsupported image format");
        }
    }

    public class WriteableBitmap : BitmapSource
    {
        readonly SKBitmap bitmap;
        public WriteableBitmap(BitmapSource source) { bitmap = ((BitmapImage)source).bitmap; }
        public int PixelWidth { get { return bitmap.Width; } }
        public int PixelHeight { get { return bitmap.Height; } }

        /// <summary>Scales the bitmap to targetWidth x targetHeight and writes it as JPEG.</summary>
        public void SaveJpeg(Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
        {
            using (var scaled = bitmap.Resize(new SKImageInfo(targetWidth, targetHeight), new SKSamplingOptions(SKFilterMode.Linear)))
            using (var data = scaled.Encode(SKEncodedImageFormat.Jpeg, quality))
                data.SaveTo(targetStream);
        }
    }
}

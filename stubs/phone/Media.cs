// Stand-in of Silverlight's System.Windows.Media: brushes, colours, fonts and image sources. It renders nothing.
using System;

namespace System.Windows.Media
{
    public struct Color
    {
        /// <summary>
        /// A, R, G and B are public fields in this stub, whereas Silverlight's Color exposes them
        /// as properties.
        /// </summary>
        public byte A, R, G, B;
        public static Color FromArgb(byte a, byte r, byte g, byte b) { return new Color { A = a, R = r, G = g, B = b }; }
    }

    public static class Colors
    {
        public static Color Black { get { return Color.FromArgb(255, 0, 0, 0); } }
        public static Color Green { get { return Color.FromArgb(255, 0, 128, 0); } }
    }

    public class Brush { }
    public class SolidColorBrush : Brush
    {
        public Color Color { get; set; }
        public SolidColorBrush() { }
        public SolidColorBrush(Color c) { Color = c; }
    }

    public class ImageSource { }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapSource : ImageSource { }

    public partial class BitmapImage : BitmapSource
    {
        public Uri UriSource { get; set; }
        public BitmapImage() { }
        /// <summary>App art: only the address is kept.</summary>
        public BitmapImage(Uri uri) { UriSource = uri; }
        public override string ToString() { return UriSource != null ? UriSource.OriginalString : "(image)"; }
    }
}

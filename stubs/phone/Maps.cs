// Stand-in of the Bing Maps control (Microsoft.Phone.Controls.Maps): Map keeps Center, ZoomLevel and Children,
// raises its view events, and works out BoundingRectangle from Center and ZoomLevel for a phone-sized view
// (480 x 800 pixels, Web Mercator with 256-pixel tiles). It renders nothing and fetches no tiles.
using System;
using System.Collections.ObjectModel;
using System.Device.Location;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PhoneStub;

namespace Microsoft.Phone.Controls.Maps
{
    public class MapEventArgs : EventArgs { }

    public class LocationRect
    {
        public double North { get; set; }
        public double South { get; set; }
        public double East { get; set; }
        public double West { get; set; }
        public GeoCoordinate Center { get { return new GeoCoordinate((North + South) / 2, (East + West) / 2); } }
    }

    public class MapLayerCollection : Collection<UIElement>
    {
        readonly Map owner;
        internal MapLayerCollection(Map owner) { this.owner = owner; }
        protected override void InsertItem(int index, UIElement item) { base.InsertItem(index, item); owner.Adopt(item); }
    }

    public class Map : Control
    {
        GeoCoordinate center = new GeoCoordinate(0, 0);
        double zoomLevel = 1;
        public MapLayerCollection Children { get; }
        public Visibility ZoomBarVisibility { get; set; }
        public event EventHandler<MapEventArgs> ViewChangeEnd;

        public Map() { Children = new MapLayerCollection(this); }

        public GeoCoordinate Center { get { return center; } set { center = value; ViewChanged(); } }
        public double ZoomLevel { get { return zoomLevel; } set { zoomLevel = value; ViewChanged(); } }

        /// <summary>A view change ends on the UI queue, as the control's animation does.</summary>
        void ViewChanged()
        {
            Handset.Dispatcher.Post(() => { if (ViewChangeEnd != null) ViewChangeEnd(this, new MapEventArgs()); });
        }

        public LocationRect BoundingRectangle
        {
            get
            {
                // The view size is fixed at 480 by 800 pixels, whereas the real control's
                // rectangle follows its actual size on screen. At zoom 1 the scale is 512 pixels,
                // so the 480-pixel width spans 480 / 512 × 360 = 337.5 degrees of longitude.
                double scale = 256 * Math.Pow(2, zoomLevel);
                double x = (center.Longitude + 180) / 360 * scale;
                double s = Math.Sin(center.Latitude * Math.PI / 180);
                double y = (0.5 - Math.Log((1 + s) / (1 - s)) / (4 * Math.PI)) * scale;
                Func<double, double> lat = py => 90 - 360 * Math.Atan(Math.Exp((py / scale - 0.5) * 2 * Math.PI)) / Math.PI;
                return new LocationRect
                {
                    West = (x - 240) / scale * 360 - 180,
                    East = (x + 240) / scale * 360 - 180,
                    North = lat(y - 400),
                    South = lat(y + 400),
                };
            }
        }

        internal override string Show() { return "centre " + center + ", zoom " + zoomLevel + ", " + Children.Count + " children"; }
    }

    [ContentProperty("Content")]
    public class Pushpin : ContentControl
    {
        public GeoCoordinate Location { get; set; }
        internal override string Show() { return Content + (Location != null ? " @" + Location : ""); }
    }

    public class TileSource
    {
        public string UriFormat { get; set; }
        public TileSource() { }
        public TileSource(string uriFormat) { UriFormat = uriFormat; }
        public virtual Uri GetUri(int x, int y, int zoomLevel) { return null; }
    }

    public class MapTileLayer : FrameworkElement
    {
        public Collection<TileSource> TileSources { get; } = new Collection<TileSource>();
    }
}

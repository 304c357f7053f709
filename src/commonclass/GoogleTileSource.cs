using System;
using Microsoft.Phone.Controls.Maps;

namespace mibeRio.commonclass
{
    /// <summary>
    /// Map tiles from Google for the map control, in one of the GoogleTileSourceType layers
    /// (street by default).
    /// </summary>
    public class GoogleTileSource : TileSource
    {
        private static readonly string[] layers = { "m", "y", "s", "t", "p", "h", "r" };
        private int _server;

        public GoogleTileSourceType TileSourceType { get; set; }

        public GoogleTileSource()
            : base("http://mt{0}.google.com/vt/lyrs={1}&z={2}&x={3}&y={4}")
        {
            TileSourceType = GoogleTileSourceType.Street;
        }

        public override Uri GetUri(int x, int y, int zoomLevel)
        {
            _server = (_server + 1) % 4;
            return new Uri(string.Format(UriFormat, _server, layers[(int)TileSourceType], zoomLevel, x, y));
        }
    }
}

/*
 * Shows a map centered on the stored coordinates, with a black pin labelled 我在這裡. The constructor
 * adds a GoogleTileSource layer, sets zoom level 15 and parses Settings.Latitude and
 * Settings.Longitude with Double.Parse. Both must therefore hold numbers in the current culture's
 * format before navigation, or construction throws.
 */
using Microsoft.Phone.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls.Maps;
using System.Device.Location;
using mibeRio.commonclass;
using mibeRio.commonClass;


namespace mibeRio.pages
{
    /// <summary>
    /// 回傳座標資訊的地圖
    /// </summary>
    public partial class mapView : PhoneApplicationPage
    {
        public mapView()
        {
            InitializeComponent();
            MapTileLayer tileLayerMap = new MapTileLayer();
            GoogleTileSource s = new GoogleTileSource();
            
            tileLayerMap.TileSources.Add(s);
            map1.Children.Add(tileLayerMap);

            map1.ZoomLevel = 15;
            double latitude = Double.Parse(Settings.Latitude.Value);
            double longitude = Double.Parse(Settings.Longitude.Value); 

            map1.Center = new GeoCoordinate(latitude, longitude);
            Pushpin pANPPP = new Pushpin();
            pANPPP.Location = new GeoCoordinate(latitude, longitude);
            pANPPP.Background = new SolidColorBrush(Colors.Black);
            pANPPP.Content = "我在這裡";
            map1.Children.Add(pANPPP);
            map1.ZoomBarVisibility = Visibility.Visible;
        }
    }
}

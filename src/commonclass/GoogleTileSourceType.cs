/*
 * Lists seven map tile styles, covering base maps, hybrid views and overlay-only layers.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls.Maps;

using Microsoft.Phone.Controls.Maps.Platform;   
using System.IO.IsolatedStorage;  
namespace mibeRio.commonclass
{
    // map types of the google tile source  
    public enum GoogleTileSourceType{  
        /// <summary>
        /// First member, so it is the enum's default value 0.
        /// </summary>
        Street,  
        Hybrid,  
        Satellite,  
        Physical,  
        PhysicalHybrid,  
        StreetOverlay,  
        WaterOverlay  
    }  
}

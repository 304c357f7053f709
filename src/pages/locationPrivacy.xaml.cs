/*
 * Code-behind for a phone page that only loads its XAML layout and adds no behaviour of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace mibeRio.pages
{
    public partial class locationPrivacy : PhoneApplicationPage
    {
        public locationPrivacy()
        {
            InitializeComponent();
        }
    }
}

/*
 * About page that shows the running assembly's version and a release date taken from ClassMainData
 * each time it is opened.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.Device.Location;
using System.Windows.Resources;
using mibeRio.commonClass;
using System.Reflection;

namespace mibeRio.pages
{
    public partial class softwareInformation : PhoneApplicationPage
    {
        public softwareInformation()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
        }


        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            initListContent();
        }

        #region method
        private void initListContent()
        {

            Assembly asm = Assembly.GetExecutingAssembly();
            string[] temparr = asm.FullName.Split(',');
            softwareVersion.Text = temparr[1].Split('=')[1];

            releaseDate.Text = ClassMainData.releaseDate;


        }
        #endregion


    }
}

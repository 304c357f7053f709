/*
 * Settings page that shows six column flags from the shared keepRecordColumn setting as checkboxes
 * and writes the boxes' states back into that setting object.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.Device.Location;
using System.Windows.Resources;
using mibeRio.commonClass;

namespace mibeRio.pages
{
    public partial class accKeepRecord : PhoneApplicationPage
    {
        public accKeepRecord()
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

            // Reloads the boxes on every arrival, so they show the setting's current values even
            // if another page changed it.
            initList();
        }

        #region method
        private void initList()
        {
            mibeRio.commonclass.ClassKeepRecord t1 = commonClass.Settings.keepRecordColumn.Value;
            checkBoxDate.IsChecked = t1.Date;
            checkBoxPacc.IsChecked = t1.Pacc;
            checkBoxAccount.IsChecked = t1.Account;
            checkBoxPprju.IsChecked = t1.Pprju;
            checkBoxStatAttribute.IsChecked = t1.StatAttribute;
            checkBoxLocation.IsChecked = t1.Location;

        }
        #endregion

        /// <summary>
        /// Copies the states of all six checkboxes into the setting at once, not only the date
        /// flag, so after it runs the setting matches every box on the page. IsChecked.Value needs
        /// each box to be either checked or unchecked, not null.
        /// </summary>
        private void checkBoxDate_Click(object sender, RoutedEventArgs e)
        {
            commonClass.Settings.keepRecordColumn.Value
                .Date = checkBoxDate.IsChecked.Value;
            commonClass.Settings.keepRecordColumn.Value
                .Pacc = checkBoxPacc.IsChecked.Value;
            commonClass.Settings.keepRecordColumn.Value
                .Account = checkBoxAccount.IsChecked.Value;
            commonClass.Settings.keepRecordColumn.Value
                .Pprju = checkBoxPprju.IsChecked.Value;
            commonClass.Settings.keepRecordColumn.Value
                .StatAttribute = checkBoxStatAttribute.IsChecked.Value;
            commonClass.Settings.keepRecordColumn.Value
                .Location = checkBoxLocation.IsChecked.Value;
        }
    }
}

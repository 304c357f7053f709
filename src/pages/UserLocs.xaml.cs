/*
 * A phone page that lists saved locations from oud and opens add or update pages. Each time the
 * page is navigated to, initListContent rereads the definitions, maps each location to an
 * ItemViewModel row and binds the list. Adding a location first checks the GPS setting and asks
 * before turning it on. Selecting a row hands the row object itself to the update page through
 * Settings.updateNode.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using mibeRio.commonclass;
using mibeRio.commonClass;

namespace mibeRio.pages
{
    public partial class UserLocs : PhoneApplicationPage
    {
        private MainVM viewModel = new MainVM();
        private ClassUserLoc oud = new ClassUserLoc();
        private IApplicationBarIconButton btnAdd;

        public UserLocs()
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

        void initListContent()
        {

            btnAdd = this.ApplicationBar.Buttons[0] as IApplicationBarIconButton;

            // Clearing before the reload keeps repeated visits from duplicating rows.
            viewModel.Items.Clear();

            oud.ReadDefinition();

            foreach (var item in oud.Items)
            {
                ItemViewModel itemModel = new ItemViewModel();
                itemModel.LineOne = item.name; 
                // Only "N" marks a location as rarely used; any other value, null included, shows
                // the frequently used label.
                if (item.ifuse == "N")
                {
                    itemModel.LineTwo = "不常用";
                }
                else
                {
                    itemModel.LineTwo = "常用";
                }
                // LineThree holds the city text and LineFour the location value, so both travel
                // with the row stored on selection.
                itemModel.LineThree = item.city_string;
                itemModel.LineFour = item.location; 
                viewModel.Items.Add(itemModel);

            }

            this.MainListBox.DataContext = viewModel;

        }

        private void ApplicationBarIconButton_Click(object sender, EventArgs e)
        {

            // Only the exact value "No" triggers the prompt. Cancel returns without navigating,
            // and OK stores "Yes" before the add page opens.
            if (Settings.usingGPS.Value == "No")
            {
                MessageBoxResult result = MessageBox.Show("MibeRio記帳家需要透過位置定位功能，取得您現在所在地點位置，目前您未允許程式使用GPS定位，請問現在要開啟嗎?", "提示訊息", MessageBoxButton.OKCancel);

                if (result == MessageBoxResult.OK)
                {
                    Settings.usingGPS.Value = "Yes";          
                }
                else
                {
                    return;
                }
            }

            NavigationService.Navigate(new Uri("/pages/UserLocsAdd.xaml", UriKind.Relative));

        }

        private void MainListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A value of -1 means the selection was cleared, so there is no row to open.
            if (MainListBox.SelectedIndex == -1)
                return;
            // The row object, not an id, is stored for the update page.
            Settings.updateNode.Value = (ItemViewModel)MainListBox.SelectedItem;
            NavigationService.Navigate(new Uri("/pages/UserLocsUpdate.xaml", UriKind.Relative));
        }

        private void ApplicationBarIconButtonupdate_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/pages/dataDownload.xaml", UriKind.Relative));
        }


    }
}

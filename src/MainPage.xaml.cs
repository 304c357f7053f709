/*
 * The main menu page of a phone accounting app. Each time the page is shown, it reads shared
 * Settings to choose one of four outcomes: show the registration menu, redirect to login, run a
 * one-off automatic download, or open the accounting page once per app run. Menu handlers mostly
 * set Settings values (URL to open, query and mode flags) and then navigate, so the next page
 * starts from a known state. Leaving with the back key and logging out both first load the locally
 * stored book entries through ClassUserBook, and offer the upload page when any entries are
 * pending.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using mibeRio.commonClass;
using System.IO.IsolatedStorage;

   

namespace mibeRio
{
    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// Both items are looked up by position in OnNavigatedTo: index 0 is taken as notify and
        /// index 1 as logout, so reordering the application bar's menu items changes which item is
        /// enabled.
        /// </summary>
        private IApplicationBarMenuItem menuItemNotify;
        private IApplicationBarMenuItem menuItemLogout;

        #region "fields and properties"

        MainVM viewModel = new MainVM();

        #endregion

        // 建構函式
        public MainPage()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(MainPage_Loaded);
            

        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
        }


        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            base.OnBackKeyPress(e);

            // The pending-upload prompt only appears when the trimmed checkUpload setting is
            // exactly "Yes"; otherwise settings are saved and the back press goes ahead.
            if (Settings.checkUpload.Value.Trim()!="Yes")
            {
                
                IsolatedStorageSettings.ApplicationSettings.Save();

                return;
 
            }
            // ReadDefinition loads the locally kept entries; a non-empty Items list is what counts
            // as "not yet uploaded" here.
            ClassUserBook cUB = new ClassUserBook();
            cUB.ReadDefinition();

            if (cUB.Items.Count > 0)
            {
                MessageBoxResult result = MessageBox.Show("目前手機內有些未上傳的帳目，是否要先上傳呢?", "提示訊息", MessageBoxButton.OKCancel);
                if (result == MessageBoxResult.OK)
                {
                    // Cancelling the back press keeps this page in place so the navigation to the
                    // upload page can happen instead of the back navigation.
                    e.Cancel = true;
                    this.NavigationService.Navigate(new Uri("/pages/upload.xaml", UriKind.Relative));
                    
                }
                else
                {
                    // Every path that lets the back press through saves ApplicationSettings first,
                    // so setting changes are persisted.
                    IsolatedStorageSettings.ApplicationSettings.Save();
                }
            }
            else
            {
                IsolatedStorageSettings.ApplicationSettings.Save();
            }



        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // Looked up on every arrival rather than in the constructor; the items are then
            // disabled and re-enabled below according to login state.
            this.menuItemNotify =
                this.ApplicationBar.MenuItems[0] as IApplicationBarMenuItem;
            this.menuItemLogout =
                this.ApplicationBar.MenuItems[1] as IApplicationBarMenuItem;

            // needExit is a one-shot flag: it is cleared before GoBack. There is no return, so the
            // rest of this method still runs after GoBack is requested.
            if (Settings.needExit.Value == true)
            {
                Settings.needExit.Value = false;
                this.NavigationService.GoBack();
            } 

            // Both items start disabled, and only the logged-in branch below turns them back on.
            menuItemNotify.IsEnabled = false;
            menuItemLogout.IsEnabled = false; 


            // isLogin works as a three-state string. "Yes" shows the main menu. An empty value
            // sends the user to login. Any other value, such as "No", shows the registration menu
            // and stops.
            if (Settings.isLogin.Value == "Yes")
            {
                menuUserReg.Visibility = System.Windows.Visibility.Collapsed;
                menuMain.Visibility = System.Windows.Visibility.Visible;

                menuItemNotify.IsEnabled = true;
                menuItemLogout.IsEnabled = true;

            }
            else if (Settings.isLogin.Value == "")
            {
                // Storing "No" before redirecting means the next visit to this page takes the
                // registration-menu branch instead of redirecting to login again.
                Settings.isLogin.Value = "No";

                this.NavigationService.Navigate(new Uri("/pages/login.xaml", UriKind.Relative));
                return;
            }
            else
            {
                menuUserReg.Visibility = System.Windows.Visibility.Visible;
                menuMain.Visibility = System.Windows.Visibility.Collapsed;

                Settings.isLogin.Value = "No";
                return;
            }

            // Only reached when logged in; gives each visit a fresh book node before any automatic
            // navigation.
            Settings.userBookNode.Value = new ClassUserBookNode();

            if(App.needAutoDownload)
            {
                // Cleared before navigating so that returning from the download page does not
                // start another download.
                App.needAutoDownload = false;

                this.NavigationService.Navigate(new Uri("/pages/dataDownload.xaml", UriKind.Relative));

                return;
            }

            // appLoaded makes the automatic jump to accounting happen only on the first logged-in
            // visit in a run; later returns stay on the menu.
            if (App.appLoaded == false)
            {
                App.appLoaded = true;

                this.lauchAccounting();  //go to accounting now

                return;
            }

        }

        // 載入 MainPage 的資料。
        private void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
           

            
        }

        #region "general functions"

        /// <summary>
        /// Logout takes up to two prompts. If entries are pending, OK goes to the upload page and
        /// abandons the logout, while Cancel carries on. Confirming the second prompt clears
        /// temporary images, logs the profile out, resets settings, empties the stored book file
        /// and opens the login page.
        /// </summary>
        private void doLogout()
        {
            ClassUserAccount cUA = new ClassUserAccount();          
            ClassUserDiary cUD = new ClassUserDiary();
            ClassUserItemsMain cUIMa = new ClassUserItemsMain();
            ClassUserItemsSub cUIMi = new ClassUserItemsSub();
            commonclass.ClassUserCurrency cUC = new commonclass.ClassUserCurrency();
            commonclass.ClassUserLoc cUL = new commonclass.ClassUserLoc();

            ClassUserBook cUB = new ClassUserBook();
            cUB.ReadDefinition();

            if (cUB.Items.Count > 0)
            {
                // The count is shown in the prompt, e.g. with 3 pending entries the message states
                // 3.
                MessageBoxResult result = MessageBox.Show(String.Format("登出後，手機內的帳目將會刪除，而目前手機內有些未上傳的帳目(共{0}筆)，是否要先上傳呢?",cUB.Items.Count),"操作提醒", MessageBoxButton.OKCancel);
                if (result == MessageBoxResult.OK)
                {
                    this.NavigationService.Navigate(new Uri("/pages/upload.xaml", UriKind.Relative));
                    return;
                }
            }

            MessageBoxResult result2 = MessageBox.Show("您確定要登出嗎?", "操作提醒", MessageBoxButton.OKCancel);
            if (result2 == MessageBoxResult.OK)
            {
                ClassMainData.cleanAllTempImageFiles();

                ClassUserProfile cUP = new ClassUserProfile();

                cUP.logout();  //logout system

                // resetSettings runs before isLogin is assigned, so "No" is the value left in
                // place whatever the reset sets.
                Settings.resetSettings();

                Settings.isLogin.Value = "No";

                // A new ClassUserBook has its Items cleared and written out, which replaces the
                // stored file with an empty list and discards any entries that were not uploaded.
                ClassUserBook newUB = new ClassUserBook();
                newUB.Items.Clear();
                newUB.writeFile(); //delete file
                this.NavigationService.Navigate(new Uri("/pages/login.xaml", UriKind.Relative));

            }
        }

        #endregion

        #region "menu item"
        private void m_account_Click(object sender, RoutedEventArgs e)
        {
            lauchAccounting();
        }

        private void m_search_Click(object sender, RoutedEventArgs e)
        {
            // The "Query" book is a separate store from the default one; it is emptied so the
            // query page does not start with earlier contents.
            ClassUserBook newUB = new ClassUserBook("Query");
            newUB.Items.Clear();
            newUB.writeFile(); //delete file

            // The query condition, refresh flag and simple mode are reset so the query page opens
            // in full mode with default conditions.
            Settings.queryCondition.Value.reset();

            Settings.refreshQueryCondition.Value = false;

            Settings.simpleMode.Value = false;
            this.NavigationService.Navigate(new Uri("/pages/queryAccounting.xaml", UriKind.Relative));

        }

        private void m_database_Click(object sender, RoutedEventArgs e)
        {
            this.NavigationService.Navigate(new Uri("/pages/bankAccount.xaml", UriKind.Relative));
        }

        private void m_report_Click(object sender, RoutedEventArgs e)
        {
            // The target URL is handed over through Settings.openURL before navigating to the
            // shared web view page; the notify and tools items below use the same pattern.
            Settings.openURL.Value = ClassMainData.assWebAppKey("report");
            this.NavigationService.Navigate(new Uri("/pages/webViewForm.xaml", UriKind.Relative));
        }

        private void m_setting_Click(object sender, RoutedEventArgs e)
        {
            this.NavigationService.Navigate(new Uri("/pages/mibeRioSetting.xaml", UriKind.Relative));
        }

        private void m_upload_Click(object sender, RoutedEventArgs e)
        {
            this.NavigationService.Navigate(new Uri("/pages/upload.xaml", UriKind.Relative));
        }

        #endregion

        /// <summary>
        /// Resets the general, expense, income and transfer book nodes, and gives each one a new
        /// ID. Expense is marked "N" and income "W", the record mode and source are set, and
        /// initInterface is flagged before opening the accounting page.
        /// </summary>
        private void lauchAccounting()
        {
            Settings.userBookNode.Value.reset();
            Settings.userBookNode.Value.generateID();

            Settings.userBookNode_Expense.Value.reset();
            Settings.userBookNode_Expense.Value.generateID();
            Settings.userBookNode_Expense.Value.property = "N";

            Settings.userBookNode_Income.Value.reset();
            Settings.userBookNode_Income.Value.generateID();
            Settings.userBookNode_Income.Value.property = "W";

            Settings.userBookNode_Transfer.Value.reset();
            Settings.userBookNode_Transfer.Value.generateID();

            Settings.keepRecordColumn.Value.reset();
            // Only the exact value "simple" turns simple mode on; any other value, including an
            // empty string, leaves it off.
            if (Settings.defaultInterface.Value == "simple")
            {
                Settings.simpleMode.Value = true;
            }
            else
            {
                Settings.simpleMode.Value = false;
            }
            Settings.accountRecordMode.Value="N";
            Settings.accountRecordSource.Value="L";

            // Set immediately before navigating, so the accounting page sees initInterface as
            // "Yes" on arrival.
            Settings.initInterface.Value = "Yes";
            this.NavigationService.Navigate(new Uri("/pages/accounting.xaml", UriKind.Relative));
        }

        private void ApplicationBarMenuItem_Click(object sender, EventArgs e)
        {
            string sValue = ClassMainData.assWebAppKey("notify");
            Settings.openURL.Value = sValue;
            this.NavigationService.Navigate(new Uri("/pages/webViewForm.xaml", UriKind.Relative));
        }

        /// <summary>
        /// Delegates to doLogout, which may go to the upload page instead of logging out.
        /// </summary>
        private void ApplicationBarMenuItem_Click_1(object sender, EventArgs e)
        {
            doLogout();
        }



        private void ApplicationBarMenuItem_Click_2(object sender, EventArgs e)
        {
            Settings.openURL.Value = ClassMainData.assWebAppKey("tools");
            this.NavigationService.Navigate(new Uri("/pages/webViewForm.xaml", UriKind.Relative));
        }

        private void ApplicationBarMenuItem_Click_3(object sender, EventArgs e)
        {
            this.NavigationService.Navigate(new Uri("/pages/about.xaml", UriKind.Relative));
        }

        /// <summary>
        /// The complete-registration button simply opens the login page.
        /// </summary>
        private void completeReg_Click(object sender, RoutedEventArgs e)
        {
            this.NavigationService.Navigate(new Uri("/pages/login.xaml", UriKind.Relative));
        }

        private void BannerAd_AdReceived(object sender, RoutedEventArgs e)
        {

        }

        private void BannerAd_AdLoading(object sender, RoutedEventArgs e)
        {

        }
    }
}

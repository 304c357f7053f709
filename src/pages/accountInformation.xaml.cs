/*
 * Shows the signed-in user's profile as label and value rows bound to MainListBox. On every
 * navigation to the page it clears the view model, reloads the stored profile and rebuilds rows
 * for account, nickname, sex, star sign, lifestyle and membership status. The membership grade
 * also sets the shared VIP setting, shows or hides the two VIP buttons and resizes the list. The
 * buttons open member web pages in the web view page, and the app bar button goes to password
 * reset.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using mibeRio.commonClass;

using System.Runtime.Serialization.Json;

namespace mibeRio.pages
{
    public partial class accountInformation : PhoneApplicationPage
    {
        private MainVM viewModel = new MainVM();

        private ClassUserProfile oup = new ClassUserProfile();
        private WebClient webClient = new WebClient();
        public accountInformation()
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
        private void initListContent()
        {
            // Clearing first keeps repeated visits from adding the rows again.
            viewModel.Items.Clear();

            oup.ReadDefinition();

            ItemViewModel fut = new ItemViewModel();
            fut.LineOne = "帳號";
            // The account name comes from the login setting, not from the stored profile.
            fut.LineTwo = Settings.loginAccount.Value;
            viewModel.Items.Add(fut);

            fut = new ItemViewModel();
            fut.LineOne = "暱稱";
            fut.LineTwo = oup.jItems.nickname;
            viewModel.Items.Add(fut);

            fut = new ItemViewModel();
            fut.LineOne = "性別";
            // An empty value shows the not-disclosed text, "f" shows female, and any other
            // non-empty value shows male.
            if (oup.jItems.sex.Trim() == "")
            {
                fut.LineTwo = "不公開";
            }
            else
            {
                if (oup.jItems.sex.Trim() == "f")
                {
                    fut.LineTwo = "女";
                }
                else
                {
                    fut.LineTwo = "男";
                }
            }
            viewModel.Items.Add(fut);

            fut = new ItemViewModel();
            fut.LineOne = "星座";
            // Star sign and lifestyle show the not-disclosed text when blank, and otherwise show
            // the stored string unchanged.
            if (oup.jItems.starsign_string.Trim() == "")
            {
                fut.LineTwo = "不公開";
            }
            else
            {
                fut.LineTwo = oup.jItems.starsign_string;
            }
            viewModel.Items.Add(fut);

            fut = new ItemViewModel();
            fut.LineOne = "生活型態";
            if (oup.jItems.lifestyle_string.Trim() == "")
            {
                fut.LineTwo = "不公開";
            }
            else
            {
                fut.LineTwo = oup.jItems.lifestyle_string;
            }
            viewModel.Items.Add(fut);

            fut = new ItemViewModel();
            fut.LineOne = "狀態";
            // Grade "V" means VIP: the setting becomes "Yes", both buttons are hidden and the list
            // grows to 700. "E" is a registered member and any other grade a regular member; both
            // store "No", show the buttons and shrink the list to 450.
            if (oup.jItems.grade == "V")
            {
                fut.LineTwo = "VIP會員";
                Settings.VIPaccount.Value = "Yes";
                vipDiff.Visibility = System.Windows.Visibility.Collapsed;
                vipHow.Visibility = System.Windows.Visibility.Collapsed;
                MainListBox.Height = 700;
            }
            else
            {
                if (oup.jItems.grade == "E")
                {
                    fut.LineTwo = "註冊會員";
                }
                else
                {
                    fut.LineTwo = "正式會員";
                }
                Settings.VIPaccount.Value = "No";
                vipDiff.Visibility = System.Windows.Visibility.Visible;
                vipHow.Visibility = System.Windows.Visibility.Visible;
                MainListBox.Height = 450;
            }
            viewModel.Items.Add(fut);

            // Bound only after every row is added.
            MainListBox.DataContext = viewModel;
        }

        private void vipDiff_Click(object sender, RoutedEventArgs e)
        {
            // The target URL goes into a shared setting before navigating, since the web view page
            // is opened with no query string.
            Settings.openURL.Value = ClassMainData.miberioMemberWebUrl;
            this.NavigationService.Navigate(new Uri("/pages/webViewForm.xaml", UriKind.Relative));
        }

        private void vipHow_Click(object sender, RoutedEventArgs e)
        {
            Settings.openURL.Value = ClassMainData.miberioGoVIPWebUrl;
            this.NavigationService.Navigate(new Uri("/pages/webViewForm.xaml", UriKind.Relative));
        }

        private void appbar_button_reset_Click(object sender, EventArgs e)
        {            
            this.NavigationService.Navigate(new Uri("/pages/resetPassword.xaml", UriKind.Relative));
        }

    }
}

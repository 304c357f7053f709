/*
 * Shows the about page: the assembly version on arrival, plus taps that open related pages. Web
 * links store an address in Settings.openURL and then navigate to webViewForm.xaml, so the address
 * is set before each Navigate call. The feedback tap builds its address through
 * ClassMainData.assWebAppKey, which reads the stored login. Other taps open an email draft, the
 * store review page or the location privacy page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Info;
using System.Windows.Navigation;
using System.Reflection;
using mibeRio.commonClass;

using Microsoft.Phone.Tasks; 

namespace mibeRio.pages
{
    public partial class about : PhoneApplicationPage
    {
        public about()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
        }

        // 當使用者正瀏覽至這一頁時執行。
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // FullName has the form "name, Version=a.b.c.d, Culture=..., PublicKeyToken=...". The
            // second comma-separated part is " Version=a.b.c.d", and the text after '=' gives
            // "a.b.c.d" for the label.
            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
            // Get the AssemblyName for that assembly
            string[] assemblyName = assembly.FullName.Split(',');

            // Reporting the Assembly Version and showing it in UI TextBlock control:
            softVersion.Text = string.Format("版本 {0}", assemblyName[1].Split('=')[1]);
        }


        //=== 服務條款
        private void HyperlinkButton_Click_1(object sender, RoutedEventArgs e)
        {
           // Same target as StackPanel_Tap below; both handlers set the address first and then
           // navigate.
           Settings.openURL.Value = ClassMainData.miberioServiceTermWebUrl;
           NavigationService.Navigate(new Uri("/pages/webViewForm.xaml", UriKind.Relative));
            
        }

        //====意見回應
        private void HyperlinkButton_Click_2(object sender, RoutedEventArgs e)
        { 
            // Opens a prefilled email draft addressed to sysAdminEmail; the user still decides
            // whether to send it.
            EmailComposeTask emailComposeTask = new EmailComposeTask();

            emailComposeTask.To = ClassMainData.sysAdminEmail;
            emailComposeTask.Subject = "您的意見與建議主旨";
            emailComposeTask.Body = "請描述您遇到的問題";
            emailComposeTask.Show();
        }




        // 意見回應
        private void TextBlock_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Generated at tap time because the key embeds the current timestamp and a fresh
            // random number.
            Settings.openURL.Value = ClassMainData.assWebAppKey("response");
            NavigationService.Navigate(new Uri("/pages/webViewForm.xaml", UriKind.Relative));
        }

        //=== 服務條款
        private void StackPanel_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            Settings.openURL.Value = ClassMainData.miberioServiceTermWebUrl; 
            NavigationService.Navigate(new Uri("/pages/webViewForm.xaml", UriKind.Relative));
        }

        private void StackPanel_Tap_1(object sender, System.Windows.Input.GestureEventArgs e)
        {
            Settings.openURL.Value =   ClassMainData.miberioPrivacyWebUrl;
            NavigationService.Navigate(new Uri("/pages/webViewForm.xaml", UriKind.Relative));
        }

        private void StackPanel_Tap_2(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Opens the store review page for this app without changing any setting.
            MarketplaceReviewTask marketplaceReviewTask = new MarketplaceReviewTask();

            marketplaceReviewTask.Show();  
        }

        // 進入[位置資訊聲明與隱私權]	
        private void StackPanel_Tap_9(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Plain navigation; openURL is not touched.
            NavigationService.Navigate(new Uri("/pages/locationPrivacy.xaml", UriKind.Relative));
        }
    }
}

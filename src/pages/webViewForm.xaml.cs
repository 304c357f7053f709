/*
 * A phone page that hosts a web browser control for the URL held in Settings.openURL. When the
 * page is navigated to, it reads that URL, keeps a copy as firstURL and loads it as an absolute
 * URI. Browser events show an indeterminate progress bar while a page loads and hide it when
 * loading completes or fails. The application bar buttons step back or reload through page script,
 * and the menu item reopens the first URL in the system browser.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using mibeRio.commonClass;
using Microsoft.Phone.Tasks;

namespace mibeRio.pages
{
    public partial class webViewForm : PhoneApplicationPage
    {
        private IApplicationBarIconButton btnPrePage;
        private IApplicationBarIconButton btnRefresh;
        string firstURL = "";

        public webViewForm()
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

            btnPrePage = this.ApplicationBar.Buttons[0] as IApplicationBarIconButton;
            btnRefresh = this.ApplicationBar.Buttons[1] as IApplicationBarIconButton;

            string tmpURL = Settings.openURL.Value;
            firstURL = Settings.openURL.Value;

            // UriKind.Absolute makes the Uri constructor throw if the stored value is not an
            // absolute URL.
            Uri tmpUri = new Uri(tmpURL, UriKind.Absolute);

            webBrowser1.Navigate(tmpUri);
        }

        private void ApplicationBarIconButton_Click_1(object sender, EventArgs e)
        {
            try
            {
                // Back runs history.go(-1) inside the page; any exception from the script call is
                // swallowed, so the button has no effect when the call fails.
                object inp = webBrowser1.InvokeScript("eval", "history.go(-1)");
            }
            catch { };
        }

        private void ApplicationBarIconButton_Click(object sender, EventArgs e)
        {
            try
            {
                // history.go() with no argument reloads the current page.
                object inp = webBrowser1.InvokeScript("eval", "history.go()");
            }
            catch { };
        }

        private void webBrowser1_Navigating(object sender, NavigatingEventArgs e)
        {
            this.performanceProgressBar1.IsIndeterminate = true;
            this.performanceProgressBar1.Visibility = Visibility.Visible;
        }

        private void webBrowser1_NavigationFailed(object sender, System.Windows.Navigation.NavigationFailedEventArgs e)
        {
            // Hiding the bar on failure as well keeps it from spinning after a load that never
            // completes.
            this.performanceProgressBar1.IsIndeterminate = false;
            this.performanceProgressBar1.Visibility = Visibility.Collapsed;
        }

        private void webBrowser1_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
             this.performanceProgressBar1.IsIndeterminate = false;
            this.performanceProgressBar1.Visibility = Visibility.Collapsed;
        }

        private void ApplicationBarMenuItem_Click(object sender, EventArgs e)
        {
            WebBrowserTask browser = new WebBrowserTask();
            // firstURL, not the page currently shown, is opened, so links followed inside the
            // control are not carried over.
            browser.Uri = new Uri(firstURL);

            browser.Show();
        }


    }
}

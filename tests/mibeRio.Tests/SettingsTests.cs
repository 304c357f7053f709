/*
 * Checks the settings menu, the options page, account information, the About page, the login links
 * and the web pages that carry an auto-login key. Pages are told apart by their type name, and web
 * pages by the address webViewForm's browser holds, read through Address. AutoLoginKey undoes the
 * key's two layers of encryption so the account fields can be compared with the logged-in user.
 * Grade changes made on AppDriver.Server only reach the phone after 全部更新 refreshes the profile.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using mibeRio.commonClass;
using Microsoft.Phone.Controls;
using PhoneStub;
using Xunit;

namespace mibeRio.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SettingsMenuOpensEachPageAndTheDownload()
        {
            var app = AppDriver.OpenSettings();
            // SysLocs.txt is seeded with one place; after the round through every settings page it
            // holds an empty array, so one of those visits clears it.
            WriteFile("\\SysLocs.txt", "[{\"uid\":\"601\"}]");
            var pages = new[] { "accountInformation", "operationConfigure", "UserItemsMain", "UserDiarys", "UserCurrency", "UserLocs" };
            for (int i = 0; i < pages.Length; i++)
            {
                app.Pick("MainListBox", i);
                // Each index opens its page, and Back returns to the menu before the next index is
                // picked.
                Assert.Equal(pages[i], app.Page.GetType().Name);
                app.Back();
            }
            Assert.Equal("[]", AppDriver.ReadFile("\\SysLocs.txt"));

            // With grade E the refresh stores the new grade in userprofile.txt. The menu then has
            // 5 rows, without 常用地點.
            AppDriver.Server.SetGrade(AppDriver.User, "E");
            app.Tap("全部更新");
            Assert.Contains("\"grade\":\"E\"", AppDriver.ReadFile("\\userprofile.txt"));
            Assert.Equal("mibeRioSetting", app.Page.GetType().Name);
            app.Back();
            app.Tap("設定");
            var rows = Rows(app, "MainListBox");
            Assert.Equal(5, rows.Length);
            Assert.DoesNotContain(rows, r => r.Contains("常用地點"));
        }

        [Fact]
        public void OptionsSetTheInterfaceGpsAndTheBackKeyOffer()
        {
            var app = AppDriver.OpenSettings();
            app.Pick("MainListBox", 1);
            // Index 0 of listInterface is the simple interface. Each tap flips a switch: GPS to
            // Yes, upload check to No.
            app.Pick("listInterface", 0);
            app.Tap("usingGPS");
            app.Tap("checkUpload");
            Assert.Equal("simple", Settings.defaultInterface.Value);
            Assert.Equal("Yes", Settings.usingGPS.Value);
            Assert.Equal("No", Settings.checkUpload.Value);

            app.Back();
            app.Back();
            app.Tap("記帳");
            // The simple interface is in force when accounting opens.
            Assert.True(Settings.simpleMode.Value);
            app.Type("expense_zmoney", "80");
            app.Tap("儲存");
            app.Back();
            app.Back();
            // With the upload check off, leaving the app closes it without asking about records
            // not yet uploaded.
            Assert.True(Handset.Closed);
            Assert.False(app.Said("未上傳的帳目"));
        }

        [Fact]
        public void AccountInformationShowsTheProfileAndFollowsTheGrade()
        {
            var app = AppDriver.OpenSettings();
            app.Pick("MainListBox", 0);
            // The rows are label:value pairs joined by commas; the last pair is the member status.
            Assert.Equal("帳號:demo,暱稱:小明,性別:男,星座:獅子座,生活型態:上班族,狀態:正式會員", string.Join(",", Rows(app, "MainListBox")));
            Assert.Equal("No", Settings.VIPaccount.Value);
            app.Tap("vipDiff");
            // vipDiff and vipHow open the member and go-VIP web pages.
            Assert.Equal(ClassMainData.miberioMemberWebUrl, Address(app));
            app.Back();
            app.Tap("vipHow");
            Assert.Equal(ClassMainData.miberioGoVIPWebUrl, Address(app));
            app.Back();
            app.Back();

            // After grade V and a refresh, the status shows VIP, VIPaccount is Yes and the vipHow
            // link is hidden.
            AppDriver.Server.SetGrade(AppDriver.User, "V");
            app.Tap("全部更新");
            app.Pick("MainListBox", 0);
            Assert.Contains("狀態:VIP會員", Rows(app, "MainListBox"));
            Assert.Equal("Yes", Settings.VIPaccount.Value);
            Assert.Equal(Visibility.Collapsed, app.Find<UIElement>("vipHow").Visibility);
        }

        [Fact]
        public void WebPagesCarryTheAutoLoginKey()
        {
            var app = AppDriver.LoggedIn();
            app.Back();
            // Each main-page web entry opens an address ending in its own GO value, and the
            // decoded key's second and third fields are the user and password.
            foreach (var (tap, go) in new[] { ("報表", "report"), ("通知", "notify"), ("工具", "tools") })
            {
                app.Tap(tap);
                Assert.EndsWith("&GO=" + go, Address(app));
                var key = AutoLoginKey(Address(app));
                Assert.Equal(new[] { AppDriver.User, AppDriver.Password }, key.Skip(1).Take(2));
                app.Back();
            }

            app.Tap("關於");
            app.Tap("responseLink");
            var first = Address(app);
            Assert.EndsWith("&GO=response", first);
            Assert.Equal(AppDriver.User, AutoLoginKey(first)[1]);

            // The browser is moved to another page first; 以瀏覽器開啟 still opens the address the link
            // gave, not the current one.
            app.Find<WebBrowser>("webBrowser1").Navigate(new Uri(ClassMainData.miberioWebUrl + "/mobile/next.php"));
            Handset.Pump();
            app.Tap("以瀏覽器開啟");
            Assert.True(app.Said("[WebBrowserTask] opens the browser at " + first));
        }

        [Fact]
        public void LoginLinksOpenTheirPages()
        {
            // With a clean phone the app starts on the login page, whose links 1 to 3 open
            // registration, how-to and forgotten password in that order.
            AppDriver.CleanPhone();
            var app = new AppDriver().Launch();
            var urls = new[] { ClassMainData.miberioWebRegistrationUrl, ClassMainData.miberioWebHowtoUrl, ClassMainData.miberioWebForgetPassword };
            for (int i = 0; i < urls.Length; i++)
            {
                app.Tap("link" + (i + 1));
                Assert.Equal(urls[i], Address(app));
                app.Back();
            }
        }

        [Fact]
        public void AboutShowsTheVersionAndOpensItsPages()
        {
            var app = AppDriver.LoggedIn();
            app.Back();
            app.Tap("關於");
            Assert.Equal("版本 1.0.0.0", app.Find<TextBlock>("softVersion").Text);
            app.Tap("emailLink");
            // The email, review and browser tasks show up in the output as bracketed lines, which
            // is how Said finds them.
            Assert.True(app.Said("[EmailComposeTask] to " + ClassMainData.sysAdminEmail));
            app.Tap("reviewLink");
            Assert.True(app.Said("[MarketplaceReviewTask]"));
            app.Tap("serviceTermLink");
            Assert.Equal(ClassMainData.miberioServiceTermWebUrl, Address(app));
            app.Back();
            app.Tap("privacyLink");
            Assert.Equal(ClassMainData.miberioPrivacyWebUrl, Address(app));
            app.Back();
            app.Tap("locationPrivacyLink");
            Assert.Equal("locationPrivacy", app.Page.GetType().Name);
        }

        private static string[] Rows(AppDriver app, string list)
        {
            // Rows are joined as LineOne:LineTwo, for example a label and its value on the account
            // information page.
            return app.Find<Selector>(list).View.Cast<ItemViewModel>().Select(r => r.LineOne + ":" + r.LineTwo).ToArray();
        }

        private static string Address(AppDriver app)
        {
            // Fails unless the current page is the web view, so a link that opened something else
            // cannot pass.
            Assert.Equal("webViewForm", app.Page.GetType().Name);
            return app.Find<WebBrowser>("webBrowser1").Source.ToString();
        }

        /// <summary>The U key read back: RC4 again with the same keys gives "time\tkey2\trandom", and key2 gives
        /// "md5 letters\taccount\tpassword\trandom".</summary>
        private static string[] AutoLoginKey(string url)
        {
            // Splitting on both ? and & isolates each parameter, and the value after U= is the hex
            // key.
            string u = url.Split('?', '&').First(p => p.StartsWith("U=")).Substring(2);
            var outer = Text(RC4.EncryptIt(ClassMainData.EncoderKey, u, false, true)).Split('\t');
            // The outer layer's first field, repeated twice, is the key for the inner layer held
            // in the second field.
            return Text(RC4.EncryptIt(outer[0] + outer[0], outer[1], false, true)).Split('\t');
        }

        /// <summary>
        /// EncryptIt's result is hex, turned into bytes and read as UTF-8.
        /// </summary>
        private static string Text(string hex) { return Encoding.UTF8.GetString(Convert.FromHexString(hex)); }

        private static void WriteFile(string name, string text)
        {
            // FileMode.Create replaces any existing file, so the seeded text is the whole content.
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var w = new StreamWriter(store.OpenFile(name, FileMode.Create))) w.Write(text);
        }
    }
}

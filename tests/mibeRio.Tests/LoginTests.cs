/*
 * Checks login, the full list download, logout, the main page's back key and the password reset
 * against the stub server. Each test starts from a clean phone and a reseeded server, either
 * through LoggedIn and OpenSettings or by calling CleanPhone and ResetServer directly. Server-side
 * changes such as a new password are made on the store the app is talking to, and Offline stops
 * that server for a single action to produce the network error. Dialogs are answered in order from
 * the Answers queue. The tests then read Settings and the isolated-store files to see what each
 * step kept or cleared.
 */
using System.IO.IsolatedStorage;
using mibeRio.commonClass;
using PhoneStub;
using Xunit;

namespace mibeRio.Tests
{
    public class LoginTests
    {
        [Fact]
        public void LoginDownloadsTheListsAndOpensAccounting()
        {
            var app = AppDriver.LoggedIn();
            Assert.Equal("Yes", Settings.isLogin.Value);
            Assert.Equal(AppDriver.Password, Settings.loginPassword.Value);
            Assert.Equal(AppDriver.Server.FindUser(AppDriver.User).profile.currency, Settings.defaultCurrency.Value);
            // After login, each downloaded list is stored as its own text file.
            foreach (var f in new[] { "userprofile", "useraccount", "UserItemsMain", "UserItemsSub", "diary", "UserCurrency", "UserLoc" })
                Assert.NotNull(AppDriver.ReadFile("\\" + f + ".txt"));
            Assert.Contains("早餐", AppDriver.ReadFile("\\UserItemsSub.txt"));
            Assert.True(app.Said("已經更新完成"));
        }

        [Fact]
        public void EmptyFieldsAndAWrongPasswordKeepTheUserOut()
        {
            AppDriver.CleanPhone();
            AppDriver.ResetServer();
            var app = new AppDriver().Launch();
            app.Tap("loginButton");
            Assert.True(app.Said("沒有輸入使用者帳號"));
            app.Type("account", AppDriver.User);
            app.Tap("loginButton");
            // The account is checked before the password, so each tap raises only one message.
            Assert.True(app.Said("沒有輸入使用者密碼"));

            app.Type("password", "wrong");
            app.Tap("loginButton");
            Assert.True(app.Said("登入時候發生錯誤:使用者帳號或密碼錯誤"));
            app.Type("password", AppDriver.Password);
            AppDriver.Offline(() => app.Tap("loginButton"));
            Assert.True(app.Said("錯誤訊息:請確認您的手機可以連上網路"));
            Assert.Equal("login", app.Page.GetType().Name);
            Assert.Equal("No", Settings.isLogin.Value);
            // A failed login leaves isLogin at No and stores no account.
            Assert.Equal("", Settings.loginAccount.Value);
        }

        [Fact]
        public void DownloadTheServerRefusesKeepsTheStoredLists()
        {
            var app = AppDriver.OpenSettings();
            // Once the password changes on the server, the stored password no longer matches, so
            // the download is refused.
            AppDriver.Server.FindUser(AppDriver.User).password = "changed99";
            var profile = AppDriver.ReadFile("\\userprofile.txt");
            app.Answers.Enqueue("ok");
            app.Tap("全部更新");
            Assert.True(app.Said("更新錯誤訊息: 錯誤訊息:使用者帳號或密碼錯誤"));
            app.Answers.Enqueue("ok");
            AppDriver.Offline(() => app.Tap("全部更新"));
            Assert.True(app.Said("更新錯誤訊息: 錯誤訊息:請確認您的手機可以連上網路"));
            Assert.Equal("mibeRioSetting", app.Page.GetType().Name);
            // Neither failed download overwrote the lists stored at login.
            Assert.Equal(profile, AppDriver.ReadFile("\\userprofile.txt"));
            Assert.Contains("現金", AppDriver.ReadFile("\\useraccount.txt"));
        }

        [Fact]
        public void LogoutOffersTheUploadFirstThenClearsTheLogin()
        {
            var app = RecordKept();
            Assert.Single(Photos());
            app.Answers.Enqueue("ok");
            app.Tap("登出");
            Assert.Equal("upload", app.Page.GetType().Name);
            // Ok on the upload offer opens the upload page without logging out.
            Assert.Equal("Yes", Settings.isLogin.Value);

            app.Back();
            app.Answers.Enqueue("cancel");
            // The second logout needs two answers: cancel declines the upload and ok confirms the
            // logout.
            app.Answers.Enqueue("ok");
            app.Tap("登出");
            Assert.Equal("login", app.Page.GetType().Name);
            Assert.Equal("No", Settings.isLogin.Value);
            Assert.Equal("", Settings.loginPassword.Value);
            // Logging out empties the book, leaves the profile file holding null and deletes the
            // photos.
            Assert.Equal("[]", AppDriver.ReadFile("\\userbook.txt"));
            Assert.Equal("null", AppDriver.ReadFile("\\userprofile.txt"));
            Assert.Empty(Photos());
        }

        [Fact]
        public void BackOnTheMainPageOffersTheUploadOrClosesSaved()
        {
            var app = RecordKept();
            app.Answers.Enqueue("ok");
            // The back key on the main page offers the upload first while unsent records exist.
            app.Back();
            Assert.True(app.Said("未上傳的帳目"));
            Assert.Equal("upload", app.Page.GetType().Name);

            app.Back();
            app.Answers.Enqueue("cancel");
            app.Back();
            // Declining the offer closes the app.
            Assert.True(Handset.Closed);
        }

        [Fact]
        public void ResetPasswordStoresOnlyAPasswordTheServerAccepts()
        {
            var app = AppDriver.OpenSettings();
            AppDriver.Server.FindUser(AppDriver.User).password = "changed99";
            app.Pick("MainListBox", 0);
            app.Tap("更改密碼");

            app.Type("password", "wrong");
            app.Answers.Enqueue("ok");
            app.Tap("確定");
            Assert.True(app.Said("錯誤訊息:使用者帳號或密碼錯誤"));
            // A password the server rejects is not stored.
            Assert.Equal(AppDriver.Password, Settings.loginPassword.Value);
            app.Type("password", "changed99");
            AppDriver.Offline(() => app.Tap("確定"));
            Assert.True(app.Said("錯誤訊息:請確認您的手機可以連上網路"));
            // A password that could not be checked because of the network is not stored either.
            Assert.Equal(AppDriver.Password, Settings.loginPassword.Value);

            app.Type("password", "changed99");
            app.Tap("確定");
            Assert.True(app.Said("驗證成功"));
            Assert.Equal("changed99", Settings.loginPassword.Value);
        }

        /// <summary>Logged in as a VIP, one expense with a photo saved on the accounting page, back on the main page.</summary>
        private static AppDriver RecordKept()
        {
            var app = AppDriver.LoggedIn("V");
            app.Answers.Enqueue(AccountingTests.Photo(50, 100));
            app.Tap("expense_libraryButton");
            app.Type("expense_zmoney", "120");
            app.Tap("儲存");
            Assert.Contains("120", AppDriver.ReadFile("\\userbook.txt"));
            app.Back();
            Assert.Equal("MainPage", app.Page.GetType().Name);
            return app;
        }

        static string[] Photos()
        {
            // Matches every stored photo, whichever draft uid is in its name.
            using (var store = IsolatedStorageFile.GetUserStoreForApplication()) return store.GetFileNames("*UMPhoto*");
        }
    }
}

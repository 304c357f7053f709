// Reference lists: bank accounts, categories, diaries and currencies, with their edits on the server.
using System.Linq;
using System.Windows.Controls;
using mibeRio.commonClass;
using Microsoft.Phone.Controls;
using Xunit;

namespace mibeRio.Tests
{
    /// <summary>
    /// Each test starts from OpenSetting or OpenAccounts. Results are checked in three places: the
    /// screen text, the user record on AppDriver.Server and the list files in isolated storage.
    /// </summary>
    public class ReferenceListTests
    {
        /// <summary>Logged in, back on MainPage, then the settings list's entry at index.</summary>
        private static AppDriver OpenSetting(int index)
        {
            var app = AppDriver.OpenSettings();
            // Indexes follow the settings list order: 2 categories, 3 diaries, 4 currencies.
            app.Pick("MainListBox", index);
            return app;
        }

        private static AppDriver OpenAccounts()
        {
            var app = AppDriver.LoggedIn();
            // Back returns from the accounting page that LoggedIn leaves open to the main page,
            // where 帳戶 is.
            app.Back();
            app.Tap("帳戶");
            Assert.Equal("bankAccount", app.Page.GetType().Name);
            return app;
        }

        [Fact]
        public void BankAccountsAreListedAddedAndEdited()
        {
            var app = OpenAccounts();
            // A row reads as name (currency), status, starting amount and balance.
            Assert.Contains("美金帳戶 (美元) | 開啟 | 初始金額:$1000 | 餘額:$975", app.ScreenText);

            app.Tap("新增");
            // The picker indexes become the stored values: type 3 and currency 2 are kept as "3"
            // and "2", and status index 1 as OPEN.
            app.Pick("p_pgbaccid", 3);
            app.Pick("p_pgcurrency", 2);
            app.Pick("p_zstatus", 1);
            app.Type("p_zaccname", "郵局");
            app.Type("p_zdefmoney", "2500");
            app.Answers.Enqueue("ok");
            app.Tap("儲存");
            Assert.True(app.Said("新增使用者帳戶清單已經完成"));
            var added = AppDriver.Server.FindUser(AppDriver.User).accounts.Last();
            Assert.Equal(new[] { "郵局", "3", "2", "OPEN", "2500" },
                         new[] { added.zaccname, added.pgbaccid, added.pgcurrency, added.zstatus, added.zdefmoney });
            Assert.Contains("郵局", AppDriver.ReadFile("\\useraccount.txt"));
            Assert.Contains("郵局 (美元) | 開啟 | 初始金額:$2500 | 餘額:$2500", app.ScreenText);

            // Index 4 is the account added above, the fifth row.
            app.Pick("MainListBox", 4);
            // An existing account's currency cannot be changed, so the currency picker is
            // disabled.
            Assert.False(app.Find<ListPicker>("p_pgcurrency").IsEnabled);
            app.Type("p_zaccname", "郵局&儲金");
            app.Pick("p_zstatus", 2);
            app.Answers.Enqueue("ok");
            app.Tap("儲存");
            Assert.True(app.Said("修改使用者帳戶清單已經完成"));
            // added is the object read from the server before the edit; it now reads HIDE, status
            // index 2, so the server changed the same entry.
            Assert.Equal("HIDE", added.zstatus);
            Assert.Contains("郵局&儲金 (美元) | 隱藏", app.ScreenText);
            app.Pick("MainListBox", 4);
            // The name with & reaches the edit page's query string intact when the row is picked
            // again.
            Assert.Equal("郵局&儲金", app.Page.NavigationContext.QueryString["zaccname"]);
        }

        [Fact]
        public void AnAccountNeedsTypeCurrencyAndStatus()
        {
            var app = OpenAccounts();
            app.Tap("新增");
            // Each of the three saves has one more field chosen than the last, so each reports the
            // next missing one: type, then currency, then status.
            int before = AppDriver.Server.FindUser(AppDriver.User).accounts.Count;
            app.Answers.Enqueue("ok");
            app.Tap("儲存");
            app.Pick("p_pgbaccid", 1);
            app.Answers.Enqueue("ok");
            app.Tap("儲存");
            app.Pick("p_pgcurrency", 1);
            app.Answers.Enqueue("ok");
            app.Tap("儲存");
            Assert.True(app.Said("尚未選取帳戶類別") && app.Said("尚未選取帳戶幣別") && app.Said("尚未選取帳戶狀態"));
            // None of the failed saves adds an account, and the record page stays open.
            Assert.Equal(before, AppDriver.Server.FindUser(AppDriver.User).accounts.Count);
            Assert.Equal("bankAccountRecord", app.Page.GetType().Name);
        }

        [Fact]
        public void ASaveTheServerRefusesShowsItsMessageAndStays()
        {
            var app = OpenAccounts();
            app.Tap("新增");
            app.Pick("p_pgbaccid", 1);
            app.Pick("p_pgcurrency", 1);
            app.Pick("p_zstatus", 1);
            app.Answers.Enqueue("ok");
            app.Tap("儲存");
            // The name is left empty, and the server's refusal message is shown on the record
            // page.
            Assert.True(app.Said("請輸入帳戶名稱"));
            Assert.Equal("bankAccountRecord", app.Page.GetType().Name);

            // Two Backs reach the main page, then 設定 and index 2 lead to the categories.
            app.Back();
            app.Back();
            app.Tap("設定");
            app.Pick("MainListBox", 2);
            int before = AppDriver.Server.FindUser(AppDriver.User).itemsMain.Count;
            app.Tap("新增");
            app.Answers.Enqueue("ok");
            app.Tap("儲存");
            Assert.True(app.Said("請輸入分類名稱"));
            Assert.Equal(before, AppDriver.Server.FindUser(AppDriver.User).itemsMain.Count);
            Assert.Equal("UserItemsRecord", app.Page.GetType().Name);

            app.Type("accountName", "保險");
            app.Answers.Enqueue("ok");
            app.Tap("儲存");
            // With a name the same add succeeds and the server gains exactly one category.
            Assert.True(app.Said("新增主科目已經完成"));
            Assert.Equal(before + 1, AppDriver.Server.FindUser(AppDriver.User).itemsMain.Count);
        }

        [Fact]
        public void CategoriesShowOnPivotsAndAreAddedAndEditedOnTheServer()
        {
            var app = OpenSetting(2);
            Assert.Equal("UserItemsMain", app.Page.GetType().Name);
            // The categories sit on three pivots; index 1 holds 薪資.
            app.Pick("mainPivot", 1);
            Assert.Contains("薪資 (顯示)", app.ScreenText);

            app.Pick("mainPivot", 0);
            app.Tap("編輯@2");
            // The record page is shared: its label reads 主科目 for a category and 次科目 for a
            // sub-category.
            Assert.Equal("主科目", app.Find<TextBlock>("accountLabel").Text);
            app.Type("accountName", "交通費");
            // pzenable index 1 turns the category off, listed as 關閉.
            app.Pick("pzenable", 1);
            app.Answers.Enqueue("ok");
            app.Tap("儲存");
            Assert.True(app.Said("修改主科目已經完成"));
            Assert.Contains("交通費", AppDriver.ReadFile("\\UserItemsMain.txt"));
            Assert.Contains("交通費 (關閉)", app.ScreenText);

            app.Pick("mainPivot", 2);
            app.Tap("新增");
            app.Type("accountName", "還款");
            app.Answers.Enqueue("ok");
            app.Tap("儲存");
            Assert.True(app.Said("新增主科目已經完成"));
            // A category added on the third pivot is stored with ptopid 23.
            Assert.Contains(AppDriver.Server.FindUser(AppDriver.User).itemsMain, m => m.ztypename == "還款" && m.ptopid == "23");

            app.Pick("mainPivot", 0);
            // Picking a category opens its sub-categories.
            app.Pick("ExpenseMainListBox", 0);
            Assert.Equal("UserItemsSub", app.Page.GetType().Name);
            Assert.Contains("早餐 (常用)", app.ScreenText);
            app.Tap("新增");
            Assert.Equal("次科目", app.Find<TextBlock>("accountLabel").Text);
            app.Type("accountName", "宵夜");
            // Tapping pzcomuse turns common use off, so the new sub-category lists as 不常用.
            app.Tap("pzcomuse");
            app.Answers.Enqueue("ok");
            app.Tap("儲存");
            Assert.True(app.Said("新增次科目已經完成"));
            Assert.Contains("宵夜 (不常用)", app.ScreenText);

            app.Tap("编辑@1");
            app.Type("accountName", "早午餐");
            app.Answers.Enqueue("ok");
            app.Tap("儲存");
            Assert.True(app.Said("修改次科目已經完成"));
            Assert.Contains("早午餐", AppDriver.ReadFile("\\UserItemsSub.txt"));
            // Renaming keeps the sub-category's common-use flag Y.
            Assert.Contains(AppDriver.Server.FindUser(AppDriver.User).itemsSub, s => s.ztypename == "早午餐" && s.zcomuse == "Y");
            Assert.Contains("早午餐 (常用)", app.ScreenText);
        }

        [Fact]
        public void DiariesAreListedAddedAndEdited()
        {
            var app = OpenSetting(3);
            Assert.Contains("裝潢新家 | 私密 | 居家 | 下拉顯示", app.ScreenText);

            app.Tap("新增");
            app.Type("ztitle", "露營");
            app.Type("ztype", "旅遊");
            app.Answers.Enqueue("ok");
            app.Tap("儲存");
            Assert.True(app.Said("新增日記已經完成"));
            // A new diary is stored with zinlist 1 and lists as 公開 and 下拉不顯示.
            Assert.Contains(AppDriver.Server.FindUser(AppDriver.User).diaries, d => d.ztitle == "露營" && d.zinlist == "1");
            Assert.Contains("露營 | 公開 | 旅遊 | 下拉不顯示", app.ScreenText);

            // Index 0 is a diary that existed before, not 露營: after the rename it lists with 下拉顯示.
            app.Pick("MainListBox", 0);
            app.Type("ztitle", "日本旅遊2026");
            app.Answers.Enqueue("ok");
            app.Tap("儲存");
            Assert.True(app.Said("修改日記已經完成"));
            Assert.Contains("日本旅遊2026", AppDriver.ReadFile("\\diary.txt"));
            Assert.Contains("日本旅遊2026 | 公開 | 旅遊 | 下拉顯示", app.ScreenText);
        }

        [Fact]
        public void ADiaryNeedsTitleAndType()
        {
            var app = OpenSetting(3);
            app.Tap("新增");
            app.Answers.Enqueue("ok");
            app.Tap("儲存");
            app.Type("ztitle", "露營");
            app.Answers.Enqueue("ok");
            app.Tap("儲存");
            // Each of the two failed saves reports one empty field, title first, then type.
            Assert.True(app.Said("日記標題欄位不可為空白") && app.Said("日記類型欄位不可為空白"));
            app.Type("ztype", "旅遊");
            AppDriver.Offline(() => app.Tap("儲存"));
            Assert.True(app.Said("請確認您的手機可以連上網路"));
            // With both fields filled the save fails only because of the network, and the server
            // gets no diary.
            Assert.DoesNotContain(AppDriver.Server.FindUser(AppDriver.User).diaries, d => d.ztitle == "露營");
        }

        [Fact]
        public void ChoosingADefaultCurrencyReachesTheServer()
        {
            var app = OpenSetting(4);
            Assert.Contains("美元 | USD | 30.5 | 2", app.ScreenText);
            // The default currency picker starts at index 0.
            Assert.Equal(0, app.Find<ListPicker>("defaultCurrency").SelectedIndex);

            app.Answers.Enqueue("ok");
            // After the confirmation, picking index 1 stores currency 2 in the phone setting, the
            // server profile and userprofile.txt.
            app.Pick("defaultCurrency", 1);
            Assert.Equal("2", Settings.defaultCurrency.Value);
            Assert.Equal("2", AppDriver.Server.FindUser(AppDriver.User).profile.currency);
            Assert.Contains("\"currency\":\"2\"", AppDriver.ReadFile("\\userprofile.txt"));

            // Offline, the same pick reports the network message.
            AppDriver.Offline(() => app.Pick("defaultCurrency", 2));
            Assert.True(app.Said("請確認您的手機可以連上網路"));
        }
    }
}

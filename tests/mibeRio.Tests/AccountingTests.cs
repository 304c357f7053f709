/*
 * Drives the accounting page through AppDriver against the stub server and checks what a save
 * writes to userbook.txt in isolated storage and to the per-pivot drafts kept in Settings. Each
 * test begins with LoggedIn, which wipes the phone, reseeds the server and logs in, so no test
 * depends on another's records. The tests set controls with Pick and Type, set the date and time
 * through When, and tap buttons by caption or name. They then read the newest record back through
 * Book and compare its fields as string arrays. Photo and Size make and measure the JPEGs used by
 * the photo tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using mibeRio.commonClass;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Controls.Maps;
using PhoneStub;
using SkiaSharp;
using Xunit;

namespace mibeRio.Tests
{
    public class AccountingTests
    {
        [Fact]
        public void RecordAnExpense()
        {
            // No grade is passed, so the seed user keeps its own grade; the photo and GPS buttons
            // checked below depend on that.
            var app = AppDriver.LoggedIn();
            // The login download must be over before the page is used, so the element named
            // remoteUpdating is expected collapsed.
            Assert.Equal(Visibility.Collapsed, app.Find<UIElement>("remoteUpdating").Visibility);
            // grade "S": no photo and no GPS
            Assert.Equal(Visibility.Collapsed, app.Find<UIElement>("expense_photoButton_Label").Visibility);
            Assert.Equal(Visibility.Collapsed, app.Find<UIElement>("expense_LatitudeLongitude_button").Visibility);

            // Pick takes list indices, and the codes asserted below come from the seeded server
            // lists. Row 2 of the top category becomes 302, row 1 of its sub-items becomes 405 and
            // row 2 of the accounts becomes 202, so reordering the seed changes these
            // expectations.
            app.Pick("expense_ptopid", 2);
            app.Pick("expense_pitem", 1);
            app.Pick("expense_paccid", 2);
            app.Type("expense_zmoney", "123.5");
            app.Type("expense_zmemo", "計程車");
            app.Pick("expense_dialy", 1);
            app.Pick("expense_type", 1);
            app.Pick("expense_plocation", 2);
            // Both pickers must be set before the tap, because the record stores the date and the
            // time as separate strings.
            When(app, "expense", "2026-11-05 08:15:00");
            app.Tap("儲存");

            // Said searches every line the app has printed since launch, so an earlier message
            // would also match.
            Assert.True(app.Said("該紀錄已經儲存了"));
            var r = Book().Last();
            // Traced values: dialy row 1 saves as pprjuid 501, type row 1 as property W, and
            // plocation row 2 as 602. The amount keeps the text exactly as typed.
            Assert.Equal(new[] { "EXP", "302", "405", "202", "123.5", "計程車", "501", "W", "602", "2026-11-05", "08:15:00" },
                new[] { r.ztype, r.ptopid, r.pitemid, r.paccid, r.zmoney, r.zexpnote, r.pprjuid, r.property, r.plocation, r.zdate, r.ztime });
            // A successful save replaces the draft, so the amount box shows 0 and the memo is
            // empty.
            Assert.Equal("0", app.Find<TextBox>("expense_zmoney").Text);
            Assert.Equal("", app.Find<TextBox>("expense_zmemo").Text);
            // The replacement draft gets a new uid, and the next save does not overwrite the
            // record just written.
            Assert.NotEqual(r.uid, Settings.userBookNode_Expense.Value.uid);

            app.Type("expense_zmoney", "80");
            app.Tap("儲存");
            // The second save carries 301 and 401 rather than 302 and 405, so the category picked
            // for the first record was not kept. Book reads the file again on each call.
            Assert.Equal(new[] { "301", "401" }, new[] { Book().Last().ptopid, Book().Last().pitemid });
        }

        [Fact]
        public void RecordAnIncome()
        {
            var app = AppDriver.LoggedIn();
            // Row 1 of pivot1 is the income tab and row 2 is the transfer tab.
            app.Pick("pivot1", 1);
            app.Pick("income_ptopid", 1);
            app.Pick("income_pitem", 1);
            app.Pick("income_paccid", 3);
            app.Type("income_zmoney", "50000");
            app.Type("income_zmemo", "薪水");
            app.Pick("income_dialy", 2);
            app.Pick("income_type", 1);
            app.Pick("income_plocation", 1);
            When(app, "income", "2026-10-01 09:30:00");
            app.Tap("儲存");

            var r = Book().Last();
            // For income, type row 1 saves as M (the same row on the expense tab gave W), dialy
            // row 2 as 502, and plocation row 1 as 601.
            Assert.Equal(new[] { "INC", "311", "411", "203", "50000", "薪水", "502", "M", "601", "2026-10-01", "09:30:00" },
                new[] { r.ztype, r.ptopid, r.pitemid, r.paccid, r.zmoney, r.zexpnote, r.pprjuid, r.property, r.plocation, r.zdate, r.ztime });
            Assert.Equal("0", app.Find<TextBox>("income_zmoney").Text);
        }

        [Fact]
        public void RecordATransfer()
        {
            var app = AppDriver.LoggedIn();
            app.Pick("pivot1", 2);
            app.Pick("transfer_ptopid", 1);
            app.Pick("transfer_pitem", 1);
            app.Pick("transfer_fromaccid", 1);
            app.Pick("transfer_toaccid", 3);
            app.Type("transfer_zmoney", "1000");
            app.Type("transfer_zfee", "15");
            // The three amounts are typed separately, and the record keeps each one as typed: 1000
            // out, 15 fee, 985 in.
            app.Type("transfer_ztomoney", "985");
            app.Type("transfer_zmemo", "提款");
            app.Pick("transfer_dialy", 1);
            When(app, "transfer", "2026-09-09 12:00:00");
            app.Tap("儲存");

            var r = Book().Last();
            // A transfer stores pfromaccid and ptoaccid in place of a single paccid; from row 1
            // becomes 201 and to row 3 becomes 203.
            Assert.Equal(new[] { "TRANS", "321", "414", "201", "203", "1000", "15", "985", "提款", "501", "2026-09-09", "12:00:00" },
                new[] { r.ztype, r.ptopid, r.pitemid, r.pfromaccid, r.ptoaccid, r.zmoney, r.zfee, r.ztomoney, r.zexpnote, r.pprjuid, r.zdate, r.ztime });
            Assert.Equal("0", app.Find<TextBox>("transfer_zmoney").Text);
        }

        [Fact]
        public void AnInstallmentExpenseSavesItsAmountAndDownPaymentSwapped()
        {
            var app = AppDriver.LoggedIn();
            // The installment count box stays hidden until the installment toggle is tapped.
            Assert.Equal(Visibility.Collapsed, app.Find<UIElement>("expense_zinsnums").Visibility);
            app.Tap("expense_zifinsUse");
            Assert.Equal(Visibility.Visible, app.Find<UIElement>("expense_zinsnums").Visibility);
            app.Type("expense_zmoney", "12000");
            app.Type("expense_zinsnums", "12");
            app.Type("expense_ztotal", "1000");
            app.Tap("儲存");

            var r = Book().Last();
            // The 12000 typed as the amount is saved in ztotal, and the 1000 typed as the down
            // payment is saved in zmoney.
            Assert.Equal(new[] { "Y", "12", "1000", "12000" }, new[] { r.zifins, r.zinsnums, r.zmoney, r.ztotal });
        }

        [Fact]
        public void SaveChecksStopAtTheFirstProblem()
        {
            var app = AppDriver.LoggedIn();
            // Output is cleared before each tap, so each assertion sees only the messages from
            // that one save.
            Func<string> save = () => { app.Output.Clear(); app.Tap("儲存"); return string.Join("\n", app.Output); };

            // The amount starts at 0, so this is the first check to fail on an untouched draft.
            Assert.Contains("金額欄位不可為0", save());
            app.Type("expense_zmoney", "100");
            // Row 0 of the top category leaves the category empty for the blank-subject check.
            app.Pick("expense_ptopid", 0);
            Assert.Contains("科目與次科目不可為空白", save());
            app.Pick("expense_ptopid", 1);
            app.Pick("expense_pitem", 1);

            // installments: the count must parse; the down payment must be more than 1, the amount more than 0
            app.Tap("expense_zifinsUse");
            app.Type("expense_zinsnums", "x");
            app.Type("expense_ztotal", "500");
            // A count that is not a number fails before either range check is reached.
            Assert.Contains("分期付款的分期期數與頭期款金額必須為數字", save());
            app.Type("expense_zinsnums", "12");
            // A value of 1 in the ztotal box fails this check even though the count is 12.
            app.Type("expense_ztotal", "1");
            Assert.Contains("分期期數必須大於1", save());
            app.Type("expense_ztotal", "500");
            app.Type("expense_zmoney", "-5");
            // With installments on, a negative value in the amount box raises the down-payment
            // message, which matches the swap in the test above.
            Assert.Contains("頭期款金額不可為0", save());
            // ReadFile returns null when the file is missing, so none of the failed saves created
            // userbook.txt.
            Assert.Null(AppDriver.ReadFile("\\userbook.txt"));
        }

        [Fact]
        public void ClearResetsTheDraftsAfterItsConfirmation()
        {
            var app = AppDriver.LoggedIn();
            app.Type("expense_zmoney", "77");
            app.Pick("expense_type", 1);
            app.Pick("pivot1", 1);
            app.Type("income_zmoney", "88");
            var incomeUid = Settings.userBookNode_Income.Value.uid;

            // Answers feeds the confirmation dialog. Cancel leaves every draft as it was,
            // including the typed income amount.
            app.Answers.Enqueue("cancel");
            app.Tap("清空");
            Assert.Equal("88", Settings.userBookNode_Income.Value.zmoney);

            app.Answers.Enqueue("ok");
            app.Tap("清空");
            // Confirming resets every draft rather than only the one whose pivot is showing: the
            // expense amount typed earlier also returns to 0.
            Assert.Equal("0", Settings.userBookNode_Income.Value.zmoney);
            Assert.Equal("0", Settings.userBookNode_Expense.Value.zmoney);
            // A cleared draft also gets a new uid.
            Assert.NotEqual(incomeUid, Settings.userBookNode_Income.Value.uid);
            Assert.Equal("0", app.Find<TextBox>("income_zmoney").Text);
            // the expense type going back to its first row, with the income pivot showing, lands on the income draft
            Assert.Equal(0, app.Find<ListPicker>("expense_type").SelectedIndex);
            // After the clear the three drafts hold different property values: N for expense, W
            // for income and empty for transfer.
            Assert.Equal("N", Settings.userBookNode_Expense.Value.property);
            Assert.Equal("W", Settings.userBookNode_Income.Value.property);
            Assert.Equal("", Settings.userBookNode_Transfer.Value.property);
        }

        [Fact]
        public void SwitchLayoutOnlyWhenAdding()
        {
            var app = AppDriver.LoggedIn();
            Assert.False(Settings.simpleMode.Value);
            // Buttons are tapped by their caption, and the caption changes with the mode. Simple
            // mode collapses the sub-item picker.
            app.Tap("顯示 精簡介面");
            Assert.True(Settings.simpleMode.Value);
            Assert.Equal(Visibility.Collapsed, app.Find<UIElement>("expense_pitem").Visibility);
            app.Tap("顯示 完整介面");
            Assert.False(Settings.simpleMode.Value);
            Assert.Equal(Visibility.Visible, app.Find<UIElement>("expense_pitem").Visibility);

            // The record mode is set directly in Settings. With U the layout toggle only prints
            // its message and simpleMode stays false.
            Settings.accountRecordMode.Value = "U";
            app.Tap("顯示 精簡介面");
            Assert.True(app.Said("該功能僅限帳目新增使用"));
            Assert.False(Settings.simpleMode.Value);
        }

        [Fact]
        public void KeptColumnsSurviveTheSave()
        {
            var app = AppDriver.LoggedIn();
            // This opens the accKeepRecord page. On that page each check box tap flips one flag in
            // keepRecordColumn.
            app.Tap("記憶欄位");
            Assert.Equal("accKeepRecord", app.Page.GetType().Name);
            app.Tap("checkBoxDate");
            app.Tap("checkBoxLocation");
            var keep = Settings.keepRecordColumn.Value;
            Assert.Equal(new[] { true, false, false, false, false, true }, new[] { keep.Date, keep.Account, keep.Pacc, keep.Pprju, keep.StatAttribute, keep.Location });
            // Back returns to the accounting page with the new flags already stored.
            app.Back();

            When(app, "expense", "2026-11-05 08:15:00");
            app.Pick("expense_plocation", 2);
            app.Pick("expense_dialy", 1);
            app.Type("expense_zmoney", "60");
            app.Tap("儲存");

            var d = Settings.userBookNode_Expense.Value;
            // After the save, the new draft keeps the kept date, time and location (602). The
            // picked dialy row is not a kept column, so pprjuid goes back to empty, and the amount
            // resets to 0.
            Assert.Equal(new[] { "2026-11-05", "08:15:00", "602", "", "0" }, new[] { d.zdate, d.ztime, d.plocation, d.pprjuid, d.zmoney });
            // The location picker still shows row 2, matching the kept value.
            Assert.Equal(2, app.Find<ListPicker>("expense_plocation").SelectedIndex);
        }

        [Fact]
        public void InvoiceNumberAndCountReachTheExpense()
        {
            var app = AppDriver.LoggedIn();
            // Tapping the invoice text opens the invoice page, and Back brings its values to the
            // expense draft. The summary combines the number with the count.
            app.Tap("expense_zinvoice");
            Assert.Equal("invoice", app.Page.GetType().Name);
            app.Type("invoiceNo", "AB12345678");
            app.Type("invoiceTotal", "3");
            app.Back();
            Assert.Equal("AB12345678, 共 3 張", app.Find<TextBlock>("expense_zinvoice").Text);

            app.Tap("expense_zinvoice");
            // Reopening the page shows the count already held by the draft.
            Assert.Equal("3", app.Find<TextBox>("invoiceTotal").Text);
            app.Back();
            app.Type("expense_zmoney", "90");
            app.Tap("儲存");
            var r = Book().Last();
            // The invoice number is saved in zinvoice1 and the count in zinvoice2.
            Assert.Equal(new[] { "AB12345678", "3" }, new[] { r.zinvoice1, r.zinvoice2 });

            app.Tap("expense_zinvoice");
            app.Type("invoiceTotal", "2");
            app.Back();
            app.Type("expense_zmoney", "40");
            app.Tap("儲存");
            // The save cleared the draft's invoice. A count of 2 entered with no number is then
            // saved as an empty number and a count of 0.
            Assert.Equal(new[] { "", "0" }, new[] { Book().Last().zinvoice1, Book().Last().zinvoice2 });
        }

        [Fact]
        public void PhotosFromTheLibraryAndTheCameraAreResizedAndSaved()
        {
            // Grade V makes the photo and GPS buttons visible.
            var app = AppDriver.LoggedIn("V");
            Assert.Equal(Visibility.Visible, app.Find<UIElement>("expense_photoButton_Label").Visibility);
            var uid = Settings.userBookNode_Expense.Value.uid;
            // The queued answer is the file path that the photo chooser returns.
            app.Answers.Enqueue(Photo(50, 100));
            app.Tap("expense_libraryButton");
            // Each photo is named after the uid of its draft, so the expense and income photos do
            // not collide.
            Assert.Equal("UMPhoto" + uid + ".jpg", Settings.userBookNode_Expense.Value.pphoto);
            // Both sides are scaled by five with the aspect ratio kept: 50×100 becomes 250×500,
            // and below 100×50 becomes 500×250.
            Assert.Equal(new[] { 250, 500 }, Size("\\UMPhoto" + uid + ".jpg"));
            // A photo taken from the library is not saved back to the media library, but a camera
            // photo is.
            Assert.False(app.Said("[MediaLibrary]"));

            app.Pick("pivot1", 1);
            var incomeUid = Settings.userBookNode_Income.Value.uid;
            app.Answers.Enqueue(Photo(100, 50));
            app.Tap("income_cameraButton");
            Assert.Equal("UMPhoto" + incomeUid + ".jpg", Settings.userBookNode_Income.Value.pphoto);
            Assert.Equal(new[] { 500, 250 }, Size("\\UMPhoto" + incomeUid + ".jpg"));
            Assert.True(app.Said("[MediaLibrary] saved picture UMPhoto" + incomeUid + ".jpg"));

            app.Pick("pivot1", 0);
            app.Type("expense_zmoney", "45");
            app.Tap("儲存");
            // The expense draft keeps its photo across the pivot switch, and the saved record
            // carries that file name.
            Assert.Equal("UMPhoto" + uid + ".jpg", Book().Last().pphoto);
        }

        [Fact]
        public void GpsPositionGoesOnTheRecordAndShowsOnTheMap()
        {
            var app = AppDriver.LoggedIn("V");
            // The ok answers the prompt that turns GPS on, which stores Yes in usingGPS.
            app.Answers.Enqueue("ok");
            app.Tap("expense_LatitudeLongitude_button");
            Assert.Equal("Yes", Settings.usingGPS.Value);
            // pressed again before the fixes arrive: the first watcher stops, only one counts fixes
            app.Tap("expense_LatitudeLongitude_button");
            // Handset.Gps only queues the fixes, and Pump delivers them. Two identical fixes still
            // show one position.
            Handset.Gps(25.5, 121.25);
            Handset.Gps(25.5, 121.25);
            Handset.Pump();
            Assert.Equal("(25.5,121.25)", app.Find<TextBlock>("expense_LatitudeLongitude").Text);
            Assert.Equal(new[] { "25.5", "121.25" }, new[] { Settings.userBookNode_Expense.Value.zlat, Settings.userBookNode_Expense.Value.zlng });

            app.Tap("expense_LatitudeLongitude");
            Assert.Equal("mapView", app.Page.GetType().Name);
            var map = app.Find<Map>("map1");
            // The map opens centred on the stored position at zoom level 15.
            Assert.Equal(new[] { 25.5, 121.25, 15 }, new[] { map.Center.Latitude, map.Center.Longitude, map.ZoomLevel });
            // The children are in order: the tile layer first, then the pin drawn over it.
            Assert.Equal(new[] { "MapTileLayer", "Pushpin" }, map.Children.Select(c => c.GetType().Name));
        }

        [Fact]
        public void ACloudRecordSavedWithNoNetworkSaysSoAndStays()
        {
            var app = AppDriver.LoggedIn("V");
            // From the main page the search page is opened with searchSource row 1, and row 1 of
            // the results opens that record on the accounting page.
            app.Back();
            app.Tap("查詢");
            app.Tap("查詢條件");
            app.Pick("searchSource", 1);
            app.Tap("確定");
            app.Pick("FirstListBox", 1);
            app.Type("expense_zmoney", "70");
            // Offline stops the server only for this tap. The record stays open on the accounting
            // page, so it can be saved again.
            AppDriver.Offline(() => app.Tap("儲存"));
            Assert.True(app.Said("錯誤訊息:請確認您的手機可以連上網路"));
            Assert.Equal("accounting", app.Page.GetType().Name);

            // with a photo, the image upload fails first
            app.Answers.Enqueue(Photo(50, 100));
            app.Tap("expense_libraryButton");
            // Output is cleared so that the message checked next comes from this second save.
            app.Output.Clear();
            AppDriver.Offline(() => app.Tap("儲存"));
            Assert.True(app.Said("錯誤訊息:請確認您的手機可以連上網路"));
            Assert.Equal("accounting", app.Page.GetType().Name);
        }

        /// <summary>
        /// Sets the date and time pickers of one pivot from one timestamp, then pumps so the change
        /// reaches that pivot's draft before the next step.
        /// </summary>
        static void When(AppDriver app, string pivot, string at)
        {
            app.Find<DatePicker>(pivot + "_zdate").Value = DateTime.Parse(at);
            app.Find<TimePicker>(pivot + "_ztime").Value = DateTime.Parse(at);
            Handset.Pump();
        }

        /// <summary>
        /// Meant to be called only after a save: if the file is missing, ReadJson passes null to
        /// GetBytes, which throws.
        /// </summary>
        static List<ClassUserBookNode> Book() { return AppDriver.ReadJson<List<ClassUserBookNode>>("\\userbook.txt"); }

        /// <summary>
        /// Writes a blank JPEG of the given size to the temp folder and returns its path for a
        /// chooser answer. Photos of the same size share a file name, so each call overwrites the
        /// last one.
        /// </summary>
        internal static string Photo(int width, int height)
        {
            var path = Path.Combine(Path.GetTempPath(), "mibeRio-photo-" + width + "x" + height + ".jpg");
            using (var bitmap = new SKBitmap(width, height))
            using (var data = bitmap.Encode(SKEncodedImageFormat.Jpeg, 50))
                File.WriteAllBytes(path, data.ToArray());
            return path;
        }

        /// <summary>
        /// Decodes a photo from the app's isolated store and returns its width and height.
        /// </summary>
        static int[] Size(string file)
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var s = store.OpenFile(file, FileMode.Open))
            using (var bitmap = SKBitmap.Decode(s))
                return new[] { bitmap.Width, bitmap.Height };
        }
    }
}

/*
 * Drives the accounting query and upload flows end to end. Expenses are entered on the accounting
 * page with Record. The phone's book file is then read and rewritten directly to plant photos, a
 * bad account id or an installment flag. Query walks from the accounting page to the query list,
 * with the phone or the cloud as source. Results are checked through the list rows, the status
 * text, the dialog output, the isolated-storage files and the user record on AppDriver.Server.
 * Photos are small real JPEGs made with SkiaSharp, so the upload, the photo chooser and the VIP
 * thumbnail all have an image to read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Windows.Controls;
using mibeRio.commonClass;
using Microsoft.Phone.Controls;
using PhoneStub;
using SkiaSharp;
using Xunit;

namespace mibeRio.Tests
{
    public class QueryTests
    {
        /// <summary>On the accounting page: an expense of the first category and sub-category on the given account.</summary>
        static void Record(AppDriver app, string money, int account = 1)
        {
            // Index 1 of each picker is the first real choice. Account 4, used by the totals test,
            // puts the amount in the US dollar section of the report.
            app.Pick("expense_ptopid", 1);
            app.Pick("expense_pitem", 1);
            app.Pick("expense_paccid", account);
            app.Type("expense_zmoney", money);
            app.Tap("儲存");
        }

        /// <summary>From the accounting page: main page, 查詢, 查詢條件 with the source (0 phone, 1 cloud), 確定.</summary>
        static void Query(AppDriver app, int source, string from = null, string to = null)
        {
            // Back leaves the accounting page for the main page, where 查詢 is.
            app.Back();
            app.Tap("查詢");
            app.Tap("查詢條件");
            // The dates are set on the pickers directly; when left null the page's default range
            // applies, which the phone query test shows excludes a record dated 30 days back.
            if (from != null) app.Find<DatePicker>("beginDate").Value = DateTime.Parse(from);
            if (to != null) app.Find<DatePicker>("endDate").Value = DateTime.Parse(to);
            app.Pick("searchSource", source);
            app.Tap("確定");
            Assert.Equal("queryAccounting", app.Page.GetType().Name);
        }

        static List<string> Rows(AppDriver app)
        {
            // Each row is joined as type, amount, category and date, for example "消費 | $120元 |
            // 餐飲-早餐 | " followed by today's date in yyyy-MM-dd.
            return app.Find<ListBox>("FirstListBox").View.Cast<ItemViewImageModel>()
                .Select(r => string.Join(" | ", r.LineTwo, r.LineFour, r.LineFive, r.LineOne)).ToList();
        }

        static string Status(AppDriver app) { return app.Find<TextBlock>("queryResult").Text; }

        /// <summary>
        /// userbook.txt holds the records kept on the phone that have not been uploaded; the upload
        /// test finds it empty afterwards.
        /// </summary>
        static List<ClassUserBookNode> Book() { return AppDriver.ReadJson<List<ClassUserBookNode>>("\\userbook.txt"); }

        /// <summary>Logged in, two expenses kept (111 and 222), the one at photoIndex with a photo, on the upload page.</summary>
        static AppDriver TwoRecordsOnTheUploadPage(int photoIndex)
        {
            var app = AppDriver.LoggedIn();
            Record(app, "111");
            Record(app, "222");
            var book = Book();
            // The photo name is built from the record's uid, and WritePhoto stores a JPEG under
            // the same name with a leading backslash, so the record and its file match.
            book[photoIndex].pphoto = "UMPhoto" + book[photoIndex].uid + ".jpg";
            WriteBook(book);
            WritePhoto("\\" + book[photoIndex].pphoto);
            app.Back();
            app.Tap("上傳");
            return app;
        }

        static void WriteBook(List<ClassUserBookNode> book)
        {
            // ClassUserBook.writeFile writes the whole list back, so WriteBook replaces the
            // phone's book with exactly the nodes given.
            var b = new ClassUserBook();
            b.Items = book;
            b.writeFile();
        }

        /// <summary>A small JPEG, into the phone's isolated store or (name null) a file for the photo chooser.</summary>
        static string WritePhoto(string name)
        {
            // The image is 40 by 20 pixels at JPEG quality 80; the VIP test checks the width of 40
            // on the decoded thumbnail.
            using (var bmp = new SKBitmap(40, 20))
            using (var data = bmp.Encode(SKEncodedImageFormat.Jpeg, 80))
            {
                if (name == null)
                {
                    // With no name the JPEG goes to the temp folder and its path is returned, to
                    // be queued as the answer the photo chooser reads.
                    name = Path.Combine(Path.GetTempPath(), "queryTestPhoto.jpg");
                    File.WriteAllBytes(name, data.ToArray());
                    return name;
                }
                using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                using (var f = store.CreateFile(name))
                    data.SaveTo(f);
                return name;
            }
        }


        [Fact]
        public void QueryOnThePhoneListsTheRecordsOfTheRange()
        {
            var app = AppDriver.LoggedIn();
            Record(app, "120");
            // Moving the date picker 30 days back before the second record keeps 65 out of the
            // default range, so only the 120 expense is listed.
            app.Find<DatePicker>("expense_zdate").Value = DateTime.Today.AddDays(-30);
            Handset.Pump();
            Record(app, "65");

            Query(app, 0);

            var rows = Rows(app);
            Assert.Single(rows);
            Assert.Contains("消費 | $120元 | 餐飲-早餐 | " + DateTime.Today.ToString("yyyy-MM-dd"), rows[0]);
            Assert.Equal("搜尋結果，共 1 筆帳目", Status(app));
        }

        [Fact]
        public void QueryInTheCloudListsTheServerRecords()
        {
            var app = AppDriver.LoggedIn();
            // The offline attempt must report the network error before the same query succeeds
            // online.
            AppDriver.Offline(() => Query(app, 1));
            Assert.True(app.Said("錯誤訊息:請確認您的手機可以連上網路"), string.Join("\n", app.Output));

            Query(app, 1);

            var rows = Rows(app);
            // The cloud list holds the user's 7 server records; the fourth row, index 3, is the
            // salary income.
            Assert.Equal(7, rows.Count);
            Assert.Contains("收入 | $42000元 | 薪資-月薪", rows[3]);
            Assert.Equal("搜尋結果，共 7 筆帳目", Status(app));
            // After a cloud query the record source setting is O.
            Assert.Equal("O", Settings.accountRecordSource.Value);
        }

        [Fact]
        public void TotalsSumPerCurrencyAndInTWD()
        {
            var app = AppDriver.LoggedIn();
            Record(app, "12.6");
            Record(app, "10", 4);
            Query(app, 0);

            app.Answers.Enqueue("ok");
            app.Tap("統計金額");

            // The report separates lines with \r\n. TWD and US dollar totals are listed
            // separately, and 318 matches 12.6 + 10 × 30.5 = 317.6 rounded, 30.5 being the US
            // dollar rate the currency list shows.
            Assert.True(app.Said("統計金額: 新台幣\r\n 消費 12.6元\r\n-收入 0元\r\n-轉帳 0元\r\n\r\n美元\r\n 消費 10元"), string.Join("\n", app.Output));
            Assert.True(app.Said("整體統計(台幣)\r\n 消費 318元"));
        }

        [Fact]
        public void EditingAPhoneRecordWritesItBack()
        {
            var app = AppDriver.LoggedIn();
            Record(app, "120");
            Query(app, 0);

            app.Pick("FirstListBox", 0);
            // Picking a row opens the record for editing with accountRecordMode set to U.
            Assert.Equal("U", Settings.accountRecordMode.Value);
            app.Type("expense_zmoney", "150");
            app.Tap("儲存");

            Assert.Contains("$150元", Rows(app)[0]);
            Assert.Equal("150", Book().Single().zmoney);
            // The edit lands in both the phone book and userbookQuery.txt, the file the query list
            // reads from.
            Assert.Equal("150", AppDriver.ReadJson<List<ClassUserBookNode>>("\\userbookQuery.txt").Single().zmoney);
        }

        [Fact]
        public void EditingACloudRecordSendsItAndItsPhotoToTheServer()
        {
            // The user logs in with grade V, as the VIP photo test does, before editing a cloud
            // record with a photo.
            var app = AppDriver.LoggedIn("V");
            Query(app, 1);

            app.Pick("FirstListBox", 1);
            app.Type("expense_zmoney", "70");
            // The queued path is the chooser's answer when the library button is tapped.
            app.Answers.Enqueue(WritePhoto(null));
            app.Tap("expense_libraryButton");
            app.Tap("儲存");

            Assert.Equal("queryAccounting", app.Page.GetType().Name);
            Assert.Contains("$70元", Rows(app)[1]);
            var user = AppDriver.Server.FindUser(AppDriver.User);
            var edited = user.book.Single(b => b.uid == "802");
            Assert.Equal("70", edited.zmoney);
            // The server keeps the uploaded image under the record's pimguid.
            Assert.True(user.images.ContainsKey(edited.pimguid));
        }

        [Fact]
        public void DeletingAPhoneRecordAsksAndRemovesIt()
        {
            var app = AppDriver.LoggedIn();
            Record(app, "120");
            Record(app, "65");
            Query(app, 0);

            // With "cancel" nothing is deleted; with "ok" the record at 刪除@1 (the 120 one) goes
            // and 65 remains.
            app.Answers.Enqueue("cancel");
            app.Tap("刪除@1");
            Assert.Equal(2, Book().Count);

            app.Answers.Enqueue("ok");
            app.Tap("刪除@1");
            Assert.Equal("65", Book().Single().zmoney);
            Assert.Single(Rows(app));
        }

        [Fact]
        public void DeletingACloudRecordRemovesItOnTheServer()
        {
            var app = AppDriver.LoggedIn();
            Query(app, 1);

            app.Answers.Enqueue("ok");
            // 刪除@3 removes server record 803, leaving 6 of the 7 rows.
            app.Tap("刪除@3");

            Assert.DoesNotContain(AppDriver.Server.FindUser(AppDriver.User).book, b => b.uid == "803");
            Assert.Equal(6, Rows(app).Count);

            // Offline, the delete reports the network error and the server keeps the same number
            // of records.
            var kept = AppDriver.Server.FindUser(AppDriver.User).book.Count;
            app.Answers.Enqueue("ok");
            AppDriver.Offline(() => app.Tap("刪除@3"));
            Assert.True(app.Said("錯誤訊息:請確認您的手機可以連上網路"), string.Join("\n", app.Output));
            Assert.Equal(kept, AppDriver.Server.FindUser(AppDriver.User).book.Count);
        }

        [Fact]
        public void AnInstallmentRecordIsNeitherDeletedNorEdited()
        {
            var app = AppDriver.LoggedIn();
            Record(app, "120");
            var book = Book();
            book[0].zifins = "I";
            WriteBook(book);
            Query(app, 0);

            app.Tap("刪除");
            app.Pick("FirstListBox", 0);

            Assert.Equal(2, app.Output.Count(o => o.Contains("分期款帳目是不允許刪除與修改")));
            Assert.Single(Book());
            Assert.Equal("queryAccounting", app.Page.GetType().Name);
        }

        [Fact]
        public void UploadSendsTheRecordsAndTheirPhotos()
        {
            var app = TwoRecordsOnTheUploadPage(0);
            // The upload page counts the phone's records that have not been uploaded, here 2.
            Assert.Equal("未上傳帳目資料共2筆", app.Find<TextBlock>("textBlock3").Text);

            app.Tap("上傳帳目");

            // The report gives success and failure counts for records and photos separately. Two
            // records are sent but only one has a photo, so the photo count is 1.
            Assert.True(app.Said("上傳帳目\r\n成功筆數 2\r\n失敗筆數 0\r\n\r\n上傳圖片\r\n成功筆數 1\r\n失敗筆數 0"), string.Join("\n", app.Output));
            Assert.Empty(Book());
            var user = AppDriver.Server.FindUser(AppDriver.User);
            var sent = user.book.Single(b => b.zmoney == "111");
            Assert.True(user.images.ContainsKey(sent.pimguid));
            Query(app, 1);
            // 9 is the 7 seeded cloud records plus the 2 uploaded.
            Assert.Equal(9, Rows(app).Count);
        }

        [Fact]
        public void ARecordTheServerRefusesStaysOnThePhoneUnchanged()
        {
            var app = AppDriver.LoggedIn();
            Record(app, "111");
            Record(app, "222");
            var book = Book();
            // Account id 999 makes the server refuse this record. Its serialized JSON is taken
            // before the upload, so the record left on the phone can be compared field for field.
            book[0].paccid = "999";
            WriteBook(book);
            var refused = Json(book[0]);
            app.Back();
            app.Tap("上傳");

            app.Tap("上傳帳目");

            Assert.True(app.Said("成功筆數 1\r\n失敗筆數 1"), string.Join("\n", app.Output));
            Assert.Equal(refused, Json(Book().Single()));
            Assert.Single(AppDriver.Server.FindUser(AppDriver.User).book, b => b.zmoney == "222");

            // Its photo file is missing, so the server refuses the photo: the report still gives the counts.
            book = Book();
            // The photo name is set but no file is written for it.
            book[0].pphoto = "UMPhoto" + book[0].uid + ".jpg";
            WriteBook(book);
            app.Back();
            app.Tap("上傳");
            app.Tap("上傳帳目");
            Assert.True(app.Said("上傳帳目\r\n成功筆數 0\r\n失敗筆數 1\r\n\r\n上傳圖片\r\n成功筆數 0\r\n失敗筆數 1"), string.Join("\n", app.Output));
        }

        [Fact]
        public void ARecordSentBeforeTheConnectionIsLostLeavesThePhone()
        {
            // Here the second record, index 1, carries the photo.
            var app = TwoRecordsOnTheUploadPage(1);

            // The first record is sent and the second one's photo; the connection is lost before its record goes.
            Screen.Tap("上傳帳目");
            var logs = app.Find<ListBox>("listBoxUpdateLogs");
            // Polls in 5 ms steps, for at most 15 seconds, until the log list holds two entries,
            // the first record and the second photo; the remaining work then runs offline through
            // Pump.
            for (var end = DateTime.UtcNow.AddSeconds(15); logs.View.Count < 2 && DateTime.UtcNow < end; ) Handset.Wait(0.005);
            AppDriver.Offline(() => Handset.Pump());

            Assert.True(app.Said("錯誤訊息:請確認您的手機可以連上網路"), string.Join("\n", app.Output));
            // Only the record not yet sent, 222, stays on the phone.
            Assert.Equal("222", Book().Single().zmoney);
        }

        [Fact]
        public void AVipSeesThePhotoOfAPhoneRecord()
        {
            var app = AppDriver.LoggedIn("V");
            Record(app, "120");
            var book = Book();
            book[0].pphoto = "UMPhoto" + book[0].uid + ".jpg";
            WriteBook(book);
            WritePhoto("\\" + book[0].pphoto);

            Query(app, 0);

            var row = (ItemViewImageModel)app.Find<ListBox>("FirstListBox").View[0];
            // For a VIP the row's LineEight is Visible and LineImg holds the decoded photo, 40
            // pixels wide as WritePhoto made it.
            Assert.Equal("Visible", row.LineEight);
            Assert.Equal(40, row.LineImg.PixelWidth);
        }

        static string Json(ClassUserBookNode node)
        {
            // DataContractJsonSerializer gives a stable text form, so two nodes compare equal when
            // every serialized field matches.
            var ms = new MemoryStream();
            new DataContractJsonSerializer(typeof(ClassUserBookNode)).WriteObject(ms, node);
            return System.Text.Encoding.UTF8.GetString(ms.ToArray());
        }
    }
}

/*
 * Lists account-book entries from a query, lets the user open one for editing or delete it, shows
 * per-currency totals, and syncs entries with a web API. OnNavigatedTo loads the profile,
 * accounts, item names and the query book oub, and refreshLastQueryData turns each entry of oub
 * into a row of queryBookVM. When Settings.accountRecordSource is "L" the entries come from the
 * local full book filtered by date; otherwise getUserBook posts a form and its completion handler
 * replaces oub. A delete puts the chosen entry into tmpub, and updateUserBook uploads that entry
 * before reloading through getUserBook.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using mibeRio.commonClass;
using mibeRio.commonclass;
using System.Windows.Media.Imaging;
using System.IO.IsolatedStorage;
using System.IO;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using System.Windows.Navigation;
using System.Text;

namespace mibeRio.pages
{
    public partial class queryAccounting : PhoneApplicationPage
    {
        /// <summary>
        /// Row models bound to FirstListBox; refreshLastQueryData clears and rebuilds them from
        /// oub.Items, so they always mirror oub after each refresh.
        /// </summary>
        private MainVMImage queryBookVM = new MainVMImage();
        private commonClass.ClassUserProfile oup = new commonClass.ClassUserProfile();
        /// <summary>
        /// The query result book. It is stored separately from the full book, and its Items supply
        /// the rows, the totals in statMoney and the uid lookups.
        /// </summary>
        private commonClass.ClassUserBook oub;
        /// <summary>
        /// Holds the single entry that updateUserBook uploads; deletefavoritor_Click fills it just
        /// before the upload, and the upload completion handler reads Items[0] again for its
        /// message.
        /// </summary>
        private commonClass.ClassUserBook tmpub = new commonClass.ClassUserBook();
        private commonClass.ClassUserAccount oua = new commonClass.ClassUserAccount();
        private commonClass.ClassUserItemsMain ouim = new commonClass.ClassUserItemsMain();
        private commonClass.ClassUserItemsSub ouis = new commonClass.ClassUserItemsSub();
        private commonclass.ClassUserCurrency ouc = new commonclass.ClassUserCurrency();
        private commonclass.ClassStatMoney osm = new commonclass.ClassStatMoney();
        /// <summary>
        /// Profile grade read in OnNavigatedTo; only "V" makes refreshLastQueryData show pictures.
        /// </summary>
        private string grade = "";
        /// <summary>
        /// Replaced with a new instance before each request, so handlers added to an earlier client
        /// do not fire again for later uploads.
        /// </summary>
        private System.Net.WebClient webClient = new System.Net.WebClient();
        /// <summary>
        /// The urAction form value sent by updateUserBook; it must be set before that call, as
        /// deletefavoritor_Click does with "DELE".
        /// </summary>
        private string updateUserBookAction = "";

        public queryAccounting()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

        }

        /// <summary>
        /// Runs on each arrival at the page, including the return from the edit page, so the list
        /// is rebuilt every time and picks up entries changed elsewhere.
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            networkStatus("hiddenShow");
            
            // The profile must be read before refreshLastQueryData runs, because grade decides
            // whether rows get pictures.
            oup.ReadDefinition();
            grade = oup.jItems.grade;
            if (commonClass.Settings.accountRecordSource.Value == "L")
            {
                oub = new commonClass.ClassUserBook("Query");
            }
            else
            {
                oub = new commonClass.ClassUserBook("Query");
            }

            
            // initList needs oub to exist, because it reads the query book from storage and then
            // builds rows from it.
            initList();
            bindContext();
            commonClass.Settings.simpleMode.Value =false;
            if (commonClass.Settings.refreshQueryCondition.Value)
            {
                // The flag is cleared before the query starts, so the query runs once per request
                // even if the page is visited again before the asynchronous search ends.
                commonClass.Settings.refreshQueryCondition.Value = false;
                networkStatus("Searching");
                refreshQueryCondition();
            }
        }

        /// <summary>
        /// Drives the status text and progress bar from a mode string: "hiddenShow" hides both,
        /// "Searching" and "Updating" show a busy message with an indeterminate bar, and any other
        /// value shows the result count. For example, "QueryResult" with five entries in oub shows
        /// a count of 5.
        /// </summary>
        private void networkStatus(string isShow)
        {
            if (isShow == "hiddenShow")
            {
                this.queryResult.Text="";
                this.queryResult.Visibility = System.Windows.Visibility.Collapsed;
                this.performanceProgressBar1.IsIndeterminate = false;
                this.performanceProgressBar1.Visibility = System.Windows.Visibility.Collapsed;
                return;
            }

            if (isShow == "Searching")
            {
                this.queryResult.Text = "正在搜尋雲端帳目中";
                this.queryResult.Visibility = System.Windows.Visibility.Visible;
                this.performanceProgressBar1.IsIndeterminate = true;
                this.performanceProgressBar1.Visibility = System.Windows.Visibility.Visible;
                return;
            }
            
            if (isShow == "Updating")
            {
                this.queryResult.Text = "正在更新雲端帳目中";
                this.queryResult.Visibility = System.Windows.Visibility.Visible;
                this.performanceProgressBar1.IsIndeterminate = true;
                this.performanceProgressBar1.Visibility = System.Windows.Visibility.Visible;
                return;
            }

            // This fallback reads oub.Items.Count, so it relies on oub having been created in
            // OnNavigatedTo.
            this.queryResult.Text = string.Format("搜尋結果，共 {0} 筆帳目", oub.Items.Count);
            this.queryResult.Visibility = System.Windows.Visibility.Visible;
            this.performanceProgressBar1.IsIndeterminate = false;
            this.performanceProgressBar1.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Gives oub the entries that match Settings.queryCondition. The local path works
        /// synchronously and refreshes the rows at once, while the remote path only starts a
        /// request and leaves the refresh to getUserBook_UploadStringComplete.
        /// </summary>
        private void refreshQueryCondition()
        {
            if (commonClass.Settings.accountRecordSource.Value == "L")
            {
                // A local full book that hides the tmpub field; filtering here leaves the upload
                // buffer untouched.
                commonClass.ClassUserBook tmpub = new commonClass.ClassUserBook();
                tmpub.ReadDefinition();

                // oub is emptied before the loop, so the result holds only the matches from this
                // pass and never duplicates earlier results.
                oub.Items.Clear();

                string temp_date;
                foreach (commonClass.ClassUserBookNode item in tmpub.Items)
                {
                    temp_date = item.zdate;
                    // This is a text comparison that includes both ends. It acts as a date range
                    // only when zdate, sbegin and send share one fixed-width, zero-padded format,
                    // so that text order equals date order.
                    if (string.Compare(mibeRio.commonClass.Settings.queryCondition.Value.sbegin, temp_date) <= 0 && string.Compare(temp_date, mibeRio.commonClass.Settings.queryCondition.Value.send) <= 0)
                    {
                        oub.Items.Add(item);
                    }
                }

                // The filtered result is saved as the query book, so initList's later
                // ReadDefinition of oub returns this same set.
                oub.writeFile();
                refreshLastQueryData();
            }
            else
            {
                getUserBook();
            }
        }

        private void bindContext()
        {
            FirstListBox.DataContext = queryBookVM;
        }

        /// <summary>
        /// Reloads the accounts, main items, sub-items and query book from storage, then rebuilds
        /// the rows. Callers that change oub must save it first with writeFile, or the reload
        /// brings back the old data.
        /// </summary>
        private void initList()
        {
            if (queryBookVM.Items.Count > 0)
            {
                queryBookVM.Items.Clear();
            }
            
            
            oua.ReadDefinition();
            ouim.ReadDefinition();
            ouis.ReadDefinition();
            // Reading the query book here discards any in-memory change to oub that was not
            // written, which is why deletefavoritor_Click writes before it calls this method.
            oub.ReadDefinition();
            refreshLastQueryData();
        }

        /// <summary>
        /// Builds one row for each entry in oub.Items. LineOne holds date and time, LineTwo the
        /// type label, LineNight the type icon, LineThree or LineImg the picture, LineFour the
        /// amount, LineFive the item names and LineSix the uid. The selection handler uses LineSix
        /// to find the entry again.
        /// </summary>
        private void refreshLastQueryData()
        {
            queryBookVM.Items.Clear();
            // Any mode other than the three named ones shows the result count, so the status line
            // shows how many entries oub holds when the rebuild starts.
            networkStatus("QueryResult");

            ItemViewImageModel itemPay;
            foreach (commonClass.ClassUserBookNode item in oub.Items)
            {
                itemPay = new ItemViewImageModel();
                itemPay.LineOne = string.Format("{0} {1}", item.zdate, item.ztime);
                // An unknown ztype gets the unknown-type label and no icon, because LineNight
                // stays unset in that case.
                switch (item.ztype)
                {
                    case "EXP":
                        itemPay.LineNight = string.Format("/mibeRio;component/Images/{0}", "miberio_Out_small.png");
                        itemPay.LineTwo = "消費";
                        break;
                    case "INC":
                        itemPay.LineNight = string.Format("/mibeRio;component/Images/{0}", "miberio_In_small.png");
                        itemPay.LineTwo = "收入";
                        break;
                    case "TRANS":
                        itemPay.LineNight = string.Format("/mibeRio;component/Images/{0}", "miberio_InOut_small.png");
                        itemPay.LineTwo = "轉帳";
                        break;
                    default:
                        itemPay.LineTwo = "不明";
                        break;
                }
                // Pictures are chosen only for grade "V". The order is a remote pimgurl first,
                // then a photo file in isolated storage, then the bundled default. LineSeven and
                // LineEight are opposite Visibility names: Seven goes with the LineThree path, and
                // Eight goes with the LineImg bitmap.
                if (grade == "V")
                {
                    if (item.pimgurl == null || item.pimgurl.Trim() == "")
                    {
                        if (item.pphoto == null || item.pphoto.Trim() == "")
                        {
                            itemPay.LineThree = string.Format("/mibeRio;component/Images/{0}", "default.png");
                            itemPay.LineSeven = "Visible";
                            itemPay.LineEight = "Collapsed";
                        }
                        else
                        {
                            itemPay.LineThree = "\\" + item.pphoto;
                            itemPay.LineThree = "";
                            // The photo is read from isolated storage as "\" + pphoto, the name
                            // it was saved under. When that file is missing, the default picture
                            // is shown instead.
                            string path = "\\" + item.pphoto;

                            BitmapImage bitMap = new BitmapImage();
                            // When the file is present, the bitmap is set from the stream and
                            // shown through LineEight; when it is missing, the row falls back to
                            // default.png shown through LineSeven.
                            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                            {
                                if (store.FileExists(path))
                                {
                                    using (IsolatedStorageFileStream imageStream = store.OpenFile(path, FileMode.Open, FileAccess.Read))
                                    {
                                        // SetSource reads the stream here, while the using block
                                        // still holds it open, so the bitmap is complete before
                                        // the stream is disposed.
                                        bitMap.SetSource(imageStream);
                                        itemPay.LineImg = bitMap;
                                        itemPay.LineSeven = "Collapsed";
                                        itemPay.LineEight = "Visible";
                                    }
                                }
                                else
                                {
                                    itemPay.LineThree = string.Format("/mibeRio;component/Images/{0}", "default.png");
                                    itemPay.LineSeven = "Visible";
                                    itemPay.LineEight = "Collapsed";
                                }
                            }

                        }
                    }
                    else
                    {
                        itemPay.LineThree = item.pimgurl;
                        itemPay.LineSeven = "Visible";
                        itemPay.LineEight = "Collapsed";
                    }
                }
                else
                {
                    itemPay.LineThree = "";
                    itemPay.LineSeven = "Collapsed";
                    itemPay.LineEight = "Collapsed";
                }
                itemPay.LineFour = string.Format("${0}元", item.zmoney);
                // The main-item name and the sub-item name are looked up through ouim and ouis,
                // which initList loaded; an id those books don't hold gives whatever findName
                // returns for a missing id.
                itemPay.LineFive = string.Format("{0}-{1}", ouim.findName(item.ptopid), ouis.findName(item.pitemid));
                itemPay.LineSix = item.uid;
                queryBookVM.Items.Add(itemPay);
            }


        }

        /// <summary>
        /// Opens the tapped entry for editing. A selection change that adds anything other than
        /// exactly one item, such as a deselection that adds none, is ignored.
        /// </summary>
        private void FirstListBox_changed(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count != 1)
            {
                return;
            }

            ItemViewImageModel sender_Item = e.AddedItems[0] as ItemViewImageModel;

            string strUid = sender_Item.LineSix;
            // The uid comes from LineSix, so the row is matched to its entry by uid rather than by
            // list position. The uid must be present in oub.Items, because the index is used
            // without a check.
            int find_id = oub.findID(strUid);

            // Installment expenses (ztype "EXP" with zifins "I") cannot be edited. Deletion
            // applies the same rule.
            if (oub.Items[find_id].ztype == "EXP" && oub.Items[find_id].zifins == "I")
            {
                MessageBox.Show("分期款帳目是不允許刪除與修改", "操作提醒", MessageBoxButton.OK);
                return;
            }
            else
            {
                // All three per-type slots are reset and get new ids first. The selected entry is
                // then placed only in the slot for its ztype, so the edit page finds that one
                // filled and the other two blank. Any ztype other than "EXP" or "INC" goes to the
                // transfer slot.
                commonClass.Settings.userBookNode.Value = oub.Items[find_id];
                commonClass.Settings.userBookNode_Expense.Value.reset();
                commonClass.Settings.userBookNode_Expense.Value.generateID();
                commonClass.Settings.userBookNode_Income.Value.reset();
                commonClass.Settings.userBookNode_Income.Value.generateID();
                commonClass.Settings.userBookNode_Transfer.Value.reset();
                commonClass.Settings.userBookNode_Transfer.Value.generateID();
                if (commonClass.Settings.userBookNode.Value.ztype == "EXP")
                {
                    commonClass.Settings.userBookNode_Expense.Value = commonClass.Settings.userBookNode.Value;
                    commonClass.Settings.userBookNode_Expense.Value.switch_zifins_BeforeEdit();
                }
                else if (commonClass.Settings.userBookNode.Value.ztype == "INC")
                {
                    commonClass.Settings.userBookNode_Income.Value = commonClass.Settings.userBookNode.Value;
                }
                else
                {
                    commonClass.Settings.userBookNode_Transfer.Value = commonClass.Settings.userBookNode.Value;
                }
                // "U" marks the accounting page's session as an update of an existing entry, while
                // appbar_button2_Click sets "A" for a new one.
                commonClass.Settings.accountRecordMode.Value = "U";
                NavigationService.Navigate(new Uri("/pages/accounting.xaml", UriKind.Relative));
            }
            
        }

        /// <summary>
        /// statMoney runs on the UI thread and ends in a modal MessageBox, so the bar is turned off
        /// only after that box is dismissed.
        /// </summary>
        private void appbar_button4_Click(object sender, EventArgs e)
        {
            this.performanceProgressBar1.IsIndeterminate = true;
            statMoney();

            this.performanceProgressBar1.IsIndeterminate = false;
        }

        /// <summary>
        /// Totals oub.Items by currency into osm, then adds all currencies into integer totals in
        /// the TWD currency and shows both in one message. The currency of an entry is that of its
        /// account; for a transfer it is that of the from-account. Entries whose account or
        /// currency can't be found are skipped.
        /// </summary>
        private void statMoney()
        {
            string accType = "";
            string accId = "";
            string fromAccId = "";
            string toAccId = "";

            string currId = "";

            int indexFinster = -1;
            int indexFuser = -1;

            int moneyEXP = 0;
            int moneyINC = 0;
            int moneyTRANS = 0;

            ouc.ReadDefinition();

            // osm is cleared first, so repeated presses start from zero instead of adding to the
            // last totals.
            osm.Items.Clear();

            string res = "";

            foreach (var item in oub.Items)
            {
                accType = item.ztype;

                switch(accType)
                {
                    case "EXP":
                        accId = item.paccid;
                        // indexFinster first holds the account index and is then reused for the
                        // index of the statistics node; the account index is no longer needed
                        // after pgcurrency is read.
                        indexFinster = oua.findIndex(accId);
                        if (indexFinster < 0)
                            continue;
                        currId = oua.jItems[indexFinster].pgcurrency;
                        indexFinster = osm.findIndex(currId);
                        indexFuser = ouc.findIndex(currId);
                        if (indexFuser < 0)
                            continue;
                        // The first entry in a currency creates its statistics node from the user
                        // currency record, and the index is looked up again so that the addition
                        // below goes to that new node.
                        if (indexFinster < 0) //new
                        {
                            commonclass.ClassStatMoneyNode s = new commonclass.ClassStatMoneyNode();
                            s.UserCurrencyNode = ouc.jItems[indexFuser];
                            osm.Items.Add(s);
                            indexFinster = osm.findIndex(currId);
                        }
                        // double.Parse throws on a zmoney that is not a number, and nothing here
                        // catches it, so one bad amount stops the whole statistic.
                        osm.Items[indexFinster].moneyEXP += double.Parse(item.zmoney); 
                        break;
                    case "INC":
                        accId = item.paccid;
                        indexFinster = oua.findIndex(accId);
                        if (indexFinster < 0)
                            continue;
                        currId = oua.jItems[indexFinster].pgcurrency;
                        indexFinster = osm.findIndex(currId);
                        indexFuser = ouc.findIndex(currId);
                        if (indexFuser < 0)
                            continue;
                        if (indexFinster < 0) //new
                        {
                            commonclass.ClassStatMoneyNode s = new commonclass.ClassStatMoneyNode();
                            s.UserCurrencyNode = ouc.jItems[indexFuser];
                            osm.Items.Add(s);
                            indexFinster = osm.findIndex(currId);
                        }
                        osm.Items[indexFinster].moneyINC += double.Parse(item.zmoney); 
                        break;
                    case "TRANS":
                        fromAccId = item.pfromaccid;
                        toAccId = item.ptoaccid;
                        accId = item.pfromaccid;
                        indexFinster = oua.findIndex(fromAccId);
                        if (indexFinster < 0)
                            continue;
                        currId = oua.jItems[indexFinster].pgcurrency;
                        indexFinster = osm.findIndex(currId);
                        indexFuser = ouc.findIndex(currId);
                        if (indexFuser < 0)
                            continue;
                        if (indexFinster < 0) //new
                        {
                            commonclass.ClassStatMoneyNode s = new commonclass.ClassStatMoneyNode();
                            s.UserCurrencyNode = ouc.jItems[indexFuser];
                            osm.Items.Add(s);
                            indexFinster = osm.findIndex(currId);
                        }
                        // For a transfer the amount counts as transfer money and its fee counts as
                        // spending, both in the from-account's currency; for example, amount 1000
                        // with fee 15 adds 1000 to moneyTRANS and 15 to moneyEXP.
                        osm.Items[indexFinster].moneyTRANS += double.Parse(item.zmoney);
                        osm.Items[indexFinster].moneyEXP += double.Parse(item.zfee);
                        break;
                    default:
                        break;
                }
            }

            res = "";
            moneyEXP = 0;
            moneyINC = 0;
            moneyTRANS = 0;
            // Each currency adds a block of four lines to the message. Its sums are then added to
            // the TWD totals: TWD amounts are rounded directly, and other currencies go through
            // ouc.exchangeTWD.
            foreach (var item in osm.Items)
            {
                res += string.Format("{0}\r\n", item.UserCurrencyNode.cht);
                res += string.Format(" 消費 {0}元\r\n", item.moneyEXP);
                res += string.Format("-收入 {0}元\r\n", item.moneyINC);
                res += string.Format("-轉帳 {0}元\r\n\r\n", item.moneyTRANS);

                if (item.UserCurrencyNode.eng == "TWD")
                {
                    // Math.Round uses round-half-to-even by default, so 1250.5 becomes 1250 and
                    // 1251.5 becomes 1252 before the cast to int.
                    moneyEXP += (int)Math.Round(item.moneyEXP);
                    moneyINC += (int)Math.Round(item.moneyINC);
                    moneyTRANS += (int)Math.Round(item.moneyTRANS);
                }
                else
                {
                    moneyEXP += ouc.exchangeTWD(item.UserCurrencyNode.cuid, item.moneyEXP);
                    moneyINC += ouc.exchangeTWD(item.UserCurrencyNode.cuid, item.moneyINC);
                    moneyTRANS += ouc.exchangeTWD(item.UserCurrencyNode.cuid, item.moneyTRANS);
                }
            }

            res += string.Format("{0}\r\n", "整體統計(台幣)");
            res += string.Format(" 消費 {0}元\r\n", moneyEXP);
            res += string.Format("-收入 {0}元\r\n", moneyINC);
            res += string.Format("-轉帳 {0}元\r\n\r\n", moneyTRANS);

            MessageBox.Show(res, "統計金額", MessageBoxButton.OK);
        }


        /// <summary>
        /// Deletes the entry whose uid is held in the pressed button's Tag. Only the first entry
        /// with that uid is taken, and it is also copied into tmpub as the only item, for the
        /// remote delete.
        /// </summary>
        private void deletefavoritor_Click(object sender, RoutedEventArgs e)
        {
            commonClass.ClassUserBookNode fitem = null;


            Button temp_Button = (Button)sender;
            int find_id = -1;
            string uid = ((sender as Button).Tag).ToString();
            for (int i = 0; i < oub.Items.Count; i++)
            {
                commonClass.ClassUserBookNode item = oub.Items[i];
                if (item.uid == uid)
                {
                    fitem = item;
                    find_id = i;
                    tmpub.Items.Clear();
                    tmpub.Items.Add(oub.Items[i]);
                    break;
                }
            }
            // When no entry matches the uid, nothing happens and no message is shown.
            if (find_id >= 0)
            {
                if (fitem.ztype == "EXP" && fitem.zifins == "I")
                {
                    MessageBox.Show("分期款帳目是不允許刪除與修改", "操作提醒", MessageBoxButton.OK);
                    return;
                }
                else
                {
                    MessageBoxResult mbr = MessageBox.Show("您確定要移除這筆帳目嗎??", "提示訊息", MessageBoxButton.OKCancel);
                    if (mbr == MessageBoxResult.OK)
                    {
                        // In local mode the entry is also removed from the full book by uid. The
                        // full book is reloaded from storage and searched, because index positions
                        // in the query book differ from those in the full book.
                        if (commonClass.Settings.accountRecordSource.Value == "L")
                        {
                            int remain_find_id = -1;
                            commonClass.ClassUserBook remain_ub = new commonClass.ClassUserBook();
                            remain_ub.ReadDefinition();
                            for (int i = 0; i < remain_ub.Items.Count;i++ )
                            {
                                commonClass.ClassUserBookNode item = remain_ub.Items[i];
                                if (item.uid == uid)
                                {
                                    remain_find_id = i;
                                    break;
                                }
                            }
                            if (remain_find_id >= 0)
                            {
                                remain_ub.Items.RemoveAt(remain_find_id);
                                remain_ub.writeFile();
                            }
                        }
                        else
                        {
                            // The remote delete is only started here and does not wait. The query
                            // book below is edited at once, and the server's reply later triggers
                            // getUserBook, which replaces oub again.
                            updateUserBookAction = "DELE";
                            updateUserBook();
                        }

                        // The entry is removed by its index in oub before writeFile and initList
                        // run. That order matters: initList rereads the file, so the list shows
                        // the removal only if it was written first.
                        oub.Items.RemoveAt(find_id);
                        oub.writeFile();
                        initList();
                    }
                }
            }
        }

        private void appbar_button1_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/pages/queryCondition.xaml", UriKind.Relative));
        }

        /// <summary>
        /// Prepares the accounting page for a new entry. It clears the shared node and the three
        /// per-type nodes, gives them new ids, chooses simple mode from defaultInterface, and sets
        /// add mode "A" with source "L" before navigating.
        /// </summary>
        private void appbar_button2_Click(object sender, EventArgs e)
        {
            commonClass.Settings.initInterface.Value = "Yes";
            commonClass.Settings.userBookNode.Value.reset();
            commonClass.Settings.userBookNode.Value.generateID();
            commonClass.Settings.userBookNode_Expense.Value.reset();
            commonClass.Settings.userBookNode_Expense.Value.generateID();
            commonClass.Settings.userBookNode_Income.Value.reset();
            commonClass.Settings.userBookNode_Income.Value.generateID();
            commonClass.Settings.userBookNode_Transfer.Value.reset();
            commonClass.Settings.userBookNode_Transfer.Value.generateID();
            commonClass.Settings.keepRecordColumn.Value.reset();
            if (commonClass.Settings.defaultInterface.Value == "simple")
            {
                commonClass.Settings.simpleMode.Value = true;
            }
            else
            {
                commonClass.Settings.simpleMode.Value = false;
            }
            commonClass.Settings.accountRecordMode.Value = "A";
            commonClass.Settings.accountRecordSource.Value = "L";
            commonClass.Settings.initInterface.Value = "Yes";
            NavigationService.Navigate(new Uri("/pages/accounting.xaml", UriKind.Relative));
        }

        /// <summary>
        /// Posts the login fields and the query fields from a new getUserBook object as a multipart
        /// form, with each part opened by the boundary line. The reply arrives in
        /// getUserBook_UploadStringComplete, so oub changes only after this method has returned.
        /// </summary>
        private void getUserBook()
        {
            networkStatus("Searching");

            webClient = null;
            GC.Collect();
            webClient = new System.Net.WebClient();
            string requestBody = "";
            Random g = new Random();
            int x = g.Next(99999999);
            string BOUNDARY = "WP7_" + x.ToString() + ".vulcan";
            string boundary = "---------------------------7d935033608e2";

            StringBuilder requestStringBuilder = new StringBuilder();
            requestStringBuilder.AppendFormat("--{0}\r\n", boundary);
            requestStringBuilder.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n", "username");
            requestStringBuilder.AppendFormat("{0}\r\n", mibeRio.commonClass.Settings.loginAccount.Value);
            requestStringBuilder.AppendFormat("--{0}\r\n", boundary);
            requestStringBuilder.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "password", mibeRio.commonClass.Settings.loginPassword.Value);
            requestStringBuilder.AppendFormat("--{0}\r\n", boundary);
            requestStringBuilder.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "api_key", "YOUR_API_KEY");
            commonclass.getUserBook getNode = new mibeRio.commonclass.getUserBook();
            requestStringBuilder.AppendFormat("--{0}\r\n", boundary);
            requestStringBuilder.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "topItem", getNode.topItem);
            requestStringBuilder.AppendFormat("--{0}\r\n", boundary);
            requestStringBuilder.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "dateType", getNode.dateType);
            requestStringBuilder.AppendFormat("--{0}\r\n", boundary);
            requestStringBuilder.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "startDate", getNode.startDate);
            requestStringBuilder.AppendFormat("--{0}\r\n", boundary);
            requestStringBuilder.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "endDate", getNode.endDate);
            requestStringBuilder.AppendFormat("--{0}\r\n", boundary);
            requestStringBuilder.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "maxRecs", getNode.maxRecs);
            requestStringBuilder.AppendFormat("\r\n");
            requestStringBuilder.AppendFormat("--{0}\r\n", boundary);

            requestBody = requestStringBuilder.ToString();
            // The header carries the character count of the builder, which equals the UTF-8 byte
            // count only while the body is all ASCII.
            webClient.Headers[System.Net.HttpRequestHeader.ContentLength] = requestStringBuilder.Length.ToString();
            webClient.Headers[System.Net.HttpRequestHeader.ContentType] = "multipart/form-data; boundary=" + boundary;

            UriBuilder uriBuilder = new UriBuilder(mibeRio.commonClass.ClassMainData.sysAPIUrlgetUserBook);

            // The handler is added to the new WebClient created above, so a single request gets a
            // single completion call.
            webClient.UploadStringCompleted += new UploadStringCompletedEventHandler(getUserBook_UploadStringComplete);
            webClient.UploadStringAsync(uriBuilder.Uri, "POST", requestBody);
        }

        /// <summary>
        /// On success, the JSON array from the server replaces oub.Items entirely, is saved as the
        /// query book, and the rows are rebuilt, which also shows the count. Deserialize errors
        /// show the message and stack trace. Transport errors are rethrown from e.Error so the
        /// WebException branch can read the server's error body.
        /// </summary>
        void getUserBook_UploadStringComplete(object sender, System.Net.UploadStringCompletedEventArgs e)
        {
            try
            {
                if (e.Error != null) throw e.Error;
                if (e.Result != null)
                {
                    try
                    {
                        using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(e.Result)))
                        {
                            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(List<mibeRio.commonClass.ClassUserBookNode>));
                            // An empty array leaves oub empty, and writeFile saves that empty
                            // result too.
                            oub.Items = (List<mibeRio.commonClass.ClassUserBookNode>)serializer.ReadObject(ms);
                            oub.writeFile();
                            refreshLastQueryData();
                            this.performanceProgressBar1.IsIndeterminate = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(string.Format("錯誤訊息:{0}\r\n\r\n堆疊:{1}", ex.Message.ToString(),
                        ex.StackTrace.ToString()));
                        networkStatus("hiddenShow");
                    }
                }
            }
            catch (WebException we)
            {
                if (we.Status == WebExceptionStatus.RequestCanceled)
                {
                    MessageBox.Show("Looks like your request was interrupted by tombstoning");
                    networkStatus("hiddenShow");
                }
                else
                {
                    using (HttpWebResponse errResponse = (HttpWebResponse)we.Response)
                    {
                        // A missing response, for example when there is no network, gives
                        // Stream.Null. Reading it returns an empty string, which leads to the
                        // generic connection message.
                        HttpStatusCode status = errResponse == null ? 0 : errResponse.StatusCode;
                        using (Stream receiveStream = errResponse == null ? Stream.Null : errResponse.GetResponseStream())
                        {
                            string resultString = new StreamReader(receiveStream).ReadToEnd();
                            string errJson = "{\"error_text\":";
                            string msg = "";
                            // The body is parsed as a ClassLoginError only when it starts exactly
                            // with the error_text key; any other body gets the generic connection
                            // message.
                            if (resultString.IndexOf(errJson) == 0)
                            {
                                MemoryStream stream1 = new MemoryStream(Encoding.UTF8.GetBytes(resultString));
                                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(commonClass.ClassLoginError));
                                commonClass.ClassLoginError obj = (commonClass.ClassLoginError)ser.ReadObject(stream1);
                                stream1.Close();
                                resultString = resultString.Replace(errJson, "");
                                resultString = resultString.Replace("}", "");
                                msg = string.Format("錯誤訊息:{0}", obj.error_text);
                            }
                            else
                            {
                                msg = string.Format("錯誤訊息:{0}", "請確認您的手機可以連上網路");
                            }
                            MessageBox.Show(msg);
                            networkStatus("hiddenShow");
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Uploads tmpub's single entry as a JSON array in the "records" field, together with
        /// updateUserBookAction as "urAction". tmpub.Items must hold at least one entry, because
        /// Items[0] is used without a check.
        /// </summary>
        private void updateUserBook()
        {
            networkStatus("Updating");
            webClient = null;
            GC.Collect();
            webClient = new System.Net.WebClient();
            string requestBody = "";
            Random g = new Random();
            int x = g.Next(99999999);
            string BOUNDARY = "WP7_" + x.ToString() + ".vulcan";
            string boundary = "---------------------------7d935033608e2";


            StringBuilder requestStringBuilder = new StringBuilder();
            requestStringBuilder.AppendFormat("--{0}\r\n", boundary);
            requestStringBuilder.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n", "username");
            requestStringBuilder.AppendFormat("{0}\r\n", mibeRio.commonClass.Settings.loginAccount.Value);
            requestStringBuilder.AppendFormat("--{0}\r\n", boundary);
            requestStringBuilder.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "password", mibeRio.commonClass.Settings.loginPassword.Value);
            requestStringBuilder.AppendFormat("--{0}\r\n", boundary);
            requestStringBuilder.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "api_key", "YOUR_API_KEY");
            // pphoto is cleared on the entry before it is serialized, so the photo file name is
            // not sent.
            tmpub.Items[0].pphoto = ""; //大頭照先拿掉
            commonClass.ClassUserBookNode temp_ubn = tmpub.Items[0];
            // wid is set to the current tick count just before serialization, so each upload
            // carries a new value.
            temp_ubn.wid = DateTime.Now.Ticks.ToString();
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(List<mibeRio.commonClass.ClassUserBookNode>));
            MemoryStream ms = new MemoryStream();
            serializer.WriteObject(ms, tmpub.Items);
            byte[] jsonBytes = ms.ToArray();
            ms.Close();
            string json = Encoding.UTF8.GetString(jsonBytes, 0, jsonBytes.Length);

			requestStringBuilder.AppendFormat("--{0}\r\n", boundary);
            requestStringBuilder.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "records", json);
            requestStringBuilder.AppendFormat("--{0}\r\n", boundary);
            requestStringBuilder.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "urAction", updateUserBookAction);
            requestStringBuilder.AppendFormat("--{0}\r\n", boundary);
            requestBody = requestStringBuilder.ToString();

            // Here the length is the UTF-8 byte count of the whole body, so non-ASCII text in the
            // JSON is counted correctly.
            webClient.Headers[HttpRequestHeader.ContentLength] = Encoding.UTF8.GetByteCount(requestBody).ToString();
            webClient.Headers[HttpRequestHeader.ContentType] = "multipart/form-data; boundary=" + boundary;

            UriBuilder uriBuilder = new UriBuilder(mibeRio.commonClass.ClassMainData.sysAPIUrlupdateUserBook);

            webClient.UploadStringCompleted += new UploadStringCompletedEventHandler(updateUserBook_UploadStringComplete);
            webClient.UploadStringAsync(uriBuilder.Uri, "POST", requestBody);
        }

        /// <summary>
        /// The message label is built from tmpub.Items[0] and its zmoney; that entry must still be
        /// present when the reply arrives. Whatever success_text the server returns, the list is
        /// then reloaded with getUserBook, so it shows the server's current state.
        /// </summary>
        void updateUserBook_UploadStringComplete(object sender, System.Net.UploadStringCompletedEventArgs e)
        {
            this.performanceProgressBar1.IsIndeterminate = false;
            try
            {
                if (e.Error != null) throw e.Error;
                if (e.Result != null)
                {
                    string msg = "";
                    switch (tmpub.Items[0].ztype)
                    {
                        case "EXP": msg = "消費"; break;
                        case "INC": msg = "收入"; break;
                        case "TRANS": msg = "轉帳"; break;
                        default: msg = "不明"; break;
                    }
                    try
                    {
                        string strMsg = string.Format("{0}:{1}", msg, tmpub.Items[0].zmoney);
                        commonclass.updateUserBook ub = new commonclass.updateUserBook();
                        using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(e.Result)))
                        {
                            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(commonclass.updateUserBook));
                            ub = (commonclass.updateUserBook)serializer.ReadObject(ms);
                            if (ub.success_text == "OK")
                            {
                                // getUserBook replaces webClient and switches the status to
                                // Searching, so after an update the page shows a fresh search
                                // rather than the update result.
                                getUserBook();
                            }
                            else
                            {
                                getUserBook();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(string.Format("錯誤訊息:{0}\r\n\r\n堆疊:{1}", ex.Message.ToString(),
                        ex.StackTrace.ToString()));
                        networkStatus("hiddenShow");
                    }
                }
            }
            catch (WebException we)
            {
                if (we.Status == WebExceptionStatus.RequestCanceled)
                {
                    MessageBox.Show("Looks like your request was interrupted by tombstoning");
                    networkStatus("hiddenShow");
                }
                else
                {
                    using (HttpWebResponse errResponse = (HttpWebResponse)we.Response)
                    {
                        // This matches the getUserBook handler: no response body gives the generic
                        // connection message, and a body that starts with error_text shows the
                        // server's own error text.
                        HttpStatusCode status = errResponse == null ? 0 : errResponse.StatusCode;
                        using (Stream receiveStream = errResponse == null ? Stream.Null : errResponse.GetResponseStream())
                        {
                            string resultString = new StreamReader(receiveStream).ReadToEnd();

                            string errJson = "{\"error_text\":";
                            string msg = "";
                            if (resultString.IndexOf(errJson) == 0)
                            {
                                MemoryStream stream1 = new MemoryStream(Encoding.UTF8.GetBytes(resultString));
                                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(commonClass.ClassLoginError));
                                commonClass.ClassLoginError obj = (commonClass.ClassLoginError)ser.ReadObject(stream1);
                                stream1.Close();
                                resultString = resultString.Replace(errJson, "");
                                resultString = resultString.Replace("}", "");
                                msg = string.Format("錯誤訊息:{0}", obj.error_text);
                            }
                            else
                            {
                                msg = string.Format("錯誤訊息:{0}", "請確認您的手機可以連上網路");
                            }
                            MessageBox.Show(msg);
                            networkStatus("hiddenShow");
                        }
                    }
                }
            }
        }
	}
}

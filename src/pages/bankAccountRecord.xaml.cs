/*
 * Edits one user bank account: the page reads the account held in
 * Settings.updateUserAccount.Value, fills three pickers for account type, currency and status, and
 * shows the name and balance. Every picker change and text edit is written straight back into that
 * shared settings object, which is what gets saved. Saving checks the three pickers, posts the
 * settings object as JSON to the update API, and when the server answers "ok" requests the full
 * account list, stores it through ClassUserAccount.writeFile and navigates back. Both requests run
 * asynchronously through WebClient, and each completion handler starts the next step.
 */
using System;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.IO;
using System.Text;

using mibeRio.commonClass;

namespace mibeRio.pages
{
    public partial class bankAccountRecord : PhoneApplicationPage
    {
        /// <summary>
        /// Receives the refreshed account list after a successful update and writes it to local
        /// storage.
        /// </summary>
        commonClass.ClassUserAccount oua = new ClassUserAccount();// 使用者帳戶清單
        /// <summary>
        /// Source of the currency picker entries, read from isolated storage in initListContent.
        /// </summary>
        commonclass.ClassUserCurrency ouc = new commonclass.ClassUserCurrency(); // 使用者幣別清單
        commonclass.updateUserAccount ouui = new commonclass.updateUserAccount();// 使用者資料

        /// <summary>
        /// Replaced by a new instance before each request, so each client carries only the
        /// completion handler added for that request.
        /// </summary>
        System.Net.WebClient webClient = new System.Net.WebClient();
        /// <summary>
        /// Backing lists for the three pickers; each is filled only while its Items list is still
        /// empty.
        /// </summary>
        commonClass.MainVM vmpgcurrency = new commonClass.MainVM();
        commonClass.MainVM vmzstatus = new commonClass.MainVM();
        commonClass.MainVM vmpgbaccid = new commonClass.MainVM();

        /// <summary>
        /// True until initListContent ends; the SelectionChanged handlers ignore events while it is
        /// true, so selections made by the setup code do not write into the settings.
        /// </summary>
        bool notBegan = true;
        // 建構函式
        public bankAccountRecord()
        {
            InitializeComponent();
        }

        // 頁面離開 OnNavigatedFrom
        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
        }
        // 呼叫頁面
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // Runs on every navigation to the page; the lists are built only when empty, so
            // returning does not duplicate entries, while selections and texts are refreshed from
            // the settings each time.
            initListContent();
        }


        /// <summary>
        ///  初始化內容
        /// </summary>
        private void initListContent()
        {
            commonClass.ItemViewModel item = new commonClass.ItemViewModel();

            // 解析是 新增加的UID 還是 接舊資料編輯
            string uid = commonClass.Settings.updateUserAccount.Value.uid;
            string action = commonClass.Settings.updateUserAccount.Value.urAction;

            string wid = commonClass.Settings.updateUserAccount.Value.wid;

            string pgbaccid = commonClass.Settings.updateUserAccount.Value.pgbaccid;
            string pgcurrency = commonClass.Settings.updateUserAccount.Value.pgcurrency;
            string zaccname = commonClass.Settings.updateUserAccount.Value.zaccname;
            string zdefmoney = commonClass.Settings.updateUserAccount.Value.zdefmoney;
            string zstatus = commonClass.Settings.updateUserAccount.Value.zstatus;

            // An existing account keeps its type and currency; only status, name and balance stay
            // editable.
            if (action == "EDIT")
            {
                p_pgbaccid.IsEnabled = false;
                p_pgcurrency.IsEnabled = false;
            }

            // 帳戶類別清單
            string[] c1 ={"1\t現金","2\t信用卡","3\t金融帳戶","4\t虛擬帳戶","5\t保險帳戶","6\t理財帳戶" };
            // Index 0 is a blank entry meaning nothing chosen, and the save handler rejects it.
            // Each remaining string is split by ClassMainData.re_tab into a code (st[0]) that goes
            // to LineTwo, which is what is matched and saved, and a label (st[1]) that goes to
            // LineOne.
            if (vmpgbaccid.Items.Count == 0)
            {
                item = new commonClass.ItemViewModel();
                item.LineOne = " ";
                item.LineTwo = " ";
                vmpgbaccid.Items.Add(item);
                for (int cnt = 0; cnt < c1.Length; cnt++)
                {
                    item = new commonClass.ItemViewModel();
                    string[] st = commonClass.ClassMainData.re_tab.Split(c1[cnt]);

                    item.LineOne = st[1];
                    item.LineTwo = st[0];
                    vmpgbaccid.Items.Add(item);
                }
            }
            // 狀態清單
            string[] z1 ={"OPEN\t開啟","HIDE\t隱藏","CLOSE\t關閉" };
            // Same layout as the account type list: blank first, then the code in LineTwo and the
            // label in LineOne, so OPEN, HIDE or CLOSE are the values stored.
            if (vmzstatus.Items.Count == 0)
            {
                item = new commonClass.ItemViewModel();
                item.LineOne = " ";
                item.LineTwo = " ";
                vmzstatus.Items.Add(item);
                for (int cnt = 0; cnt < z1.Length; cnt++)
                {
                    item = new commonClass.ItemViewModel();

                    string[] st = commonClass.ClassMainData.re_tab.Split(z1[cnt]);

                    item.LineOne = st[1];
                    item.LineTwo = st[0];
                    vmzstatus.Items.Add(item);
                }
            }

            // 幣別類型
            if (vmpgcurrency.Items.Count == 0)
            {
                // 讀取幣別列表
                ouc.ReadDefinition();
                // ReadDefinition must have found the currency file; otherwise ouc.jItems is null
                // and the loop below throws. Each currency shows its cht name and stores its cuid.
                item = new commonClass.ItemViewModel();

                item.LineOne = " ";
                item.LineTwo = " ";
                vmpgcurrency.Items.Add(item);
                // 處理清單
                foreach (commonclass.ClassUserCurrencyNode cd in ouc.jItems)
                {
                    item = new commonClass.ItemViewModel();

                    item.LineOne = cd.cht;
                    item.LineTwo = cd.cuid;

                    vmpgcurrency.Items.Add(item);
                }
            }

            // 設定ListPicker 物件
            p_pgbaccid.DataContext = this.vmpgbaccid;
            p_pgcurrency.DataContext = this.vmpgcurrency;
            p_zstatus.DataContext = this.vmzstatus;

            /* 初始化ListPicker 下來選單
             *  新增的時候要預設為第一個，不然遇到IndexOutOfBounds
             */
            int cntd = 0;
            // pgbaccid 
            if (commonClass.Settings.updateUserAccount.Value.pgbaccid.Trim() == "")
            {
                // A blank stored code selects the blank entry at index 0; the stored values must
                // not be null, since Trim is called on them.
                p_pgbaccid.SelectedIndex = 0;
            }
            else
            {
                // The picker is set to the first entry whose LineTwo equals the stored code; if
                // none matches, SelectedIndex is left as it was.
                cntd = 0;
                foreach (commonClass.ItemViewModel id in vmpgbaccid.Items)
                {
                    if (id.LineTwo == commonClass.Settings.updateUserAccount.Value.pgbaccid)
                    {
                        p_pgbaccid.SelectedIndex = cntd;
                        break;
                    }
                    cntd++;
                }
            }
            // pgcurrency 
            if (commonClass.Settings.updateUserAccount.Value.pgcurrency.Trim() == "")
            {
                p_pgcurrency.SelectedIndex = 0;
            }
            else
            {
                // Matching uses the currency's cuid, so a stored code that is not in the local
                // currency file leaves the picker where it was.
                cntd = 0;
                foreach (commonClass.ItemViewModel id in vmpgcurrency.Items)
                {
                    if (id.LineTwo == commonClass.Settings.updateUserAccount.Value.pgcurrency)
                    {
                        p_pgcurrency.SelectedIndex = cntd;
                        break;
                    }
                    cntd++;
                }
            }
            // zstatus 
            if (commonClass.Settings.updateUserAccount.Value.zstatus.Trim() == "")
            {
                p_zstatus.SelectedIndex = 0;
            }
            else
            {
                cntd = 0;
                foreach (commonClass.ItemViewModel id in vmzstatus.Items)
                {
                    if (id.LineTwo == commonClass.Settings.updateUserAccount.Value.zstatus)
                    {
                        p_zstatus.SelectedIndex = cntd;
                        break;
                    }
                    cntd++;
                }
            }
            //------- zaccname 帳戶名稱 ------------------
            p_zaccname.Text = commonClass.Settings.updateUserAccount.Value.zaccname; ;

            //------- zdefmoney 餘額 ------------
            p_zdefmoney.Text = commonClass.Settings.updateUserAccount.Value.zdefmoney;
            // 結束 init
            notBegan = false;
        }
        #region  Event 處理 start
        private void p_pgbaccid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!notBegan)
            {
                // Events that add no item, such as clearing the selection, are ignored. Picking
                // the blank first entry stores an empty string, since its LineTwo is a single
                // space and is trimmed.
                if (e.AddedItems.Count != 1)
                {
                    return;
                }
                int i = p_pgbaccid.SelectedIndex;
                commonClass.ItemViewModel selected = e.AddedItems[0] as commonClass.ItemViewModel;

                commonClass.Settings.updateUserAccount.Value.pgbaccid = selected.LineTwo.Trim();
            }
        }

        private void p_pgcurrency_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!notBegan)
            {
                if (e.AddedItems.Count != 1)
                {
                    return;
                }
                int i = p_pgcurrency.SelectedIndex;
                commonClass.ItemViewModel selected = e.AddedItems[0] as commonClass.ItemViewModel;

                // The code stored here becomes pgcurrency in the JSON that updateUserAccount
                // sends.
                commonClass.Settings.updateUserAccount.Value.pgcurrency = selected.LineTwo.Trim();
            }
        }

        private void p_zstatus_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!notBegan)
            {
                if (e.AddedItems.Count != 1)
                {
                    return;
                }
                int i = p_zstatus.SelectedIndex;
                commonClass.ItemViewModel selected = e.AddedItems[0] as commonClass.ItemViewModel;

                commonClass.Settings.updateUserAccount.Value.zstatus = selected.LineTwo.Trim();
            }
        }

        private void p_zaccname_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The text handlers write through even during setup; there the value written is the
            // one just loaded from the settings.
            commonClass.Settings.updateUserAccount.Value.zaccname = p_zaccname.Text;
        }
        private void p_zdefmoney_TextChanged(object sender, TextChangedEventArgs e)
        {
            commonClass.Settings.updateUserAccount.Value.zdefmoney = p_zdefmoney.Text;
        }

        #endregion Event 處理 end

        private void ApplicationBarIconButton_Click(object sender, EventArgs e)
        {
            // Each picker is checked in turn, and the first one still on the blank entry stops the
            // save with a message; the chosen codes are copied into ouui along the way.
            if (p_pgbaccid.SelectedIndex == 0)
            {
                MessageBox.Show("尚未選取帳戶類別", "錯誤訊息", MessageBoxButton.OK);
                return;
            }

            ouui.pgbaccid = vmpgbaccid.Items[p_pgbaccid.SelectedIndex].LineTwo;

            if (p_pgcurrency.SelectedIndex == 0)
            {
                MessageBox.Show("尚未選取帳戶幣別", "錯誤訊息", MessageBoxButton.OK);
                return;
            }

            ouui.pgcurrency = vmpgcurrency.Items[p_pgcurrency.SelectedIndex].LineTwo;

            if (p_zstatus.SelectedIndex == 0)
            {
                MessageBox.Show("尚未選取帳戶狀態", "錯誤訊息", MessageBoxButton.OK);
                return;
            }

            ouui.zstatus = vmzstatus.Items[p_zstatus.SelectedIndex].LineTwo;

            // Reached only when all three pickers hold a real choice.
            updateUserAccount();
        }

        #region read user Account setting
        private void updateUserAccount()
        {
            // The progress bar spins until a completion handler turns it off.
            perfProBar.IsIndeterminate = true;
            webClient = null;
            System.GC.Collect();

            webClient = new System.Net.WebClient();
            
            string resultStr = "";
            string strBoundary = "---------------------------7d935033608e2";

            var formdata = new StringBuilder();
            // The body is built by hand as multipart form data: each part starts with a boundary
            // line, and the same boundary goes into the Content-Type header below. The fields are
            // the login account and password from settings, the api_key, the account as JSON under
            // records, and urAction.
            formdata.AppendFormat("--{0}\r\n", strBoundary);
            formdata.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n", "username");
            formdata.AppendFormat("{0}\r\n", commonClass.Settings.loginAccount.Value);
            formdata.AppendFormat("--{0}\r\n", strBoundary);
            formdata.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "password", commonClass.Settings.loginPassword.Value);
            formdata.AppendFormat("--{0}\r\n", strBoundary);
            formdata.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "api_key", "YOUR_API_KEY");

            formdata.AppendFormat("--{0}\r\n", strBoundary);
            // json SendRecord
            System.Runtime.Serialization.Json.DataContractJsonSerializer sendjson = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(commonclass.updateUserAccount));
            System.IO.MemoryStream sendms = new System.IO.MemoryStream();
            sendjson.WriteObject(sendms, commonClass.Settings.updateUserAccount.Value);
            byte[] sendbyteVal = sendms.ToArray();
            sendms.Close();
            string outStr = System.Text.Encoding.UTF8.GetString(sendbyteVal, 0, sendbyteVal.Length);

            formdata.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "records", outStr);
            formdata.AppendFormat("--{0}\r\n", strBoundary);
            formdata.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "urAction", commonClass.Settings.updateUserAccount.Value.urAction);
            formdata.AppendFormat("--{0}\r\n", strBoundary);
            resultStr = formdata.ToString();

            // The length is the UTF-8 byte count of the form, which is what is sent.
            webClient.Headers[System.Net.HttpRequestHeader.ContentLength] = System.Text.Encoding.UTF8.GetByteCount(resultStr).ToString();
            webClient.Headers[System.Net.HttpRequestHeader.ContentType] = "multipart/form-data; boundary=" + strBoundary;

            UriBuilder scoreURL = new UriBuilder(commonClass.ClassMainData.sysAPIUrlupdateUserAccount);

            // deal strem.
            webClient.UploadStringCompleted += new UploadStringCompletedEventHandler(updateUserAccount_UploadStringComplete);

            // Returns at once; the outcome is handled in updateUserAccount_UploadStringComplete.
            webClient.UploadStringAsync(scoreURL.Uri, "POST", resultStr);

        }
        private void updateUserAccount_UploadStringComplete(object sender, UploadStringCompletedEventArgs e)
        {
            perfProBar.IsIndeterminate = false;
            try
            {
                if (e.Result != null)
                {
                    commonclass.updateUserAccount ii = new commonclass.updateUserAccount();
                    using (MemoryStream stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(e.Result)))
                    {
                        System.Runtime.Serialization.Json.DataContractJsonSerializer ser
                        = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(commonclass.updateUserAccount));
                        // The reply is read into the same updateUserAccount type; success_text
                        // "ok" moves on to refreshing the account list, and anything else shows
                        // error_text and leaves the page open.
                        ii = (commonclass.updateUserAccount)ser.ReadObject(stream);

                        if (ii.success_text == "ok")
                        {
                            getUserAccounts();
                        }
                        else
                        {
                            MessageBox.Show(ii.error_text, "錯誤訊息", MessageBoxButton.OK);
                        }

                    }
                }
            }
            catch (WebException we)
            {
                // A cancelled request gets its own message, and no response body is read.
                if (we.Status == WebExceptionStatus.RequestCanceled)
                {
                    MessageBox.Show("Looks like your request was interrupted by tombstoning");
                    return;
                }

                // Otherwise the error body is read; when it starts with the error_text key it is
                // parsed as ClassLoginError and that text is shown, and any other body produces a
                // message asking the user to check that the phone can reach the network.
                using (WebResponse response = ((HttpWebResponse)we.Response))
                {
                    HttpWebResponse httpResponse = (HttpWebResponse)response;

                    System.Net.HttpStatusCode httpStatusCode = httpResponse.StatusCode;

                    using (Stream data = response.GetResponseStream())
                    {
                        var reader = new StreamReader(data);
                        var obj = reader.ReadToEnd();
                        string xxx = "{\"error_text\":";
                        string str1 = "";
                        if (obj.IndexOf("{\"error_text\":") == 0)
                        {
                            System.IO.MemoryStream rxms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(obj));
                            System.Runtime.Serialization.Json.DataContractJsonSerializer an
                                = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(commonClass.ClassLoginError));
                            commonClass.ClassLoginError rui = (commonClass.ClassLoginError)an.ReadObject(rxms);
                            rxms.Close();
                            obj = obj.Replace(xxx, "");
                            obj = obj.Replace("}", "");
                            str1 = string.Format("錯誤訊息:{0}", rui.error_text);
                        }
                        else
                        {
                            str1 = string.Format("錯誤訊息:{0}", "請確認您的手機可以連上網路");
                        }
                        MessageBox.Show(str1);
                    }
                }
            }
            catch (Exception err)
            {
                string str = "";

                // Any other failure shows the exception message together with its stack trace.
                str = string.Format("錯誤訊息:{0}\r\n{1}", err.Message, err.StackTrace);

                MessageBox.Show(str);
            }
            finally
            {
            }
        }
        #endregion


        #region getUserAccounts
        private void getUserAccounts()
        {
            // Same request pattern as updateUserAccount, but only the credentials and api_key are
            // sent, and the response is the user's full account list.
            perfProBar.IsIndeterminate = true;
            webClient = null;
            System.GC.Collect();

            webClient = new System.Net.WebClient();
            // 有回傳參數
            string resultStr = "";
            string strBoundary = "---------------------------7d935033608e2";

            var formdata = new StringBuilder();
            formdata.AppendFormat("--{0}\r\n", strBoundary);
            formdata.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n", "username");
            formdata.AppendFormat("{0}\r\n", commonClass.Settings.loginAccount.Value);
            formdata.AppendFormat("--{0}\r\n", strBoundary);
            formdata.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "password", commonClass.Settings.loginPassword.Value);
            formdata.AppendFormat("--{0}\r\n", strBoundary);
            formdata.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "api_key", "YOUR_API_KEY");

            formdata.AppendFormat("--{0}\r\n", strBoundary);
            resultStr = formdata.ToString();

            webClient.Headers[System.Net.HttpRequestHeader.ContentLength] = formdata.Length.ToString();
            webClient.Headers[System.Net.HttpRequestHeader.ContentType] = "multipart/form-data; boundary=" + strBoundary;

            UriBuilder scoreURL = new UriBuilder(commonClass.ClassMainData.sysAPIUrlgetUserAccounts);

            // deal strem.
            webClient.UploadStringCompleted += new UploadStringCompletedEventHandler(getUserAccounts_UploadStringComplete);

            webClient.UploadStringAsync(scoreURL.Uri, "POST", resultStr);

        }
        private void getUserAccounts_UploadStringComplete(object sender, UploadStringCompletedEventArgs e)
        {
            perfProBar.IsIndeterminate = false;
            try
            {
                if (e.Result != null)
                {
                    string result = e.Result;

                    System.IO.MemoryStream ms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(e.Result));
                    System.Runtime.Serialization.Json.DataContractJsonSerializer json = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(mibeRio.commonClass.ClassUserAccountNode[]));
                    // The reply replaces oua.jItems and is written to local storage before the
                    // user is told.
                    oua.jItems = (mibeRio.commonClass.ClassUserAccountNode[])json.ReadObject(ms);
                    oua.writeFile();
                    string actions = "";
                    // A uid of "-1" marks an account that was just added, so the message says
                    // added (新增) rather than modified (修改).
                    if (commonClass.Settings.updateUserAccount.Value.uid == "-1")
                    {
                        actions = "新增";
                    }
                    else
                    {
                        actions = "修改";
                    }
                    MessageBox.Show(string.Format("{0}使用者帳戶清單已經完成", actions), "通知訊息", MessageBoxButton.OK);
                    // The page is left only after a successful refresh; on failure the user stays
                    // here and sees the error.
                    NavigationService.GoBack();
                }
            }
            catch (Exception err)
            {
                string str = string.Format("更新 使用者帳戶清單 發生錯誤，錯誤訊息:{0}", err.Message.ToString());
                MessageBox.Show(str, "錯誤訊息", MessageBoxButton.OK);
            }
            finally
            {
            }
        }
        #endregion


    }
}

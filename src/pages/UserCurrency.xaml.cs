/*
 * Shows the currency list and lets the user pick a default currency, then sends that choice to the
 * server. On navigation the page fills two view models from the currency definitions once and
 * preselects the stored default. A user selection saves the new code to Settings and starts
 * updateSysLoc, a multipart POST of the credentials and a JSON-serialized profile update. When the
 * server answers with success_text "ok", getUserProfile posts the credentials again, and its
 * handler parses the returned profile into oup and writes it out. The progress bar stays
 * indeterminate while each request is pending.
 */
using System;
using System.Text;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using mibeRio.commonClass;
using mibeRio.commonclass;

namespace mibeRio.pages
{
    public partial class UserCurrency : PhoneApplicationPage
    {
        /// <summary>
        /// Backs MainListBox, while vmDefCurrent backs defaultCurrency; both get the same
        /// ItemViewModel instances in the order of ouc.jItems, and initListDefaultSelected relies
        /// on that order for its index.
        /// </summary>
        private MainVM viewModel = new MainVM();
        private MainVM vmDefCurrent = new MainVM();
        private ClassUserCurrency ouc = new ClassUserCurrency();
        private ClassUserProfile oup = new ClassUserProfile();
        private WebClient webClient = new WebClient();
        /// <summary>
        /// Carries the profile fields sent as the records part; on this page only currency is set,
        /// just before each update.
        /// </summary>
        private updateUserProfile ogsl = new updateUserProfile();
        private string choiceItem = "";
        /// <summary>
        /// False while the lists are being filled, so the SelectionChanged raised by preselecting
        /// the default does not start a server update; it stays false until the first fill ends.
        /// </summary>
        private bool notBegan;
        public UserCurrency()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            initListContent();
        }

        private void initListContent() {
            // Fills the lists only while the view model is empty, so navigating back to this page
            // keeps the existing items and skips the reread and the preselection.
            if (viewModel.Items.Count == 0) {
                notBegan = false;
                viewModel.Items.Clear();
                vmDefCurrent.Items.Clear();
                //讀取幣別資料
                ouc.ReadDefinition();
                ItemViewModel viewx;
                foreach (ClassUserCurrencyNode oux in ouc.jItems)
                {
                    viewx = new ItemViewModel();
                    viewx.LineOne = oux.cht;
                    viewx.LineTwo = oux.eng;
                    viewx.LineThree = oux.rate;
                    viewx.LineFour = oux.rate_decimal;
                    // LineFive carries cuid, the code that the selection handler compares with
                    // Settings and posts to the server.
                    viewx.LineFive = oux.cuid;
                    viewModel.Items.Add(viewx);
                    vmDefCurrent.Items.Add(viewx);
                }
                MainListBox.DataContext = viewModel;
                defaultCurrency.DataContext = vmDefCurrent;
                // Runs before notBegan becomes true, so its SelectedIndex change is ignored by the
                // selection handler.
                initListDefaultSelected();
                notBegan = true;
            }
        }

        /// <summary>
        /// Finds the position of the stored default code among ouc.jItems and selects that row; for
        /// example, a stored code that matches the third node sets SelectedIndex to 2. If no node
        /// matches, the selection is left as it is.
        /// </summary>
        private void initListDefaultSelected() {
            int g = 0;
            choiceItem = Settings.defaultCurrency.Value;
            foreach (ClassUserCurrencyNode xc in ouc.jItems) {
                if (choiceItem == xc.cuid) {
                    defaultCurrency.SelectedIndex = g;
                    return;
                }
                g++;
            }
        }

        private void defaultCurrency_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (notBegan) {
                // Ignores events that add no item or more than one, such as a cleared selection.
                int i = e.AddedItems.Count;
                if (i != 1) {
                    return;
                }
                ItemViewModel selectedItem = e.AddedItems[0] as ItemViewModel;
                // Posts only when the picked code differs from the stored one; the setting is
                // written before the server replies, so a failed upload leaves the new value
                // stored locally.
                if (Settings.defaultCurrency.Value != selectedItem.LineFive) {
                    Settings.defaultCurrency.Value = selectedItem.LineFive;
                    ogsl.currency = selectedItem.LineFive;
                    updateSysLoc();
                }
            }
        }

        private void updateSysLoc() {
            perfProBar.IsIndeterminate = true;
            // A fresh WebClient for each request means only this request's completion handler is
            // attached; handlers added by earlier calls stay on the discarded instance.
            webClient = null;
            GC.Collect();
            webClient = new WebClient();
            string boundary = "";
            boundary = "---------------------------7d935033608e2";
            StringBuilder sb = new StringBuilder();
            // Each multipart part opens with -- plus the boundary, then a Content-Disposition line
            // naming the field, a blank line and the value.
            sb.AppendFormat("--{0}\r\n", boundary);
            sb.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n",
                            "username");
            sb.AppendFormat("{0}\r\n", Settings.loginAccount.Value);
            sb.AppendFormat("--{0}\r\n", boundary);
            sb.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n",
                            "password", Settings.loginPassword.Value);
            sb.AppendFormat("--{0}\r\n", boundary);
            sb.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n",
                            "api_key", "YOUR_API_KEY");
            // The records part is ogsl serialized as JSON with DataContractJsonSerializer and
            // decoded back into UTF-8 text.
            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(updateUserProfile));
            MemoryStream stream1 = new MemoryStream();
            ser.WriteObject(stream1, ogsl);
            // 回傳輸出結果的 Byte 陣列
            byte[] data = stream1.ToArray();
            // 關閉 stream
            stream1.Close();
            // 轉成字串
            String postString = Encoding.UTF8.GetString(data, 0, data.Length);
            sb.AppendFormat("--{0}\r\n", boundary);
            sb.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n",
                            "records", postString);
            sb.AppendFormat("--{0}\r\n", boundary);
            postData = sb.ToString();
            // Content-Length is the UTF-8 byte count rather than the character count, because the
            // values may hold multi-byte characters.
            webClient.Headers[HttpRequestHeader.ContentLength] = Encoding.UTF8.GetByteCount(postData).ToString();
            webClient.Headers[HttpRequestHeader.ContentType] = "multipart/form-data; boundary=" +
                                                                boundary;
            UriBuilder uriBuilder = new UriBuilder(ClassMainData.sysAPIUrlupdateUserProfile);
            webClient.UploadStringCompleted += new UploadStringCompletedEventHandler(updateSysLoc_UploadStringComplete);
            // Completes asynchronously; updateSysLoc_UploadStringComplete runs when the server
            // replies or the request fails.
            webClient.UploadStringAsync(uriBuilder.Uri, "POST", postData);
        }

        private void updateSysLoc_UploadStringComplete(object sender, UploadStringCompletedEventArgs e)
        {
            perfProBar.IsIndeterminate = false;
            try
            {
                // A failed request is rethrown as its WebException, which is caught below. Other
                // exception types are not caught here.
                if (e.Error != null) throw e.Error;
                // A null result with no error ends the handler without any message.
                if (e.Result != null)
                {
                    ClassupdateSysLoc or = new ClassupdateSysLoc();
                    //將回傳結果進行解析
                    using (MemoryStream ms1 = new MemoryStream(Encoding.UTF8.GetBytes(e.Result)))
                    {
                        DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(ClassupdateSysLoc));
                        or = (ClassupdateSysLoc)ser.ReadObject(ms1);
                        perfProBar.IsIndeterminate = false;
                        // Only the exact text ok counts as success; it chains to getUserProfile to
                        // refresh the stored profile, and any other value shows error_text from
                        // the response.
                        if (or.success_text=="ok")
                        {
                            getUserProfile();
                        }
                        else {
                            MessageBox.Show(or.error_text, "錯誤訊息", MessageBoxButton.OK);
                        }
                    }
                }
            }
            catch (WebException webExcp)
            {
                // RequestCanceled is shown as an interrupted request, no response as a connection
                // problem, and every other status is answered from the error response body.
                if (webExcp.Status == WebExceptionStatus.RequestCanceled)
                {
                    MessageBox.Show(
                        "Looks like your request was interrupted by tombstoning");
                }
                else if (webExcp.Response == null)
                {
                    MessageBox.Show(String.Format("錯誤訊息:{0}", "請確認您的手機可以連上網路"));
                }
                else
                {
                    using (var resp = (HttpWebResponse)webExcp.Response)
                    {
                        using (Stream stream2 = resp.GetResponseStream())
                        {
                            StreamReader sr2 = new StreamReader(stream2);
                            string sguid2 = sr2.ReadToEnd();
                            string nt = @"{""error_text"":";
                            string errmsg;
                            // The body is parsed as ClassLoginError only when it starts exactly
                            // with {"error_text":. For example, {"error_text":"abc"} shows
                            // 錯誤訊息:abc, while any other body, including one with leading spaces,
                            // falls back to the connection message.
                            if (sguid2.IndexOf(nt) == 0)
                            {
                                // 轉換輸入字串的編碼為 UTF8 Bytes
                                MemoryStream stream3 = new MemoryStream(Encoding.UTF8.GetBytes(sguid2));
                                // 宣告 DataContractJsonSerializer 物件
                                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(ClassLoginError));
                                // 解析 JSON 字串
                                ClassLoginError result1 = (ClassLoginError)serializer.ReadObject(stream3);
                                // 關閉 stream
                                stream3.Close();
                                errmsg = string.Format("錯誤訊息:{0}", result1.error_text);
                            }
                            else
                            {
                                errmsg = String.Format("錯誤訊息:{0}", "請確認您的手機可以連上網路");
                            }
                            MessageBox.Show(errmsg);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Holds the body of the most recent request; updateSysLoc and getUserProfile both
        /// overwrite it.
        /// </summary>
        private string postData = "";

        /// <summary>
        /// Sends the same credential parts as updateSysLoc, without a records part, and posts them
        /// to the profile endpoint.
        /// </summary>
        private void getUserProfile()
        {
            perfProBar.IsIndeterminate = true;
            webClient = null;
            GC.Collect();
            webClient = new WebClient();
            string boundary = "";
            boundary = "---------------------------7d935033608e2";
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("--{0}\r\n", boundary);
            sb.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n",
                            "username");
            sb.AppendFormat("{0}\r\n", Settings.loginAccount.Value);
            sb.AppendFormat("--{0}\r\n", boundary);
            sb.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n",
                            "password", Settings.loginPassword.Value);
            sb.AppendFormat("--{0}\r\n", boundary);
            sb.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n",
                            "api_key", "YOUR_API_KEY");
            sb.AppendFormat("--{0}\r\n", boundary);
            postData = sb.ToString();
            webClient.Headers[HttpRequestHeader.ContentLength] = Encoding.UTF8.GetByteCount(postData).ToString();
            webClient.Headers[HttpRequestHeader.ContentType] = "multipart/form-data; boundary=" +
                                                                boundary;
            UriBuilder uriBuilder = new UriBuilder(ClassMainData.sysAPIUrlgetUserProfile);
            webClient.UploadStringCompleted += new UploadStringCompletedEventHandler(getUserProfile_UploadStringComplete);
            webClient.UploadStringAsync(uriBuilder.Uri, "POST", postData);
        }

        private void getUserProfile_UploadStringComplete(object sender, UploadStringCompletedEventArgs e)
        {
            perfProBar.IsIndeterminate = false;
            // oup.jItems is cleared after the stored definition is read, so if parsing below fails
            // the in-memory profile stays null and writeFile is not reached.
            oup.ReadDefinition();
            oup.jItems = null;
            try
            {
                // If the request failed, reading e.Result throws, and the catch below shows that
                // exception's message.
                if (e.Result != null)
                {
                    MemoryStream ms1 = new MemoryStream(Encoding.UTF8.GetBytes(e.Result));
                    DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(ClassUserProfileNode));
                    ClassUserProfileNode tmpUP = (ClassUserProfileNode)ser.ReadObject(ms1);
                    oup.jItems = tmpUP;
                    // Written only after a successful parse, after which the user is told the
                    // update finished.
                    oup.writeFile();
                    MessageBox.Show(String.Format("更新使用者帳戶清單已經完成"), "通知訊息", MessageBoxButton.OK);
                }
            }
            catch (Exception exception)
            {
                string errMessage = String.Format("更新 使用者帳戶清單 發生錯誤，錯誤訊息:{0}", exception.Message.ToString());
                MessageBox.Show(errMessage, "錯誤訊息", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Opens the data download page from the application bar.
        /// </summary>
        private void ApplicationBarIconButton_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/pages/dataDownload.xaml", UriKind.Relative));
        }

    }
}

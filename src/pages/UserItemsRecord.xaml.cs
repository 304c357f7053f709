/*
 * Lets the user add or edit one account item and sends it to the server as a multipart POST.
 * OnNavigatedTo fills the form from the query string. The save button copies the form into the
 * shared ouui record, and updateUserItems posts that record as JSON. On a reply of "ok", a second
 * POST fetches the whole main list (ptopid 1, 2 or 23) or the sub list. That list goes to ouim or
 * ouis, which writes it out, and the page navigates back. The same ptopid test picks the layout,
 * the search level and which list is reloaded.
 */
using System;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.IO;

using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace mibeRio.pages
{
    public partial class UserItemsRecord : PhoneApplicationPage
    {
        private mibeRio.commonClass.ClassUserDiary oud = new mibeRio.commonClass.ClassUserDiary();
        /// <summary>
        /// Request record filled by the save handler and serialized into the "records" part; its
        /// ptopid is read again in the completion handler to choose which list to reload.
        /// </summary>
        private mibeRio.commonclass.updateUserItems ouui = new mibeRio.commonclass.updateUserItems();
        IApplicationBarIconButton btnSave;

        /// <summary>
        /// Replaced with a fresh instance before every request, so each client carries only the one
        /// completion handler added for that request.
        /// </summary>
        WebClient webClient = new WebClient();

        /// <summary>
        /// Empty when the previous page opens a new item; the save handler sets it to "-1" for a
        /// new item, and the list completion handlers test that value to choose add or edit
        /// wording.
        /// </summary>
        private string uid = "";
        private string ztypename = "";
        private string kind = "";
        private string zorder = "";
        private string zenable = "";
        private string ptopid = "";
        private string zcomuse = "";

        /// <summary>
        /// Options for the pzenable picker: index 0 carries "Y" and index 1 carries "N";
        /// initListContent and the save handler both map selections by these positions.
        /// </summary>
        private mibeRio.commonClass.MainVM vmZenable = new mibeRio.commonClass.MainVM();
        private mibeRio.commonClass.ClassUserItemsMain ouim = new mibeRio.commonClass.ClassUserItemsMain();
        private mibeRio.commonClass.ClassUserItemsSub ouis = new mibeRio.commonClass.ClassUserItemsSub();

        // 建構函式
        public UserItemsRecord()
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
            // 從上一頁帶下來的資料，要初始化哪些內容
            initListContent();
        }

        /// <summary>
        /// Runs on every navigation to the page. All seven query keys must be present, because
        /// indexing a missing key in QueryString throws KeyNotFoundException.
        /// </summary>
        private void initListContent()
        {

            // Takes the first application bar button, so the page's ApplicationBar must define at
            // least one button.
            btnSave = ApplicationBar.Buttons[0] as IApplicationBarIconButton;


            // The count check keeps the two options from being added again when the page is
            // navigated to a second time.
            if (vmZenable.Items.Count == 0)
            {
                mibeRio.commonClass.ItemViewModel temp = new mibeRio.commonClass.ItemViewModel();

                temp = new mibeRio.commonClass.ItemViewModel();
                temp.LineOne = "顯示";
                temp.LineTwo = "Y";
                temp.LineThree = "";
                vmZenable.Items.Add(temp);

                temp = new mibeRio.commonClass.ItemViewModel();
                temp.LineOne = "不顯示";
                temp.LineTwo = "N";
                temp.LineThree = "";
                vmZenable.Items.Add(temp);
            }

            this.pzenable.DataContext = vmZenable;

            uid = NavigationContext.QueryString["uid"].ToString();
            ztypename = NavigationContext.QueryString["ztypename"].ToString();
            kind = NavigationContext.QueryString["kind"].ToString();
            zorder = NavigationContext.QueryString["zorder"].ToString();
            zenable = NavigationContext.QueryString["zenable"].ToString();
            ptopid = NavigationContext.QueryString["ptopid"].ToString();
            zcomuse = NavigationContext.QueryString["zcomuse"].ToString();

            // An empty uid means a new item: blank name, sort order "1" and common use checked.
            if (uid == "")
            {
                this.accountName.Text = "";
                this.sortValue.Text = "1";
                this.pzcomuse.IsChecked = true;
            }
            else
            {
                this.accountName.Text = ztypename;
                this.sortValue.Text = zorder;
                // Any zcomuse other than exactly "Y", including an empty one, leaves the box
                // unchecked.
                if (zcomuse == "Y")
                {
                    this.pzcomuse.IsChecked = true;
                }
                else
                {
                    this.pzcomuse.IsChecked = false;
                }
            }

            // ptopid 1, 2 or 23 selects the main-item layout, which shows the enable picker and
            // hides the common-use box; any other value selects the sub-item layout. The save
            // handler and the upload completion handler repeat this same test, so all three must
            // stay in step.
            if (ptopid == "1" || ptopid == "2" || ptopid == "23")
            {
                accountLabel.Text = "主科目";
                pzcomuse.Visibility = Visibility.Collapsed;
                pzenableLabel.Visibility = Visibility.Visible;
                pzenable.Visibility = Visibility.Visible;
                // Any zenable other than "Y" selects index 1, the "N" option.
                if (zenable == "Y")
                {
                    pzenable.SelectedIndex = 0;
                }
                else
                {
                    pzenable.SelectedIndex = 1;
                }
            }
            else
            {
                accountLabel.Text = "次科目";
                pzcomuse.Visibility = Visibility.Visible;
                pzenableLabel.Visibility = Visibility.Collapsed;
                pzenable.Visibility = Visibility.Collapsed;
            }

        }

        /// <summary>
        /// Save handler. A uid of "" or "-1" sends NEW and stores "-1", so saving again after a
        /// new-item save still sends NEW; any other uid sends EDIT. The main branch sends
        /// searchLevel "2" with the picker's enable value. The sub branch sends "3", keeps zenable
        /// from the query string and adds the checkbox's common-use value.
        /// </summary>
        private void ApplicationBarIconButton_Click(object sender, EventArgs e)
        {
            if (ptopid == "1" || ptopid == "2" || ptopid == "23")
            {
                if (uid == "" || uid == "-1")
                {
                    ouui.urAction = "NEW";
                    uid = "-1";
                }
                else
                {
                    ouui.urAction = "EDIT";
                }
                ouui.searchLevel = "2";
                ouui.wid = "2";
                ouui.uid = uid;
                ouui.ptopid = ptopid;
                // Index 0 gives "Y"; any other index, including -1 when nothing is selected, gives
                // "N".
                if (pzenable.SelectedIndex == 0)
                {
                    ouui.zenable = "Y";
                }
                else
                {
                    ouui.zenable = "N";
                }
                ouui.ztypename = accountName.Text;
                ouui.zorder = sortValue.Text;

                updateUserItems();
            }
            else
            {
                if (uid == "" || uid == "-1")
                {
                    ouui.urAction = "NEW";
                    uid = "-1";
                }
                else
                {
                    ouui.urAction = "EDIT";
                }
                ouui.searchLevel = "3";
                ouui.wid = "2";
                ouui.uid = uid;
                ouui.ptopid = ptopid;
                ouui.zenable = zenable;
                ouui.ztypename = accountName.Text;
                ouui.zorder = sortValue.Text;
                // IsChecked is a nullable bool, so comparing with true treats null as unchecked.
                if (pzcomuse.IsChecked == true)
                {
                    ouui.zcomuse = "Y";
                }
                else
                {
                    ouui.zcomuse = "N";
                }

                updateUserItems();
            }
        }

        /// <summary>
        /// Posts the ouui record. The body has parts for username, password, api_key, records (ouui
        /// as JSON), urAction and searchLevel, each opened by a "--" plus boundary line. The reply
        /// is handled in updateUserItems_UploadStringComplete.
        /// </summary>
        private void updateUserItems()
        {

            // 執行節目
            perfProBar.IsIndeterminate = true;

            // A new client per request, so handlers added by earlier requests are not attached to
            // this one.
            webClient = null;
            GC.Collect();
            webClient = new WebClient();

            string data = "";

            // 組合 multipart/form-data 要傳遞的內容
            Random random = new Random();
            string fileImageName = "WP7_" + random.Next(99999999) + ".vulcan";
            string postDataBoundary = "---------------------------7d935033608e2";

            StringBuilder postData = new StringBuilder();

            // The username part writes its header and value in two calls, but it produces the same
            // layout as the one-call parts below.
            postData.AppendFormat("--{0}\r\n", postDataBoundary);
            postData.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n"
                , "username");
            postData.AppendFormat("{0}\r\n", mibeRio.commonClass.Settings.loginAccount.Value);


            postData.AppendFormat("--{0}\r\n", postDataBoundary);
            postData.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n"
                , "password", mibeRio.commonClass.Settings.loginPassword.Value);


            postData.AppendFormat("--{0}\r\n", postDataBoundary);
            postData.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n"
                , "api_key", "YOUR_API_KEY");

            // DataContractJsonSerializer writes ouui as JSON into memory. The bytes are decoded as
            // UTF-8 so the JSON can go into the string body as the "records" value.
            DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(typeof(mibeRio.commonclass.updateUserItems));
            MemoryStream mem = new MemoryStream();
            jsonSerializer.WriteObject(mem, ouui);
            byte[] b = mem.ToArray();
            mem.Close();
            string strText = System.Text.Encoding.UTF8.GetString(b, 0, b.Length);
            postData.AppendFormat("--{0}\r\n", postDataBoundary);
            postData.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n"
                , "records", strText);

            postData.AppendFormat("--{0}\r\n", postDataBoundary);
            postData.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n"
                , "urAction", ouui.urAction);

            postData.AppendFormat("--{0}\r\n", postDataBoundary);
            postData.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n"
                , "searchLevel", ouui.searchLevel);

            // The body closes with a boundary line after the last part.
            postData.AppendFormat("--{0}\r\n", postDataBoundary);


            data = postData.ToString();

            // The header is the UTF-8 byte count of the body, which is what is sent.
            webClient.Headers[HttpRequestHeader.ContentLength] = Encoding.UTF8.GetByteCount(data).ToString();
            // The content type must name the same boundary string that separates the parts.
            webClient.Headers[HttpRequestHeader.ContentType] = "multipart/form-data; boundary=" + postDataBoundary;


            UriBuilder UrlBuilder;
            UrlBuilder = new UriBuilder(mibeRio.commonClass.ClassMainData.sysAPIUrlupdateUserItems);

            webClient.UploadStringCompleted += new UploadStringCompletedEventHandler(updateUserItems_UploadStringComplete);
            // The upload runs asynchronously; the page does nothing more until the completion
            // handler fires.
            webClient.UploadStringAsync(UrlBuilder.Uri, "POST", data);
        }

        /// <summary>
        /// Turns off the progress bar and parses the server's JSON reply into an updateUserItems
        /// object. Reading e.Result rethrows any failure of the request, so errors end in one of
        /// the catch blocks below.
        /// </summary>
        private void updateUserItems_UploadStringComplete(
           object sender, UploadStringCompletedEventArgs e)
        {
            perfProBar.IsIndeterminate = false;
            // The ptopid of the record just sent, not a new form value, decides which list is
            // fetched next.
            string xptopid = ouui.ptopid;

            try
            {
                if (e.Result != null)
                {
                    mibeRio.commonclass.updateUserItems loginResult = new mibeRio.commonclass.updateUserItems();
                    using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(e.Result)))
                    {
                        DataContractJsonSerializer deserializer = new DataContractJsonSerializer(typeof(mibeRio.commonclass.updateUserItems));
                        loginResult = (mibeRio.commonclass.updateUserItems)deserializer.ReadObject(stream);
                        // Only a success_text of exactly "ok" leads on to the list reload; any
                        // other reply shows the server's error_text and leaves the page open.
                        if (loginResult.success_text == "ok")
                        {
                            if (xptopid == "1" || xptopid == "2" || xptopid== "23")
                            {
                                getUserItemsMain();
                            }
                            else
                            {
                                getUserItemsSub();
                            }
                        }
                        else
                        {
                            MessageBox.Show(loginResult.error_text, "錯誤訊息", MessageBoxButton.OK);
                        }
                    }
                }
            }
            catch (WebException we)
            {


                // A cancelled request shows a notice and returns without reading any response.
                if (we.Status == WebExceptionStatus.RequestCanceled)
                {

                    // switch to MessageBox.Show which is not dependent on the UI context
                    MessageBox.Show("Looks like your request was interrupted by tombstoning");
                    return;
                }
                // For other web errors the response body is read. A body that starts with the
                // error_text JSON prefix is parsed as ClassLoginError and its message is shown.
                // Any other body gets the generic network message.
                using (var response = (HttpWebResponse)we.Response)
                {
                    var httpStatus = response.StatusCode;

                    using (var data = response.GetResponseStream())
                    using (var reader = new StreamReader(data))
                    {
                        string text = reader.ReadToEnd();


                        string ssserror_text = "{\"error_text\":";
                        string ssserror_title = "";

                        // IndexOf equal to 0 means the body starts exactly with the prefix:
                        // {"error_text":"x"} matches, but the same text after a leading space does
                        // not.
                        if (text.IndexOf("{\"error_text\":") == 0)
                        {
                            //serializer
                            MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(text));
                            DataContractJsonSerializer DataSer = new DataContractJsonSerializer(typeof(mibeRio.commonClass.ClassLoginError));
                            mibeRio.commonClass.ClassLoginError loginError = (mibeRio.commonClass.ClassLoginError)DataSer.ReadObject(ms);
                            ms.Close();

                            text = text.Replace(ssserror_text, "");
                            text = text.Replace("}", "");

                            ssserror_title = string.Format("錯誤訊息:{0}", loginError.error_text);
                        }
                        else
                        {
                            ssserror_title = string.Format("錯誤訊息:{0}", "請確認您的手機可以連上網路");
                        }
                        MessageBox.Show(ssserror_title);

                    }
                }


            }
            catch (Exception ex)
            {
                // Any other exception shows its message followed by its stack trace.
                string strError = "";
                strError = string.Format("錯誤訊息:{0}\r\n{1}", ex.Message, ex.StackTrace);
                MessageBox.Show(strError);
            }
        }

        /// <summary>
        /// Fetches the full main-item list by posting username, password, searchLevel "2" and
        /// api_key to the get-items URL. No records part is sent.
        /// </summary>
        private void getUserItemsMain()
        {
            // 執行節目
            perfProBar.IsIndeterminate = true;

            webClient = null;
            GC.Collect();
            webClient = new WebClient();

            string data = "";

            // 組合 multipart/form-data 要傳遞的內容
            Random random = new Random();
            string fileImageName = "WP7_" + random.Next(99999999) + ".vulcan";
            string postDataBoundary = "---------------------------7d935033608e2";

            StringBuilder postData = new StringBuilder();

            postData.AppendFormat("--{0}\r\n", postDataBoundary);
            postData.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n"
                , "username");
            postData.AppendFormat("{0}\r\n", mibeRio.commonClass.Settings.loginAccount.Value);


            postData.AppendFormat("--{0}\r\n", postDataBoundary);
            postData.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n"
                , "password", mibeRio.commonClass.Settings.loginPassword.Value);

            postData.AppendFormat("--{0}\r\n", postDataBoundary);
            postData.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n"
                , "searchLevel", "2");

            postData.AppendFormat("--{0}\r\n", postDataBoundary);
            postData.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n"
                , "api_key", "YOUR_API_KEY");

            postData.AppendFormat("--{0}\r\n", postDataBoundary);

            data = postData.ToString();

            webClient.Headers[HttpRequestHeader.ContentLength] = postData.Length.ToString();
            webClient.Headers[HttpRequestHeader.ContentType] = "multipart/form-data; boundary=" + postDataBoundary;


            UriBuilder UrlBuilder;
            UrlBuilder = new UriBuilder(mibeRio.commonClass.ClassMainData.sysAPIUrlgetUserItems);

            webClient.UploadStringCompleted += new UploadStringCompletedEventHandler(getUserItemsMain_UploadStringComplete);
            webClient.UploadStringAsync(UrlBuilder.Uri, "POST", data);
        }

        /// <summary>
        /// Calls ReadDefinition and sets jItems to null before parsing. If parsing fails, jItems
        /// stays null and only an error message is shown. On success the parsed array replaces
        /// jItems, writeFile is called, a notice is shown and the page goes back.
        /// </summary>
        private void getUserItemsMain_UploadStringComplete(
           object sender, UploadStringCompletedEventArgs e)
        {
            perfProBar.IsIndeterminate = false;

            ouim.ReadDefinition();
            ouim.jItems = null;
            try
            {
                if (e.Result != null)
                {
                    //serializer
                    MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(e.Result));
                    DataContractJsonSerializer DataSer = new DataContractJsonSerializer(typeof(mibeRio.commonClass.ClassUserItemsMainNode[]));
                    mibeRio.commonClass.ClassUserItemsMainNode[] result = (mibeRio.commonClass.ClassUserItemsMainNode[])DataSer.ReadObject(ms);
                    
                    ouim.jItems = result;
                    ouim.writeFile();

                    string sOption = "";
                    // uid is "-1" only when the save handler treated the item as new, which
                    // chooses the add wording over the edit wording.
                    if (uid == "-1")
                    {
                        sOption = "新增";
                    }
                    else
                    {
                        sOption = "修改";
                    }

                    MessageBox.Show(string.Format("{0}主科目已經完成", sOption), "通知訊息", MessageBoxButton.OK);

                    // Going back happens only after the list has been passed to writeFile and the
                    // notice has been closed.
                    this.NavigationService.GoBack();

                }
            }
            catch (Exception ex)
            {
                string sMessageBox = string.Format("更新 主科目 發生錯誤，錯誤訊息:{0}", ex.Message.ToString());

                MessageBox.Show(sMessageBox, "錯誤訊息", MessageBoxButton.OK);
            }


        }

        /// <summary>
        /// Same request as getUserItemsMain except that searchLevel is "3", so the server returns
        /// the sub-item list.
        /// </summary>
        private void getUserItemsSub()
        {
            // 執行節目
            perfProBar.IsIndeterminate = true;

            webClient = null;
            GC.Collect();
            webClient = new WebClient();

            string data = "";

            // 組合 multipart/form-data 要傳遞的內容
            Random random = new Random();
            string fileImageName = "WP7_" + random.Next(99999999) + ".vulcan";
            string postDataBoundary = "---------------------------7d935033608e2";

            StringBuilder postData = new StringBuilder();

            postData.AppendFormat("--{0}\r\n", postDataBoundary);
            postData.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n"
                , "username");
            postData.AppendFormat("{0}\r\n", mibeRio.commonClass.Settings.loginAccount.Value);
                

            postData.AppendFormat("--{0}\r\n", postDataBoundary);
            postData.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n"
                , "password", mibeRio.commonClass.Settings.loginPassword.Value);

            postData.AppendFormat("--{0}\r\n", postDataBoundary);
            postData.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n"
                , "searchLevel", "3");

            postData.AppendFormat("--{0}\r\n", postDataBoundary);
            postData.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n"
                , "api_key", "YOUR_API_KEY");

            postData.AppendFormat("--{0}\r\n", postDataBoundary);

            data = postData.ToString();

            webClient.Headers[HttpRequestHeader.ContentLength] = postData.Length.ToString();
            webClient.Headers[HttpRequestHeader.ContentType] = "multipart/form-data; boundary=" + postDataBoundary;


            UriBuilder UrlBuilder;
            UrlBuilder = new UriBuilder(mibeRio.commonClass.ClassMainData.sysAPIUrlgetUserItems);

            webClient.UploadStringCompleted += new UploadStringCompletedEventHandler(getUserItemsSub_UploadStringComplete);
            webClient.UploadStringAsync(UrlBuilder.Uri, "POST", data);
        }

        /// <summary>
        /// Mirrors the main-list handler, but parses ClassUserItemsSubNode items into ouis.
        /// </summary>
        private void getUserItemsSub_UploadStringComplete(
           object sender, UploadStringCompletedEventArgs e)
        {
            perfProBar.IsIndeterminate = false;

            ouis.ReadDefinition();
            ouis.jItems = null;

            try
            {
                if (e.Result != null)
                {
                    //serializer
                    MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(e.Result));
                    DataContractJsonSerializer DataSer = new DataContractJsonSerializer(typeof(mibeRio.commonClass.ClassUserItemsSubNode[]));
                    mibeRio.commonClass.ClassUserItemsSubNode[] result = (mibeRio.commonClass.ClassUserItemsSubNode[])DataSer.ReadObject(ms);

                    ouis.jItems = result;
                    ouis.writeFile();

                    string sOption = "";
                    if (uid == "-1")
                    {
                        sOption = "新增";
                    }
                    else
                    {
                        sOption = "修改";
                    }

                    MessageBox.Show(string.Format("{0}次科目已經完成", sOption), "通知訊息", MessageBoxButton.OK);

                    this.NavigationService.GoBack();

                }
            }
            catch (Exception ex)
            {
                string sMessageBox = string.Format("更新 次科目 發生錯誤，錯誤訊息:{0}", ex.Message.ToString());

                MessageBox.Show(sMessageBox, "錯誤訊息", MessageBoxButton.OK);
            }


        }

    }




}

/*
 * Edits or creates one diary entry and then resyncs the diary list with the server. On arrival the
 * page takes uid from the query string and fills the title, type and in-list checkbox from the
 * locally stored diary list. Saving checks the two text fields, then posts a multipart form with
 * the login credentials, the entry as JSON and a NEW or EDIT action. On an "ok" reply it requests
 * the full diary list, overwrites the local copy with it and navigates back. Both requests go
 * through a freshly created WebClient held in one field.
 */
using System;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

using System.Runtime.Serialization.Json;
using System.IO;
using System.Text;

using System.IO.IsolatedStorage;
using mibeRio.commonClass;
using mibeRio.commonclass;

namespace mibeRio.pages
{
    public partial class UserDiarysRecord : PhoneApplicationPage
    {
        private IApplicationBarIconButton btnSave;

        /// <summary>
        /// Local diary store: read to prefill the form, and rewritten with the server's list after
        /// a successful save.
        /// </summary>
        private ClassUserDiary oud = new ClassUserDiary();
        /// <summary>
        /// Empty means a new entry. It is set in initListContent and decides both the uid sent and
        /// the NEW or EDIT action.
        /// </summary>
        private string uid = "";
        private updateUserDiarys ouud = new updateUserDiarys();
        /// <summary>
        /// Replaced before each request, so a completion handler attached for an earlier request is
        /// not attached to the client in use.
        /// </summary>
        private WebClient webClient = new WebClient();

        public UserDiarysRecord()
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
            // Runs on every navigation to the page, so the form is refilled from storage each time
            // the page is shown.
            initListContent();
        }
        private void initListContent()
        {
            btnSave = ApplicationBar.Buttons[0] as IApplicationBarIconButton;

            uid = NavigationContext.QueryString["uid"].ToString();
            // A blank uid leaves the fields at their defaults, which is the new-entry case.
            if (uid.Trim() == "") return;

            oud.ReadDefinition();

            // Takes the first entry whose uid matches exactly; if none matches, the fields keep
            // their defaults.
            foreach (ClassDiaryNode d in oud.jItems)
            {
                if (d.uid == uid)
                {
                    ztitle.Text = d.ztitle;
                    ztype.Text = d.ztype;

                    // The stored flag is the inverse of the checkbox: "0" means checked and any
                    // other value means unchecked. updateUserDiarys writes it back with the same
                    // mapping.
                    if (d.zinlist == "0")
                    {
                        zinlist.IsChecked = true;
                    }
                    else
                    {
                        zinlist.IsChecked = false;
                    }
                    break;
                }
            }
        }
        private void ApplicationBarIconButton_Click(object sender, EventArgs e)
        {
            // Validation stops at the first empty field; text made only of spaces counts as empty.
            if (ztitle.Text.Trim() == "")
            {
                MessageBox.Show("日記標題欄位不可為空白", "錯誤訊息", MessageBoxButton.OK);
                return;
            }

            if (ztype.Text.Trim() == "")
            {
                MessageBox.Show("日記類型欄位不可為空白", "錯誤訊息", MessageBoxButton.OK);
                return;
            }

            updateUserDiarys();
        }
        private void updateUserDiarys()
        {
            // The progress bar keeps spinning until the completion handler clears it.
            perfProBar.IsIndeterminate = true;

            webClient = null;
            GC.Collect();
            webClient = new WebClient();

            string requestString = "";
            Random ra = new Random();
            int ra1 = ra.Next(99999999);
            String filename = "WP7_" + ra1.ToString() + ".vulcan";

            String boundary = "---------------------------7d935033608e2";

            //在组织要发送的字符串数据
            StringBuilder strValues = new StringBuilder();
            // Each part opens with the boundary line, and the credentials come from the app
            // settings.
            strValues.AppendFormat("--{0}\r\n", boundary);
            strValues.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n", "username");
            strValues.AppendFormat("{0}\r\n", Settings.loginAccount.Value);

            strValues.AppendFormat("--{0}\r\n", boundary);
            strValues.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "password", Settings.loginPassword.Value);

            strValues.AppendFormat("--{0}\r\n", boundary);
            strValues.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "api_key", "YOUR_API_KEY");

            string svABC = "";

            updateUserDiarys oudz = new updateUserDiarys();
            // uid "" sends record uid "-1" with action NEW. Any other value is sent unchanged with
            // EDIT, so uid "15" gives oudz.uid "15" and urAction "EDIT".
            if (uid == "")
            {
                oudz.uid = "-1";
                svABC = "NEW";
            }
            else
            {
                oudz.uid = uid;
                svABC = "EDIT";
            }

            // wid is "2" for every record this page sends.
            oudz.wid = "2";
            oudz.ztype = ztype.Text;
            oudz.ztitle = ztitle.Text;
            // IsChecked is nullable: only true maps to "0", while false and null both map to "1".
            if (zinlist.IsChecked == true)
            {
                oudz.zinlist = "0";
            }
            else
            {
                oudz.zinlist = "1";
            }

            // Serialized with the same contract type that the reply is later parsed into.
            DataContractJsonSerializer ser2 = new DataContractJsonSerializer(typeof(updateUserDiarys));
            MemoryStream stream2 = new MemoryStream();
            ser2.WriteObject(stream2, oudz);
            byte[] dataBytes2 = stream2.ToArray();
            stream2.Close();

            string aaaa = Encoding.UTF8.GetString(dataBytes2, 0, dataBytes2.Length);
            strValues.AppendFormat("--{0}\r\n", boundary);
            // The record's JSON text goes in raw as the value of the "records" part.
            strValues.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "records", aaaa);

            strValues.AppendFormat("--{0}\r\n", boundary);
            strValues.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "urAction", svABC);

            // The final boundary line closes the body.
            strValues.AppendFormat("--{0}\r\n", boundary);

            requestString = strValues.ToString();
            // The header is the UTF-8 byte count of the body, which is what is sent.
            webClient.Headers[HttpRequestHeader.ContentLength] = Encoding.UTF8.GetByteCount(requestString).ToString();
            webClient.Headers[HttpRequestHeader.ContentType] = "multipart/form-data; boundary=" + boundary;

            UriBuilder uri = new UriBuilder(ClassMainData.sysAPIUrlupdateUserDiarys);

            // Attached to the client created above, so it fires once for this upload.
            webClient.UploadStringCompleted += new UploadStringCompletedEventHandler(updateUserLoc_UploadStringComplete);
            webClient.UploadStringAsync(uri.Uri, "POST", requestString);
        }
        private void updateUserLoc_UploadStringComplete(object sender, UploadStringCompletedEventArgs e)
        {
            perfProBar.IsIndeterminate = false;

            try
            {
                // The request's error is rethrown here, which is why a failed upload lands in the
                // WebException handler.
                if (e.Error != null) throw e.Error;
                // The reply is parsed as updateUserDiarys. success_text "ok" starts the full list
                // refresh; anything else shows the server's error_text and leaves the page open.
                if (e.Result != null)
                {
                    updateUserDiarys ou = new updateUserDiarys();
                    using (MemoryStream stream1 = new MemoryStream(Encoding.UTF8.GetBytes(e.Result)))
                    {
                        DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(updateUserDiarys));
                        ou = (updateUserDiarys)ser.ReadObject(stream1);

                        perfProBar.IsIndeterminate = false;
                        if (ou.success_text == "ok")
                        {
                            getUserDairys();
                        }
                        else
                        {
                            MessageBox.Show(ou.error_text, "錯誤訊息", MessageBoxButton.OK);
                        }
                    }
                }
            }
            catch (WebException we)
            {
                // in this case we probably came back tombstoned 
                if (we.Status == WebExceptionStatus.RequestCanceled)
                {
                    MessageBox.Show("Looks like your request was interrupted by tombstoning");
                }
                else if (we.Response == null)
                {
                    // An error with no HTTP response at all is reported as a connectivity problem.
                    MessageBox.Show(string.Format("錯誤訊息:{0}", "請確認您的手機可以連上網路"));
                }
                else
                {
                    using (HttpWebResponse er = (HttpWebResponse)we.Response)
                    {
                        // Every status code takes the same branch. The server's error_text is
                        // shown only when the body starts exactly with that JSON key; otherwise
                        // the connectivity message is shown.
                        switch (er.StatusCode)
                        {
                            case HttpStatusCode.BadRequest:
                            default:
                                using (var errorStreamReader = er.GetResponseStream())
                                {
                                    var errorString = new StreamReader(errorStreamReader).ReadToEnd();

                                    var errprefix = "{\"error_text\":";
                                    string errMsg = "";
                                    if (errorString.IndexOf("{\"error_text\":") == 0)
                                    {
                                        var memErrStream = new MemoryStream(Encoding.UTF8.GetBytes(errorString));
                                        var errorData = new DataContractJsonSerializer(typeof(ClassLoginError));
                                        var request = (ClassLoginError)errorData.ReadObject(memErrStream);
                                        memErrStream.Close();

                                        errorString = errorString.Replace(errprefix, "");
                                        errorString = errorString.Replace("}", "");
                                        errMsg = string.Format("錯誤訊息:{0}", request.error_text);
                                    }
                                    else
                                    {
                                        errMsg = string.Format("錯誤訊息:{0}", "請確認您的手機可以連上網路");
                                    }

                                    MessageBox.Show(errMsg);
                                }
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any other failure, such as a reply that does not deserialize, shows the
                // exception's message and keeps the page open.
                MessageBox.Show(string.Format("更新 使用者日記清單 發生錯誤，錯誤訊息:{0}", ex.Message), "錯誤訊息", MessageBoxButton.OK);
            }
        }
        private void getUserDairys()
        {
            // This request carries only the credentials and the API key, and its reply is parsed
            // as the complete diary array.
            perfProBar.IsIndeterminate = true;

            webClient = null;
            GC.Collect();
            webClient = new WebClient();

            string requestString = "";
            Random ra = new Random();
            int ra1 = ra.Next(99999999);
            String filename = "WP7_" + ra1.ToString() + ".vulcan";

            String boundary = "---------------------------7d935033608e2";

            //在组织要发送的字符串数据
            StringBuilder strValues = new StringBuilder();
            strValues.AppendFormat("--{0}\r\n", boundary);
            strValues.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n", "username");
            strValues.AppendFormat("{0}\r\n", Settings.loginAccount.Value);

            strValues.AppendFormat("--{0}\r\n", boundary);
            strValues.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "password", Settings.loginPassword.Value);

            strValues.AppendFormat("--{0}\r\n", boundary);
            strValues.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "api_key", "YOUR_API_KEY");

            strValues.AppendFormat("--{0}\r\n", boundary);

            requestString = strValues.ToString();
            webClient.Headers[HttpRequestHeader.ContentLength] = strValues.Length.ToString();
            webClient.Headers[HttpRequestHeader.ContentType] = "multipart/form-data; boundary=" + boundary;

            UriBuilder uri = new UriBuilder(ClassMainData.sysAPIUrlgetUserDiarys);
            webClient.UploadStringCompleted += new UploadStringCompletedEventHandler(getUserDairys_UploadStringComplete);
            webClient.UploadStringAsync(uri.Uri, "POST", requestString);
        }
        private void getUserDairys_UploadStringComplete(object sender, UploadStringCompletedEventArgs e)
        {
            perfProBar.IsIndeterminate = false;

            // jItems is cleared before parsing, so if reading the reply fails it stays null and
            // nothing is written.
            oud.ReadDefinition();
            oud.jItems = null;

            try
            {
                // Reading e.Result rethrows the failure of an unsuccessful request, so network
                // errors reach the catch below.
                if (e.Result != null)
                {
                    MemoryStream stream1 = new MemoryStream(Encoding.UTF8.GetBytes(e.Result));
                    DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(ClassDiaryNode[]));
                    ClassDiaryNode[] items = (ClassDiaryNode[])ser.ReadObject(stream1);
                    oud.jItems = items;
                    // The server's list replaces the stored file entirely, which then includes the
                    // entry just saved.
                    oud.writeFile();

                    string xxx = "";
                    // The notice wording depends on whether the page was opened for a new entry or
                    // an existing one.
                    if (uid == "")
                    {
                        xxx = "新增";
                    }
                    else
                    {
                        xxx = "修改";
                    }
                    MessageBox.Show(string.Format("{0}日記已經完成", xxx) , "通知訊息", MessageBoxButton.OK);
                    this.NavigationService.GoBack();
                }
            }
            catch (Exception ex)
            {
                string abc = string.Format("更新 使用者日記清單 發生錯誤，錯誤訊息:{0}", ((object)ex.Message).ToString());
                MessageBox.Show(abc, "錯誤訊息", MessageBoxButton.OK);
                // The page also goes back on failure, so a failed refresh does not leave the user
                // on the edit form.
                this.NavigationService.GoBack();  
            }
        }
    }
}

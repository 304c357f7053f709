/*
 * A page that edits one user location. On arrival it shows the location held in
 * Settings.updateNode and sets the ifuse checkbox from it; the app-bar button then posts the
 * change to the server. The request is a multipart form carrying the login credentials, an api_key
 * and the ClassupdateUserLoc object serialized as JSON, and the reply is parsed into the same
 * type. On success the local ClassUserLoc file is reloaded, the matching location's ifuse is
 * updated and written back, and the page navigates back. Failures are reported in message boxes.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using mibeRio.commonClass;
using mibeRio.commonclass;
using System.ServiceModel.Web;
using System.Net;
using System.Windows;
using System.Windows.Navigation;

namespace mibeRio.pages
{
    public partial class UserLocsUpdate : PhoneApplicationPage
    {
        /// <summary>
        /// Local list of the user's locations, reloaded from its file only after the server accepts
        /// an update.
        /// </summary>
        ClassUserLoc oud = new ClassUserLoc();
        WebClient webClient = new WebClient();
        /// <summary>
        /// Shared by both handlers: the click handler fills location and ifuse, and the completion
        /// handler uses ouul.location to find the local entry.
        /// </summary>
        ClassupdateUserLoc ouul = new ClassupdateUserLoc();
        private ItemViewModel currentNode;
        IApplicationBarIconButton btnAdd;

        public UserLocsUpdate()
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
            initListContent();

        }
        private void initListContent()
        {
            btnAdd = ApplicationBar.Buttons[0] as IApplicationBarIconButton;
            currentNode = Settings.updateNode.Value;
            name.Text = currentNode.LineOne;

            // The checkbox is ticked only when LineTwo equals this exact label; any other text,
            // including an empty string, leaves it cleared.
            if (currentNode.LineTwo == "常用")
            {
                ifuse.IsChecked = true;
            }
            else
            {
                ifuse.IsChecked = false;
            }
            
        }
        private void ApplicationBarIconButton_Click(object sender, EventArgs e)
        {
            // LineFour becomes ouul.location, which is sent to the server and later matched
            // against the ClassUserLoc entries.
            ouul.location = currentNode.LineFour;

            // IsChecked is a nullable bool, so comparing it to true maps both false and null to
            // "N".
            if (ifuse.IsChecked == true)
            {
                ouul.ifuse = "Y";
            }
            else
            {
                ouul.ifuse = "N";
            }
            updateUserLoc();
        }
        private void updateUserLoc()
        {
            // A new WebClient is created for each request because the completion handler is added
            // with += every time; reusing one client would run the handler once for each earlier
            // subscription.
            webClient = null;
            System.GC.Collect();
            webClient = new WebClient();
            string reqdataString = "";

            Random r = new Random();
            int n = r.Next(99999999);
            string prefixString = "WP7_";
            string reqString = prefixString + n.ToString() + ".vulcan";

            string boundary = "---------------------------7d935033608e2";
            // Each form part is a boundary line, a Content-Disposition header, a blank line and
            // then the value; the records part carries ouul as JSON.
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("--{0}\r\n", boundary);
            sb.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n", "username");
            sb.AppendFormat("{0}\r\n", Settings.loginAccount.Value);
            sb.AppendFormat("--{0}\r\n", boundary);
            sb.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "password", Settings.loginPassword.Value);
            sb.AppendFormat("--{0}\r\n", boundary);
            sb.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "api_key", "YOUR_API_KEY");

            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(ClassupdateUserLoc));
            MemoryStream stream1 = new MemoryStream();

            ser.WriteObject(stream1, ouul);
            byte[] ByteArray = stream1.ToArray();
            stream1.Close();
            string result = Encoding.UTF8.GetString(ByteArray, 0, ByteArray.Length);

            sb.AppendFormat("--{0}\r\n", boundary);
            sb.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "records", result);
            sb.AppendFormat("--{0}\r\n", boundary);
            reqdataString = sb.ToString();

            // Content-Length is the UTF-8 byte count rather than the character count, because the
            // values may contain non-ASCII characters.
            webClient.Headers[HttpRequestHeader.ContentLength] = Encoding.UTF8.GetByteCount(reqdataString).ToString();
            webClient.Headers[HttpRequestHeader.ContentType] = "multipart/form-data; boundary=" + boundary;

            UriBuilder uri = new UriBuilder(ClassMainData.sysAPIUrlupdateUserLoc);

            webClient.UploadStringCompleted += new UploadStringCompletedEventHandler(getUserLocs_UploadStringComplete);
            webClient.UploadStringAsync(uri.Uri, "POST", reqdataString);
        }
        void getUserLocs_UploadStringComplete(object sender, UploadStringCompletedEventArgs e)
        {
            try
            {
                // Rethrowing e.Error sends network failures to the WebException handler below; any
                // other exception type is not caught in this method.
                if (e.Error != null) throw e.Error;
                if (e.Result != null)
                {
                    using (MemoryStream stream2 = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(e.Result)))
                    {   
                        DataContractJsonSerializer ser1 = new DataContractJsonSerializer(typeof(ClassupdateUserLoc));
                        ClassupdateUserLoc result = (ClassupdateUserLoc)ser1.ReadObject(stream2);
                        // Only a success_text of exactly "ok" counts as success; any other value
                        // shows the error_text from the same reply.
                        if (result.success_text == "ok")
                        {
                            // The list is reloaded from the file before it is changed, so the
                            // write-back keeps what was saved. Find's result is used directly, so
                            // the location must exist in that list.
                            oud.ReadDefinition();
                            oud.Items.Find(node => node.location == ouul.location).ifuse = ouul.ifuse;
                            oud.writeFile();
                            MessageBox.Show("更新地點已經完成", "通知訊息", MessageBoxButton.OK);
                            NavigationService.GoBack();
                        }
                        else
                        {
                            MessageBox.Show(result.error_text, "錯誤訊息", MessageBoxButton.OK);
                        }
                    }
                }
            }
            catch (WebException ex)
            {
                // A ReceiveFailure is reported as the request having been cut off while the app
                // was suspended.
                if (ex.Status == WebExceptionStatus.ReceiveFailure)
                {

                    MessageBox.Show("Looks like your request was interrupted by tombstoning");

                }
                else
                {
                    using (HttpWebResponse resp = (HttpWebResponse)ex.Response)
                    {
                        // With no HTTP response, the body is read from Stream.Null and is
                        // therefore empty, which falls through to the generic network message.
                        HttpStatusCode status = resp == null ? 0 : resp.StatusCode;
                        using (Stream data = resp == null ? Stream.Null : resp.GetResponseStream())
                        {
                            string text = new StreamReader(data).ReadToEnd();
                            string s1 = "{\"error_text\":";
                            string fmsg = String.Format("錯誤訊息:{0}", "請確認您的手機可以連上網路");

                            // Only a body that begins with the error_text JSON key is parsed as
                            // ClassLoginError, and its error_text then replaces the default
                            // message.
                            if (text.IndexOf("{\"error_text\":") == 0)
                            {
                                MemoryStream stream2 = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(text));
                                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(ClassLoginError));
                                ClassLoginError node = (ClassLoginError)ser.ReadObject(stream2);
                                stream2.Close();

                                text = text.Replace(s1, "");
                                text = text.Replace("}", "");
                                fmsg = String.Format("錯誤訊息:{0}", node.error_text);
                            }
                            MessageBox.Show(fmsg);
                        }
                    }
                }
            }
        }
    }
}

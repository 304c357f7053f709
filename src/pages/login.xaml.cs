/*
 * Runs the account login page: it checks that both fields are filled, hides the form behind a
 * progress bar, and posts username, password and an api_key as multipart form data to
 * ClassMainData.sysAPIUrlUserLogin through a WebClient. The completion handler treats only the
 * exact body {"success_text":"ok"} as success. On success it saves the credentials and login flags
 * in Settings and App and may return to the previous page. Every other outcome shows a toast and
 * restores the form through notLogin. A second path built on HttpWebRequest callbacks sends the
 * same fields taken from Settings instead of from the text boxes.
 */
using System;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.Serialization.Json;
using System.IO;
using Microsoft.Xna.Framework.Media;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using mibeRio.commonClass;

namespace mibeRio.pages
{
    public partial class login : PhoneApplicationPage
    {
        const int BUFFER_SIZE = 1024;
        public static ManualResetEvent allDone = new ManualResetEvent(false);

        /// <summary>
        /// Replaced with a new instance on every login attempt, because getUserLogin adds a
        /// completion handler each time it runs.
        /// </summary>
        WebClient webClient = new WebClient();
        /// <summary>
        /// Multipart boundary shared by the Content-Type header and every part delimiter; the two
        /// must match exactly.
        /// </summary>
        string boundary = "---------------------------7d935033608e2";
        /// <summary>
        /// Holds the text of the last general login error shown by UserLogin_UploadStringComplete.
        /// </summary>
        string errorMessage = "";

        public login()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 離開這一頁時
        /// </summary>
        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
        }

        /// <summary>
        /// 進入這一頁時
        /// </summary>
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // Entering the page always marks the user as logged out and shows the input form, even
            // when a login succeeded earlier.
            Settings.isLogin.Value = "No";
            notLogin();
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            base.OnBackKeyPress(e);
        }

        /// <summary>
        /// 申請帳號
        /// </summary>
        private void HyperlinkButton_Click(object sender, RoutedEventArgs e)
        {
            // Each link stores its target address in Settings.openURL and then opens the shared
            // web view page, which reads that setting.
            Settings.openURL.Value = ClassMainData.miberioWebRegistrationUrl;
            NavigationService.Navigate(new Uri("/pages/webViewForm.xaml", UriKind.Relative));
        }

        /// <summary>
        /// 如何開通VIP/進入MibeRio
        /// </summary>
        private void HyperlinkButton_Click_1(object sender, RoutedEventArgs e)
        {
            Settings.openURL.Value = ClassMainData.miberioWebHowtoUrl;
            NavigationService.Navigate(new Uri("/pages/webViewForm.xaml", UriKind.Relative));
        }

        /// <summary>
        /// 忘記密碼
        /// </summary>
        private void HyperlinkButton_Click_3(object sender, RoutedEventArgs e)
        {
            Settings.openURL.Value = ClassMainData.miberioWebForgetPassword;
            NavigationService.Navigate(new Uri("/pages/webViewForm.xaml", UriKind.Relative));
        }

        /// <summary>
        /// 按下按鈕
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Both values are trimmed, so input made only of spaces counts as missing. The account
            // is checked first, so at most one toast appears per click.
            string accountString = account.Text.Trim();
            string passwordString = password.Password.Trim();

            if (accountString == "")
            {
                ClassMainData.toastMessage("操作錯誤", "沒有輸入使用者帳號");
                return;
            }
            else if (passwordString == "")
            {
                ClassMainData.toastMessage("操作錯誤", "沒有輸入使用者密碼");
                return;
            }

            getUserLogin();
        }

        private void doLogin()
        {
            // Hides every input and link while a request is pending, so the button cannot start a
            // second login. notLogin reverses each of these changes.
            performanceProgressBar1.IsIndeterminate = true;
            performanceProgressBar1.Visibility = Visibility.Visible;
            labelaccount.Visibility = Visibility.Collapsed;
            labelpassword.Visibility = Visibility.Collapsed;
            account.Visibility = Visibility.Collapsed;
            password.Visibility = Visibility.Collapsed;
            loginButton.Visibility = Visibility.Collapsed;
            link1.Visibility = Visibility.Collapsed;
            link2.Visibility = Visibility.Collapsed;
            link3.Visibility = Visibility.Collapsed;
        }

        private void notLogin()
        {
            performanceProgressBar1.IsIndeterminate = false;
            performanceProgressBar1.Visibility = Visibility.Collapsed;
            labelaccount.Visibility = Visibility.Visible;
            labelpassword.Visibility = Visibility.Visible;
            account.Visibility = Visibility.Visible;
            password.Visibility = Visibility.Visible;
            loginButton.Visibility = Visibility.Visible;
            link1.Visibility = Visibility.Visible;
            link2.Visibility = Visibility.Visible;
            link3.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Starts an asynchronous POST whose body is written later in GetRequestStreamCallback. The
        /// exceptions caught here come only from creating the request and starting the stream call,
        /// not from the response.
        /// </summary>
        private void getUserLogin_HttpWebRequest()
        {
            // A local variable that hides the page-level errorMessage field.
            string errorMessage = "";
            try
            {
                Uri targetUri = new Uri(ClassMainData.sysAPIUrlUserLogin);
                HttpWebRequest webReq = (HttpWebRequest)HttpWebRequest.Create(targetUri);
                webReq.Method = "POST";
                webReq.ContentType = "multipart/form-data; boundary=" + boundary;

                webReq.BeginGetRequestStream(new AsyncCallback(GetRequestStreamCallback), webReq);
            }
            catch (WebException webEx)
            {
                errorMessage += "\nException raised!\n";
                errorMessage += "Message: ";
                errorMessage += webEx.Message;
                errorMessage += "\nStatus: ";
                errorMessage += webEx.Status;
                errorMessage += "\n";
                MessageBox.Show(errorMessage);
            }
            catch (Exception e)
            {
                errorMessage += "\nException raised!\n";
                errorMessage += "\nMessage: ";
                errorMessage += e.Message;
                errorMessage += "\n";
                MessageBox.Show(errorMessage);
            }

        }

        /// <summary>
        /// Writes the multipart body once the request stream is available, then starts reading the
        /// response. The username and password come from the values stored in Settings, not from
        /// the text boxes.
        /// </summary>
        public void GetRequestStreamCallback(IAsyncResult target)
        {
            HttpWebRequest req = (HttpWebRequest)target.AsyncState;

            Stream postStream = req.EndGetRequestStream(target);

            string Header = "";

            Random rnd = new Random();
            string oFileName = string.Concat("WP7_", rnd.Next(99999999).ToString(), ".vulcan");

            StringBuilder sbHeader = new StringBuilder();

            sbHeader.AppendFormat("--{0}\r\n", boundary);
            sbHeader.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n", "username");
            sbHeader.AppendFormat("{0}\r\n", Settings.loginAccount.Value);

            sbHeader.AppendFormat("--{0}\r\n", boundary);
            // The password and api_key parts follow the same layout as the username part:
            // delimiter line, disposition header, blank line, value and CRLF.
            sbHeader.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "password", Settings.loginPassword.Value);

            sbHeader.AppendFormat("--{0}\r\n", boundary);
            sbHeader.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "api_key", "YOUR_API_KEY");
            Header = sbHeader.ToString();

            byte[] headerBytes = Encoding.UTF8.GetBytes(Header);

            postStream.Write(headerBytes, 0, headerBytes.Length);

            // The stream must be closed before BeginGetResponse, because closing it completes the
            // request body.
            postStream.Close();

            req.BeginGetResponse(new AsyncCallback(ReadCallBack), req);
        }

        /// <summary>
        /// The response body is read to the end and then discarded. Only error responses reach the
        /// user.
        /// </summary>
        private static void ReadCallBack(IAsyncResult asyncResult)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)asyncResult.AsyncState;

                using (HttpWebResponse response = (HttpWebResponse)request.EndGetResponse(asyncResult))
                using (Stream streamResponse = response.GetResponseStream())
                using (StreamReader streamReader = new StreamReader(streamResponse))
                {

                    streamReader.ReadToEnd();
                }
            }
            catch (WebException webEx)
            {
                // A cancelled request is reported by its own message. Any other WebException is
                // assumed to carry an HTTP response whose body is shown as-is.
                if (webEx.Status == WebExceptionStatus.RequestCanceled)
                {
                    MessageBox.Show("Looks like your request was interrupted by tombstoning");
                }
                else
                {
                    using (HttpWebResponse errorResponse = (HttpWebResponse)webEx.Response)
                    {
                        HttpStatusCode asd = errorResponse.StatusCode;
                        using (Stream streamResponse = errorResponse.GetResponseStream())
                        using (StreamReader streamReader = new StreamReader(streamResponse))
                        {
                            string responseString = streamReader.ReadToEnd();

                            MessageBox.Show(responseString);
                        }
                    }
                }
            }
        }

        private void getUserLogin()
        {
            // Switches the UI to its busy state first. Every branch of
            // UserLogin_UploadStringComplete calls notLogin to switch it back.
            doLogin();

            //重新啟始變量
            webClient = null;
            GC.Collect();
            webClient = new WebClient();

            string Header = "";
            Random rnd = new Random();
            string oFileName = string.Concat("WP7_", rnd.Next(99999999).ToString(), ".vulcan");

            string boundary = "---------------------------7d935033608e2";

            StringBuilder sbHeader = new StringBuilder();

            string username = account.Text.Trim();
            string password64 = password.Password.Trim();

            // Each form field is written as a delimiter line, a Content-Disposition header, a
            // blank line, the value, and a CRLF.
            sbHeader.AppendFormat("--{0}\r\n", boundary);
            sbHeader.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n", "username");
            sbHeader.AppendFormat("{0}\r\n", username);

            sbHeader.AppendFormat("--{0}\r\n", boundary);
            sbHeader.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "password", password64);

            sbHeader.AppendFormat("--{0}\r\n", boundary);
            sbHeader.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "api_key", "YOUR_API_KEY");

            Header = sbHeader.ToString();

            // Content-Length counts UTF-8 bytes, not characters, so a username or password with
            // multibyte characters still gives the correct length.
            webClient.Headers[HttpRequestHeader.ContentLength] = Encoding.UTF8.GetByteCount(Header).ToString();
            webClient.Headers[HttpRequestHeader.ContentType] = "multipart/form-data; boundary=" + boundary;

            UriBuilder ub = new UriBuilder(ClassMainData.sysAPIUrlUserLogin);
            // Subscribes to the new client only, so exactly one handler fires for this request.
            webClient.UploadStringCompleted += new UploadStringCompletedEventHandler(UserLogin_UploadStringComplete);
            webClient.UploadStringAsync(ub.Uri, "POST", Header);

        }

        /// <summary>
        /// Handles the login reply on completion. A request error is rethrown so that network, HTTP
        /// and other failures each reach one of the catch blocks below.
        /// </summary>
        private void UserLogin_UploadStringComplete(object sender, UploadStringCompletedEventArgs e)
        {
            try
            {
                // A failed request's e.Result throws a wrapper; its WebException goes to the catch below.
                if (e.Error != null) throw e.Error;

                // A null result with no error only restores the form, and no message is shown.
                if (e.Result != null)
                {
                    notLogin();

                    // Success requires this exact string. Any difference in spacing, field order
                    // or extra fields counts as a failed login and shows the raw reply.
                    if (e.Result == "{\"success_text\":\"ok\"}")
                    {
                        Settings.isLogin.Value = "Yes";
                        App.appLogin = "Yes";
                        App.needAutoDownload = true;

                        string username = account.Text.Trim();
                        string password64 = password.Password.Trim();

                        // Credentials are saved only after the server accepts them, from the
                        // trimmed box values, and VIP status is reset to "No".
                        Settings.loginAccount.Value = username;
                        Settings.loginPassword.Value = password64;

                        //重設定vip會員
                        Settings.VIPaccount.Value = "No";

                        PhoneApplicationPage root = ((App)Application.Current).RootFrame.Content as PhoneApplicationPage;
                        string tag = "";

                        // If the root page or its Tag is null, the exception is swallowed and tag
                        // stays empty, so the page does not navigate back.
                        try
                        {
                            tag = root.Tag.ToString();
                        }
                        catch { }

                        // Goes back only when the root frame's current page carries this exact
                        // Tag. Otherwise the user stays on the login page with the form shown
                        // again.
                        if (tag == "MibeRio 登入")
                        {
                            NavigationService.GoBack();
                        }
                    }
                    else
                    {
                        ClassMainData.toastMessage("錯誤提示", "您輸入的使用者帳號與密碼不正確 !" + "\r\n" + "\r\n" + e.Result);
                    }
                }
                else
                {
                    notLogin();
                }
            }
            catch (WebException webEx)
            {
                // Three cases: a cancelled request, a failure with no HTTP response (such as no
                // network), and an HTTP error whose body is examined.
                if (webEx.Status == WebExceptionStatus.RequestCanceled)
                {
                    MessageBox.Show("Looks like your request was interrupted by tombstoning");
                    notLogin();
                }
                else if (webEx.Response == null)
                {
                    ClassMainData.toastMessage("錯誤提示", string.Format("錯誤訊息:{0}({1})", "請確認您的手機可以連上網路", webEx.Message));
                    notLogin();
                }
                else
                {
                    using (HttpWebResponse errorResponse = (HttpWebResponse)webEx.Response)
                    {
                        HttpStatusCode asd = errorResponse.StatusCode;
                        using (Stream streamResponse = errorResponse.GetResponseStream())
                        using (StreamReader streamReader = new StreamReader(streamResponse))
                        {
                            //{"error_text":"登入時候發生錯誤,無法進行同步。", "error_id":10020}

                            string responseString = streamReader.ReadToEnd();
                            string err = "{\"error_text\":";
                            string messageString = "";

                            // Only a body that starts exactly with {"error_text": is parsed as
                            // JSON into ClassLoginError, and its text and id are shown. Any other
                            // body gets the generic network message.
                            if (responseString.IndexOf("{\"error_text\":") == 0)
                            {
                                MemoryStream ms = new MemoryStream(System.Text.UTF8Encoding.UTF8.GetBytes(responseString));
                                DataContractJsonSerializer sz = new DataContractJsonSerializer(typeof(ClassLoginError));
                                ClassLoginError newAddResult = (ClassLoginError)sz.ReadObject(ms);
                                ms.Close();

                                // Strips the JSON wrapper from the raw text; the message below
                                // uses the deserialized fields instead.
                                responseString = responseString.Replace(err, "");
                                responseString = responseString.Replace("}", "");

                                messageString = string.Format("登入時候發生錯誤:{0}, 錯誤代碼錯誤代碼錯誤代碼錯誤代碼錯誤代碼:{1}",
                                    newAddResult.error_text, newAddResult.error_id);
                            }
                            else
                            {
                                messageString = string.Format("錯誤訊息:{0}({1})", "請確認您的手機可以連上網路", webEx.Message);
                            }

                            ClassMainData.toastMessage("錯誤提示", messageString);
                            notLogin();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches everything else, including JSON parse failures in the branch above, and
                // stores the message in the page field before showing it.
                errorMessage = string.Format("使用者登入發生錯誤，錯誤訊息:{0}", ex.Message.ToString());
                notLogin();
                ClassMainData.toastMessage("操作錯誤", errorMessage);
                notLogin();
            }
        }
    }
}

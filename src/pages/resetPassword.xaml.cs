/*
 * Sends the password typed on this page to the login endpoint and, if the server accepts it, saves
 * it as the stored login password. Tapping the app bar OK button calls userLogin, which builds a
 * multipart/form-data body from the stored account name, the typed password and the API key and
 * posts it asynchronously. updateUserBook_UploadStringComplete then stops the progress bar, reads
 * the JSON reply into userLoginStatus and saves the password only when success_text is "ok".
 * Network and server errors are turned into message boxes: an interrupted request, no connection,
 * or a server error text read from a {"error_text": reply.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

//My Lib
using System.Text;
using System.IO;
using System.Net.NetworkInformation;
using System.Runtime.Serialization.Json;
using mibeRio.commonClass;
using mibeRio.commonclass;

namespace mibeRio.pages
{
    public partial class resetPassword : PhoneApplicationPage
    {
        /// <summary>
        /// Replaced with a new instance on every request in userLogin.
        /// </summary>
        WebClient webClient = new WebClient();
       
        #region 呼叫 urAPI修改密碼 userLogin
        /// <summary> 
        /// 呼叫 urAPI.userLogin
        /// </summary>        
        private void userLogin()
        {            
            performanceProgressBar1.IsIndeterminate = true;
            // A fresh client per call means the completion handler is attached once to the client
            // sending this request; reusing one instance with += would add another subscription,
            // and so another handler run, for every tap.
            webClient = null;
            GC.Collect();
            webClient = new WebClient();

            //local Param
            string postData = "";            

            //delineate a boundary
            Random rand = new Random();
            String osType = "WP7";
            String Imei = osType + "_" + rand.Next(99999999).ToString() + ".vulcan";            
            // This boundary must match the one sent in the Content-Type header below; each form
            // part starts with a line of "--" followed by it.
            String seperator = "---------------------------7d935033608e2";

            //建立 StringBuilder：        
            StringBuilder sb = new StringBuilder();
            // Each part is a boundary line, a Content-Disposition line naming the field, a blank
            // line, then the value: username from Settings.loginAccount, then the password box
            // contents, then ClassMainData.api_key.
            sb.AppendFormat("--{0}\r\n", seperator);
            sb.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n", "username");
            sb.AppendFormat("{0}\r\n", Settings.loginAccount.Value); //username是json內容中的欄位名稱                
            sb.AppendFormat("--{0}\r\n", seperator);
            sb.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "password", password.Password); //password是json內容中的欄位名稱                
            sb.AppendFormat("--{0}\r\n", seperator);
            sb.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "api_key", ClassMainData.api_key); //api_key是json內容中的欄位名稱                
            sb.AppendFormat("--{0}\r\n", seperator);

            postData = sb.ToString();
            // Uses the UTF-8 byte count rather than the string length, because non-ASCII
            // characters take several bytes; a password of three Chinese characters adds 9 bytes,
            // not 3.
            webClient.Headers[HttpRequestHeader.ContentLength] = Encoding.UTF8.GetByteCount(postData).ToString();
            webClient.Headers[HttpRequestHeader.ContentType] = "multipart/form-data; boundary=" + seperator;

            var uriBuilder = new UriBuilder(mibeRio.commonClass.ClassMainData.sysAPIUrlUserLogin);
            //執行網路傳輸
            webClient.UploadStringCompleted += updateUserBook_UploadStringComplete;
            // Returns at once; the reply arrives in updateUserBook_UploadStringComplete.
            webClient.UploadStringAsync(uriBuilder.Uri, "POST", postData);
        }
        private void updateUserBook_UploadStringComplete(object sender, UploadStringCompletedEventArgs e)
        {
            // Turned off first, so the progress bar stops whatever the outcome.
            performanceProgressBar1.IsIndeterminate = false;
            try
            {
                // A WebException is rethrown so the outer catch can report it by status.
                if (e.Error is WebException)
                    throw e.Error;

                if (e.Result != null)
                {
                    try
                    {
                        //讀取資料儲存到 users 物件 (與登入程序相容去掛上userLoginStatus)：
                        userLoginStatus users = new userLoginStatus();

                        // Reads the reply as UTF-8 JSON into userLoginStatus.
                        using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(e.Result)))
                        {
			                DataContractJsonSerializer data = new DataContractJsonSerializer(typeof(userLoginStatus));  
			                users = data.ReadObject(ms) as userLoginStatus;
                            // Only an exact "ok" stores the new password; any other success_text
                            // leaves the stored password as it was and shows nothing.
                            if (users.success_text == "ok")
                            {
                                ClassMainData.toastMessage("驗證成功", "您所設定的新密碼與遠端伺服器一致，驗證成功；已經將新密碼儲存到手機內。");
                                Settings.loginPassword.Value = password.Password;
                            }
		                }
                    }
                    catch (Exception ex)
                    {
                        // Parse failures show both the message and the stack trace.
                        MessageBox.Show(String.Format("錯誤訊息:{0}\r\n\r\n堆疊:{1}", ex.Message.ToString(), ex.StackTrace.ToString()));
                    }
                }
            }
            catch (WebException ex)
            {
                // A cancelled request is reported as interrupted by tombstoning.
                if (ex.Status == WebExceptionStatus.RequestCanceled)
                {
                    MessageBox.Show("Looks like your request was interrupted by tombstoning");
                }
                else if (ex.Response == null)
                {
                    // No response object at all is reported as a connection problem.
                    MessageBox.Show(String.Format("錯誤訊息:{0}", "請確認您的手機可以連上網路"));
                }
                else
                {//取得WebException傳回的狀態碼：
                    // The server answered with an error status, so its body is read for an API
                    // error text.
                    using (HttpWebResponse response = (HttpWebResponse)ex.Response)
                    {
                        //取得 HTTP 狀態碼：
                        HttpStatusCode statuscode = response.StatusCode;

                        using (Stream stream = response.GetResponseStream())
                        {
                            String Req = new StreamReader(stream).ReadToEnd();

                            { //判斷是否有 urAPI 控制的錯誤碼：
                                String subStringArgument = "{\"error_text\":";
                                String MBoxString = "";
                                // Only a body that starts exactly with {"error_text": is parsed;
                                // for example {"error_text":"wrong password"} shows "錯誤訊息:wrong
                                // password", while any other body falls back to the connection
                                // message.
                                if (Req.IndexOf(subStringArgument) == 0)
                                {
                                    //取得json 資料：
                                    MemoryStream ms2 = new MemoryStream(Encoding.UTF8.GetBytes(Req));
                                    //如果 MyEntity 中有宣告DataContract，這裏的型別可以定義成 MyEntity，若沒有則轉成該型別會異常！                                    
                                    var serializer = new DataContractJsonSerializer(typeof(ClassLoginError));
                                    //串回原宣告的Class物件：
                                    ClassLoginError sessionStatus = (ClassLoginError)serializer.ReadObject(ms2);
                                    ms2.Close();
                                    Req = Req.Replace(subStringArgument, "");
                                    Req = Req.Replace("}", "");
                                    MBoxString = String.Format("錯誤訊息:{0}", sessionStatus.error_text);
                                }
                                else
                                {
                                    MBoxString = String.Format("錯誤訊息:{0}", "請確認您的手機可以連上網路");
                                }

                                MessageBox.Show(MBoxString);
                            }
                        }                        
                    }
                }
            }

        }
        #endregion

        public resetPassword()
        {
            InitializeComponent();
        }

        #region NavigationService 導頁
        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
        }
        #endregion


        #region 工具按鈕處理
        /// <summary>
        /// Each tap starts a new request on a new client, even if an earlier one is still running.
        /// </summary>
        private void appbar_button_OK_Click(object sender, EventArgs e)
        {
            userLogin();
        }
        #endregion
    }
}

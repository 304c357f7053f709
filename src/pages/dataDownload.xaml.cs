/*
 * Downloads a user's data lists one at a time from a web API, stores each one locally and shows
 * progress on this page. When the page first opens, it fills updateItems with seven item names and
 * starts processingUpdteTask, which takes the item at updateIndex and calls the matching get
 * method. Each get method builds a multipart form body from the login account, password and API
 * key, posts it on a new WebClient and registers that item's completion handler. Each handler
 * reads the JSON reply with DataContractJsonSerializer into its holder object and writes the
 * holder out. It then advances updateIndex and the total bar and calls processingUpdteTask again,
 * so the next request starts only after the previous reply has been handled. Most failures set
 * isCancel and errorMessage instead, and the next call ends the chain, clears Settings.isUpdating
 * and shows the message.
 */
using System;
using System.IO;
using System.Text;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Collections.Generic;
using Microsoft.Phone.Controls;
using System.Windows.Resources;
using System.Windows.Threading;
using System.Runtime.Serialization.Json;


using mibeRio.commonClass;
using Coding4Fun.Phone.Controls;
using mibeRio.commonclass;

namespace mibeRio.pages
{
    public partial class dataDownload : PhoneApplicationPage
    {
       

        /// <summary>
        /// Index into updateItems of the list being fetched now. Only a handler's success path
        /// moves it forward, and processingUpdteTask compares it against totalUpdateCount to know
        /// when every list has been fetched.
        /// </summary>
        private int updateIndex=0;

        //建立連線
        WebClient webClient = new WebClient();

        //初始化個人資料
        ClassUserProfile oup = new ClassUserProfile();
        /// <summary>
        /// Holders for the downloaded lists. A completion handler calls the holder's
        /// ReadDefinition, clears its items, fills them from the parsed reply and then calls
        /// writeFile. These objects live as long as the page, so they keep whatever the last
        /// handler stored in them.
        /// </summary>
        ClassUserAccount oua = new ClassUserAccount();
        ClassUserDiary oud = new ClassUserDiary();
        ClassUserItemsMain ouim = new ClassUserItemsMain();
        ClassUserItemsSub ouis = new ClassUserItemsSub();
        ClassUserCurrency ouc = new ClassUserCurrency();
        ClassUserLoc oul = new ClassUserLoc();

        /// <summary>
        /// 更新項目清單
        /// </summary>
        private List<string> updateItems = new List<string>();
        

        /// <summary>
        /// Number of steps the chain runs and the maximum of progressTotal. It is set once in
        /// initUpdateItemList and read by processingUpdteTask on every call.
        /// </summary>
        private int totalUpdateCount = 0;
        /// <summary>
        /// Never changed from zero in this code, so it adds nothing to totalUpdateCount. If it were
        /// raised, processingUpdteTask would index past the end of updateItems.
        /// </summary>
        private int totalUpdateVideoCount = 0;
        /// <summary>
        /// Set by a completion handler when its request or parse fails. processingUpdteTask stops
        /// the chain only when this flag is true and errorMessage is also non-empty.
        /// </summary>
        private bool isCancel = false;
        /// <summary>
        /// Text shown in the error box when the chain stops. Every failure path except the
        /// cancelled-request branch fills it, and that branch leaves it empty.
        /// </summary>
        private string errorMessage = "";

        public dataDownload()
        {
            // Loads the page layout that provides progressTotal, progressItem and logDetail. Every
            // later method writes to these controls, so they must exist before OnNavigatedTo
            // starts the chain.
            InitializeComponent();
        }

        //當頁面關閉時
        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);



        }


        //當頁面開啟時
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // Filling the list before starting matters: processingUpdteTask reads
            // updateItems[updateIndex] and totalUpdateCount, which are set here. Only on the first
            // arrival: on a return to this page the chain started then is still running.
            if (updateItems.Count == 0)
            {
                initUpdateItemList();
                processingUpdteTask();
            }


        }


        /// <summary>
        /// 初始化更新項目
        /// </summary>

        private void initUpdateItemList()
        {

            // The order of these names sets the order of requests: profile, accounts, main items,
            // sub items, diaries, currency, locations. Each string must match a case in
            // processingUpdteTask exactly. An unmatched name falls to the default branch, which
            // sends no request, so no handler runs and the chain stops silently.
            updateItems.Add("UserProfile");
            updateItems.Add("UserAccounts");
            updateItems.Add("UserItemsMain");
            updateItems.Add("UserItemsSub");
            updateItems.Add("UserDairys");
            updateItems.Add("UserCurrency");
            updateItems.Add("UserLoc");

            

            // With seven names and a video count of zero this gives 7. Seven successful replies
            // therefore take updateIndex from 0 to 7 and end the chain.
            totalUpdateCount = updateItems.Count + totalUpdateVideoCount;
            // Each successful handler adds 1 to the bar's value, so after the last list it reaches
            // 7 of 7.
            this.progressTotal.Maximum = totalUpdateCount;
            this.progressTotal.Value = 0;
        }


        /// <summary>
        /// 執行清單
        /// </summary>
        private void processingUpdteTask()
        {
            // Error exit. It runs when a handler has set both isCancel and errorMessage, and it
            // returns without sending any further request.
            if (isCancel == true && errorMessage != "")
            {
                // Cleared on both exit paths, the error one here and the completion one below, so
                // the updating flag does not stay set after the chain ends.
                Settings.isUpdating.Value = "No";

                // This looks at the page the root frame is showing right now, which may not be
                // this one if the user moved on while requests were running.
                var phoneApp = Application.Current as App;
                PhoneApplicationPage page = (PhoneApplicationPage)phoneApp.RootFrame.Content;
                string sPage = "";
                // If the current page or its Tag is null, the exception is swallowed and sPage
                // stays empty, so no back navigation happens.
                try
                {
                    sPage = page.Tag.ToString();
                }
                catch
                {

                }
                // Goes back only when the tag shows this download page is on screen; otherwise it
                // would pop whatever page the user is now on.
                if (sPage == "資料下載")
                {
                    this.NavigationService.GoBack();
                }
                // The message box appears whether or not the back navigation ran, so the error is
                // reported even after the user has left this page.
                MessageBox.Show(string.Format("{0} )", errorMessage), "更新錯誤訊息", MessageBoxButton.OK);
                return;
            }


            // Normal exit, reached once every list has been handled. For example, with
            // totalUpdateCount 7 it is reached after the seventh successful handler sets
            // updateIndex to 7.
            if (updateIndex >= totalUpdateCount)
            {
                Settings.isUpdating.Value = "No";

                var phoneApp = Application.Current as App;
                PhoneApplicationPage page = (PhoneApplicationPage)phoneApp.RootFrame.Content;
                string sPage = "";
                try
                {
                    sPage = page.Tag.ToString();
                }
                catch
                {

                }
                if (sPage == "資料下載")
                {
                    // The completion toast is shown on both branches. Only the branch where this
                    // page is on screen also navigates back.
                    ClassMainData.toastMessage("通知訊息", "已經更新完成");
                    this.NavigationService.GoBack();

                }
                else
                {
                    ClassMainData.toastMessage("通知訊息", "已經更新完成");
                }
                
                return;
            }

            string updateItem = "";

            // At this point updateIndex is less than totalUpdateCount. The read is in range only
            // while totalUpdateCount does not exceed updateItems.Count.
            updateItem=updateItems[updateIndex].ToString();

            
            // Resets the per-item bar and the log text before the next request, so its upload
            // progress starts from zero.
            this.progressItem.Value = 0;
            this.logDetail.Text = "";
            // Each case starts an asynchronous request and returns at once. The request's
            // completion handler calls this method again, which moves the chain to the next item
            // or stops it.
            switch (updateItem)
            {
                case "UserProfile":
                    //更新使用者帳戶清單
                    getUserProfile();
                    break;
                case "UserAccounts":
                    //更新帳戶清單
                    getUserAccounts();
                    break;
                case "UserDairys":
                    //更新使用者日記清單
                    getUserDairys();
                    break;
                case "UserItemsMain":
                    //更新使用者主科目清單
                    getUserItemsMain();
                    break;
                case "UserItemsSub":
                    //更新使用者次科目清單
                    getUserItemsSub();
                    break;
                case "UserCurrency":
                    //更新幣別清單
                    getUserCurrency();
                    break;
                case "UserLoc":
                    //更新使用者地點清單
                    getUserLoc();
                    break;
                default:
                    break;
            }
        }


        /// <summary>
        /// 取得使用者帳戶清單
        /// </summary>
        
        private void getUserProfile()
        {
            //下載資料
            this.logDetail.Text = "準備更新 使用者帳戶清單";
            // Each request gets a new WebClient, so the handlers attached below belong only to
            // this request. Handlers attached to earlier clients stay on those discarded
            // instances. GC.Collect forces a collection after the old reference is dropped.
            webClient = null;
            GC.Collect();
            webClient = new WebClient();

            //組成檔名
            string urlImage = "";
            Random r = new Random();
            string fileName = "WP7_" + r.Next(99999999).ToString() + ".vulcan";
            // The same boundary must appear in the Content-Type header set below, or the server
            // cannot split the body into its parts.
            string imgBoundary = "---------------------------7d935033608e2";

            // Builds the form body as parts separated by the boundary. Each part is "--boundary",
            // a Content-Disposition line naming the field, a blank line, then the value. The
            // fields are username, password and api_key, in that order.
            StringBuilder objApiSubmitParameters = new StringBuilder();
            objApiSubmitParameters.AppendFormat("--{0}\r\n", imgBoundary);
            objApiSubmitParameters.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n", "username");
            objApiSubmitParameters.AppendFormat("{0}\r\n", Settings.loginAccount.Value);
            objApiSubmitParameters.AppendFormat("--{0}\r\n", imgBoundary);

            objApiSubmitParameters.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "password", Settings.loginPassword.Value);
            objApiSubmitParameters.AppendFormat("--{0}\r\n", imgBoundary);

            objApiSubmitParameters.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "api_key", ClassMainData.api_key);
            objApiSubmitParameters.AppendFormat("--{0}\r\n", imgBoundary);

            urlImage = objApiSubmitParameters.ToString();



            // The length is counted in UTF-8 bytes rather than characters. For example, an account
            // name with one three-byte character adds 3 to the length, not 1.
            webClient.Headers[HttpRequestHeader.ContentLength] = Encoding.UTF8.GetByteCount(urlImage).ToString();
            webClient.Headers[HttpRequestHeader.ContentType] = "multipart/form-data; boundary=" + imgBoundary;

            // The endpoint comes from ClassMainData; each get method points to a different
            // endpoint property.
            UriBuilder uria = new UriBuilder(ClassMainData.sysAPIUrlgetUserProfile);
            // Both handlers are attached before the upload starts. The completion handler is the
            // only thing that moves the chain forward after this request.
            webClient.UploadProgressChanged += new UploadProgressChangedEventHandler(UploadStringProgressChanged);
            webClient.UploadStringCompleted += new UploadStringCompletedEventHandler(getUserProfile_UploadStringComplete);
            webClient.UploadStringAsync(uria.Uri, "POST", urlImage);


        }



        
        /// <summary>
        /// 取得帳戶清單
        /// </summary>

        private void getUserAccounts()
        {
            //下載資料
            this.logDetail.Text = "準備更新 帳戶清單";
            // Same request shape as getUserProfile, sent to the accounts endpoint, with the
            // accounts completion handler attached.
            webClient = null;
            GC.Collect();
            webClient = new WebClient();

            //組成檔名
            string urlImage = "";
            Random r = new Random();
            string fileName = "WP7_" + r.Next(99999999).ToString() + ".vulcan";
            string imgBoundary = "---------------------------7d935033608e2";

            StringBuilder objApiSubmitParameters = new StringBuilder();
            objApiSubmitParameters.AppendFormat("--{0}\r\n", imgBoundary);
            objApiSubmitParameters.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n", "username");
            objApiSubmitParameters.AppendFormat("{0}\r\n", Settings.loginAccount.Value);
            objApiSubmitParameters.AppendFormat("--{0}\r\n", imgBoundary);

            objApiSubmitParameters.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "password", Settings.loginPassword.Value);
            objApiSubmitParameters.AppendFormat("--{0}\r\n", imgBoundary);

            objApiSubmitParameters.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "api_key", ClassMainData.api_key);
            objApiSubmitParameters.AppendFormat("--{0}\r\n", imgBoundary);

            urlImage = objApiSubmitParameters.ToString();



            webClient.Headers[HttpRequestHeader.ContentLength] = Encoding.UTF8.GetByteCount(urlImage).ToString();
            webClient.Headers[HttpRequestHeader.ContentType] = "multipart/form-data; boundary=" + imgBoundary;

            UriBuilder uria = new UriBuilder(ClassMainData.sysAPIUrlgetUserAccounts);
            webClient.UploadProgressChanged += new UploadProgressChangedEventHandler(UploadStringProgressChanged);
            // The accounts handler, like the others, calls processingUpdteTask itself, so the next
            // list is requested only after this reply has been handled.
            webClient.UploadStringCompleted += new UploadStringCompletedEventHandler(getUserAccounts_UploadStringComplete);
            webClient.UploadStringAsync(uria.Uri, "POST", urlImage);


        }

        /// <summary>
        /// 取得幣別清單
        /// </summary>

        private void getUserCurrency()
        {
            //下載資料
            this.logDetail.Text = "準備更新 幣別清單";
            // Same request shape as getUserProfile, sent to the currency endpoint.
            webClient = null;
            GC.Collect();
            webClient = new WebClient();

            //組成檔名
            string urlImage = "";
            Random r = new Random();
            string fileName = "WP7_" + r.Next(99999999).ToString() + ".vulcan";
            string imgBoundary = "---------------------------7d935033608e2";

            StringBuilder objApiSubmitParameters = new StringBuilder();
            objApiSubmitParameters.AppendFormat("--{0}\r\n", imgBoundary);
            objApiSubmitParameters.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n", "username");
            objApiSubmitParameters.AppendFormat("{0}\r\n", Settings.loginAccount.Value);
            objApiSubmitParameters.AppendFormat("--{0}\r\n", imgBoundary);

            objApiSubmitParameters.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "password", Settings.loginPassword.Value);
            objApiSubmitParameters.AppendFormat("--{0}\r\n", imgBoundary);

            objApiSubmitParameters.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "api_key", ClassMainData.api_key);
            objApiSubmitParameters.AppendFormat("--{0}\r\n", imgBoundary);

            urlImage = objApiSubmitParameters.ToString();



            webClient.Headers[HttpRequestHeader.ContentLength] = Encoding.UTF8.GetByteCount(urlImage).ToString();
            webClient.Headers[HttpRequestHeader.ContentType] = "multipart/form-data; boundary=" + imgBoundary;

            UriBuilder uria = new UriBuilder(ClassMainData.sysAPIUrlgetUserCurrency);
            webClient.UploadProgressChanged += new UploadProgressChangedEventHandler(UploadStringProgressChanged);
            webClient.UploadStringCompleted += new UploadStringCompletedEventHandler(getUserCurrency_UploadStringComplete);
            webClient.UploadStringAsync(uria.Uri, "POST", urlImage);


        }


        /// <summary>
        /// 取得使用者地點清單
        /// </summary>

        private void getUserLoc()
        {
            //下載資料
            this.logDetail.Text = "準備更新 使用者地點清單";
            // Same request shape as getUserProfile, sent to the locations endpoint, with
            // getUserLocs_UploadStringComplete as the completion handler.
            webClient = null;
            GC.Collect();
            webClient = new WebClient();

            //組成檔名
            string urlImage = "";
            Random r = new Random();
            string fileName = "WP7_" + r.Next(99999999).ToString() + ".vulcan";
            string imgBoundary = "---------------------------7d935033608e2";

            StringBuilder objApiSubmitParameters = new StringBuilder();
            objApiSubmitParameters.AppendFormat("--{0}\r\n", imgBoundary);
            objApiSubmitParameters.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n", "username");
            objApiSubmitParameters.AppendFormat("{0}\r\n", Settings.loginAccount.Value);
            objApiSubmitParameters.AppendFormat("--{0}\r\n", imgBoundary);

            objApiSubmitParameters.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "password", Settings.loginPassword.Value);
            objApiSubmitParameters.AppendFormat("--{0}\r\n", imgBoundary);

            objApiSubmitParameters.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "api_key", ClassMainData.api_key);
            objApiSubmitParameters.AppendFormat("--{0}\r\n", imgBoundary);

            urlImage = objApiSubmitParameters.ToString();



            webClient.Headers[HttpRequestHeader.ContentLength] = Encoding.UTF8.GetByteCount(urlImage).ToString();
            webClient.Headers[HttpRequestHeader.ContentType] = "multipart/form-data; boundary=" + imgBoundary;

            UriBuilder uria = new UriBuilder(ClassMainData.sysAPIUrlgetUserLocs);
            webClient.UploadProgressChanged += new UploadProgressChangedEventHandler(UploadStringProgressChanged);
            webClient.UploadStringCompleted += new UploadStringCompletedEventHandler(getUserLocs_UploadStringComplete);
            webClient.UploadStringAsync(uria.Uri, "POST", urlImage);


        }


        /// <summary>
        /// 取得使用者日記清單
        /// </summary>

        private void getUserDairys()
        {
            //下載資料
            this.logDetail.Text = "準備更新 使用者日記清單";
            // Same request shape as getUserProfile, sent to the diaries endpoint.
            webClient = null;
            GC.Collect();
            webClient = new WebClient();

            //組成檔名
            string urlImage = "";
            Random r = new Random();
            string fileName = "WP7_" + r.Next(99999999).ToString() + ".vulcan";
            string imgBoundary = "---------------------------7d935033608e2";

            StringBuilder objApiSubmitParameters = new StringBuilder();
            objApiSubmitParameters.AppendFormat("--{0}\r\n", imgBoundary);
            objApiSubmitParameters.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n", "username");
            objApiSubmitParameters.AppendFormat("{0}\r\n", Settings.loginAccount.Value);
            objApiSubmitParameters.AppendFormat("--{0}\r\n", imgBoundary);

            objApiSubmitParameters.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "password", Settings.loginPassword.Value);
            objApiSubmitParameters.AppendFormat("--{0}\r\n", imgBoundary);

            objApiSubmitParameters.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "api_key", ClassMainData.api_key);
            objApiSubmitParameters.AppendFormat("--{0}\r\n", imgBoundary);

            urlImage = objApiSubmitParameters.ToString();



            webClient.Headers[HttpRequestHeader.ContentLength] = Encoding.UTF8.GetByteCount(urlImage).ToString();
            webClient.Headers[HttpRequestHeader.ContentType] = "multipart/form-data; boundary=" + imgBoundary;

            UriBuilder uria = new UriBuilder(ClassMainData.sysAPIUrlgetUserDiarys);
            webClient.UploadProgressChanged += new UploadProgressChangedEventHandler(UploadStringProgressChanged);
            webClient.UploadStringCompleted += new UploadStringCompletedEventHandler(getUserDairys_UploadStringComplete);
            webClient.UploadStringAsync(uria.Uri, "POST", urlImage);


        }


        /// <summary>
        /// 更新使用者主科目清單
        /// </summary>

        private void getUserItemsMain()
        {
            //下載資料
            this.logDetail.Text = "準備更新 使用者主科目清單";
            // Same request shape as getUserProfile, plus a searchLevel field.
            webClient = null;
            GC.Collect();
            webClient = new WebClient();

            //組成檔名
            string urlImage = "";
            Random r = new Random();
            string fileName = "WP7_" + r.Next(99999999).ToString() + ".vulcan";
            string imgBoundary = "---------------------------7d935033608e2";

            StringBuilder objApiSubmitParameters = new StringBuilder();
            objApiSubmitParameters.AppendFormat("--{0}\r\n", imgBoundary);
            objApiSubmitParameters.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n", "username");
            objApiSubmitParameters.AppendFormat("{0}\r\n", Settings.loginAccount.Value);
            objApiSubmitParameters.AppendFormat("--{0}\r\n", imgBoundary);

            objApiSubmitParameters.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "password", Settings.loginPassword.Value);
            objApiSubmitParameters.AppendFormat("--{0}\r\n", imgBoundary);

            // searchLevel 2 selects the main item list from the shared items endpoint.
            // getUserItemsSub posts the same endpoint with level 3.
            objApiSubmitParameters.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "searchLevel", "2");
            objApiSubmitParameters.AppendFormat("--{0}\r\n", imgBoundary);

            objApiSubmitParameters.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "api_key", ClassMainData.api_key);
            objApiSubmitParameters.AppendFormat("--{0}\r\n", imgBoundary);

            urlImage = objApiSubmitParameters.ToString();



            webClient.Headers[HttpRequestHeader.ContentLength] = Encoding.UTF8.GetByteCount(urlImage).ToString();
            webClient.Headers[HttpRequestHeader.ContentType] = "multipart/form-data; boundary=" + imgBoundary;

            // The main and sub item requests use the same URL, so the searchLevel field is the
            // only thing that tells the server which list to return.
            UriBuilder uria = new UriBuilder(ClassMainData.sysAPIUrlgetUserItems);
            webClient.UploadProgressChanged += new UploadProgressChangedEventHandler(UploadStringProgressChanged);
            webClient.UploadStringCompleted += new UploadStringCompletedEventHandler(getUserItemsMain_UploadStringComplete);
            webClient.UploadStringAsync(uria.Uri, "POST", urlImage);


        }

        /// <summary>
        /// 更新使用者次科目清單
        /// </summary>

        private void getUserItemsSub()
        {
            //下載資料
            this.logDetail.Text = "準備更新 使用者次科目清單";
            // Same request shape as getUserItemsMain, but it asks for the sub item list.
            webClient = null;
            GC.Collect();
            webClient = new WebClient();

            //組成檔名
            string urlImage = "";
            Random r = new Random();
            string fileName = "WP7_" + r.Next(99999999).ToString() + ".vulcan";
            string imgBoundary = "---------------------------7d935033608e2";

            StringBuilder objApiSubmitParameters = new StringBuilder();
            objApiSubmitParameters.AppendFormat("--{0}\r\n", imgBoundary);
            objApiSubmitParameters.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n", "username");
            objApiSubmitParameters.AppendFormat("{0}\r\n", Settings.loginAccount.Value);
            objApiSubmitParameters.AppendFormat("--{0}\r\n", imgBoundary);

            objApiSubmitParameters.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "password", Settings.loginPassword.Value);
            objApiSubmitParameters.AppendFormat("--{0}\r\n", imgBoundary);

            // Level 3 here against level 2 in getUserItemsMain is the only difference between the
            // two request bodies.
            objApiSubmitParameters.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "searchLevel", "3");
            objApiSubmitParameters.AppendFormat("--{0}\r\n", imgBoundary);

            objApiSubmitParameters.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "api_key", ClassMainData.api_key);
            objApiSubmitParameters.AppendFormat("--{0}\r\n", imgBoundary);

            urlImage = objApiSubmitParameters.ToString();



            webClient.Headers[HttpRequestHeader.ContentLength] = Encoding.UTF8.GetByteCount(urlImage).ToString();
            webClient.Headers[HttpRequestHeader.ContentType] = "multipart/form-data; boundary=" + imgBoundary;

            UriBuilder uria = new UriBuilder(ClassMainData.sysAPIUrlgetUserItems);
            webClient.UploadProgressChanged += new UploadProgressChangedEventHandler(UploadStringProgressChanged);
            webClient.UploadStringCompleted += new UploadStringCompletedEventHandler(getUserItemsSub_UploadStringComplete);
            webClient.UploadStringAsync(uria.Uri, "POST", urlImage);


        }


        /// <summary>
        /// 上傳進度
        /// </summary>
        private void UploadStringProgressChanged(object sender, UploadProgressChangedEventArgs e)
        {
            try
            {

                // The guard compares the bar's current value with its maximum before setting it.
                // ProgressPercentage runs from 0 to 100 for the upload.
                if (this.progressItem.Value <= this.progressItem.Maximum)
                {
                    this.progressItem.Value = (double)e.ProgressPercentage;
                }

            }
            catch (Exception ex)
            {
                // An exception while updating the bar is shown in a message box and does not reach
                // the chain; the request goes on.
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// 下載進度
        /// </summary>
        private void DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            try
            {

                if (this.progressItem.Value <= this.progressItem.Maximum)
                {
                    this.progressItem.Value = (double)e.ProgressPercentage;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }


        /// <summary>
        /// 上傳使用者帳戶清單完成時
        /// </summary>
        private void getUserProfile_UploadStringComplete(object sender, UploadStringCompletedEventArgs e)
        {
            //讀取並初始化使用者帳戶清單
            oup.ReadDefinition();
            // The items are cleared before parsing. writeFile is called only after the reply
            // parses, so a failed request reaches no write.
            oup.jItems = null;

            try
            {

                // A failed request's e.Result throws a wrapper, so its WebException is thrown here:
                // network and HTTP failures land in the catch blocks below.
                if (e.Error != null) throw e.Error;

                // The profile reply is read as a single ClassUserProfileNode object. The other
                // handlers read arrays or a list.
                if (e.Result != null)
                {
                    MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(e.Result));
                    DataContractJsonSerializer objRespB = new DataContractJsonSerializer(typeof(ClassUserProfileNode));
                    ClassUserProfileNode listObjRespItems = (ClassUserProfileNode)objRespB.ReadObject(ms);

                    oup.jItems = listObjRespItems;
                    // The profile's currency is copied into the app settings before the profile is
                    // written out, so the default currency follows the server profile.
                    Settings.defaultCurrency.Value = oup.jItems.currency;
                    oup.writeFile();

                }

                // These three steps run only when nothing above has thrown, so a failed list
                // neither advances updateIndex nor fills the total bar.
                updateIndex++;
                this.progressTotal.Value += 1;
                this.progressItem.Value = 0;

            }
            catch (WebException we)
            {

                // A cancelled request sets isCancel but leaves errorMessage empty. The next
                // processingUpdteTask call therefore does not take the error exit.
                if (we.Status == WebExceptionStatus.RequestCanceled)
                {
                    MessageBox.Show("Looks like your request was interrupted by tombstoning");
                    isCancel = true;
                }
                else if (we.Response == null)
                {
                    // No response object means the server was never reached, so the message asks
                    // the user to check the phone's network connection.
                    errorMessage = string.Format("錯誤訊息:{0}", "請確認您的手機可以連上網路");
                    isCancel = true;
                }
                else
                {
                    // The server answered with an error status, so its body is read to find a
                    // message to show.
                    using (HttpWebResponse response = (HttpWebResponse)we.Response)
                    {
                        HttpStatusCode status = response.StatusCode;
                        using (Stream responseStream = response.GetResponseStream())
                        {
                            String json = new StreamReader(responseStream).ReadToEnd();
                            var wStr = "{\"error_text\":";
                            var eMessage = "";

                            // Only a body that begins exactly with the error_text key is parsed as
                            // ClassLoginError. For example, a body of {"error_text":"x"} yields a
                            // message ending in x, while any other body gets the generic network
                            // message.
                            if (json.IndexOf(wStr) == 0)//如果比對的編號為0則為開頭的文字
                            {
                                MemoryStream objErrorA = new MemoryStream(Encoding.UTF8.GetBytes(json));
                                DataContractJsonSerializer objErrorB = new DataContractJsonSerializer(typeof(ClassLoginError));
                                ClassLoginError listObjErrorItems = (ClassLoginError)objErrorB.ReadObject(objErrorA);
                                objErrorA.Close();

                                json = json.Replace(wStr, "");
                                json = json.Replace("}", "");


                                eMessage = string.Format("錯誤訊息:{0}", listObjErrorItems.error_text);
                            }
                            else
                            {
                                eMessage = string.Format("錯誤訊息:{0}", "請確認您的手機可以連上網路");
                            }

                            errorMessage = eMessage;

                            isCancel = true;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Any other exception, such as a reply that fails to deserialize, stops the chain
                // with a message that names the profile list.
                isCancel = true;
                errorMessage = string.Format("更新 使用者帳戶清單 發生錯誤，錯誤訊息:{0}", ex.Message.ToString());
            }

            // Called on success and on failure alike. The checks at the top of processingUpdteTask
            // then decide whether the chain advances, ends or retries.
            processingUpdteTask();

        }


        /// <summary>
        /// 上傳使用者幣別清單完成時
        /// </summary>
        private void getUserCurrency_UploadStringComplete(object sender, UploadStringCompletedEventArgs e)
        {
            //讀取並初始化使用者幣別清單
            ouc.ReadDefinition();
            ouc.jItems = null;

            try
            {

                // This handler has no e.Error check, so a failed request throws when e.Result is
                // read. The general catch then records that exception's message.
                if (e.Result != null)
                {
                    MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(e.Result));
                    // The currency reply is a JSON array, read into ClassUserCurrencyNode
                    // elements.
                    DataContractJsonSerializer objRespB = new DataContractJsonSerializer(typeof(ClassUserCurrencyNode[]));
                    ClassUserCurrencyNode[] listObjRespItems = (ClassUserCurrencyNode[])objRespB.ReadObject(ms);

                    ouc.jItems = listObjRespItems;
                    ouc.writeFile();

                }

                updateIndex++;
                this.progressTotal.Value += 1;
                this.progressItem.Value = 0;

            }
            catch (Exception ex)
            {
                isCancel = true;
                errorMessage = string.Format("更新 幣別清單 發生錯誤，錯誤訊息:{0}", ex.Message.ToString());
            }

            processingUpdteTask();

        }


        /// <summary>
        /// 上傳使用者地點清單完成時
        /// </summary>
        private void getUserLocs_UploadStringComplete(object sender, UploadStringCompletedEventArgs e)
        {
            ouc.ReadDefinition();
            ouc.jItems = null;

            try
            {

                if (e.Result != null)
                {

                    // The using block disposes the stream after the list is read and written.
                    using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(e.Result)))
                    {
                        DataContractJsonSerializer objRespB = new DataContractJsonSerializer(typeof(List<ClassUserLocNode>));
                        // The locations holder takes a List through its Items property, unlike the
                        // array-typed jItems of the other holders.
                        oul.Items = (List<ClassUserLocNode>)objRespB.ReadObject(ms);
                        oul.writeFile();
                    }

                }

                // Runs only when the read and writeFile above did not throw; a failure skips to
                // the catch without advancing.
                updateIndex++;
                this.progressTotal.Value += 1;
                this.progressItem.Value = 0;

            }
            catch (Exception ex)
            {
                isCancel = true;
                errorMessage = string.Format("更新 使用者地點清單 發生錯誤，錯誤訊息:{0}", ex.Message.ToString());
            }

            processingUpdteTask();

        }


        /// <summary>
        /// 上傳帳戶清單完成時
        /// </summary>
        private void getUserAccounts_UploadStringComplete(object sender, UploadStringCompletedEventArgs e)
        {
            //讀取並初始化帳戶清單
            oua.ReadDefinition();
            oua.jItems = null;

            try
            {

                // As in the other non-profile handlers, a failed request shows up here when
                // e.Result is read and is handled by the general catch.
                if (e.Result != null)
                {
                    MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(e.Result));
                    // The accounts reply is read as an array of ClassUserAccountNode.
                    DataContractJsonSerializer objRespB = new DataContractJsonSerializer(typeof(ClassUserAccountNode[]));
                    ClassUserAccountNode[] listObjRespItems = (ClassUserAccountNode[])objRespB.ReadObject(ms);

                    oua.jItems = listObjRespItems;
                    oua.writeFile();

                }

                updateIndex++;
                this.progressTotal.Value += 1;
                this.progressItem.Value = 0;

            }
            catch (Exception ex)
            {
                isCancel = true;
                errorMessage = string.Format("更新 帳戶清單 發生錯誤，錯誤訊息:{0}", ex.Message.ToString());
            }
            
            processingUpdteTask();

        }
        /// <summary>
        /// 上傳使用者日記清單完成時
        /// </summary>
        private void getUserDairys_UploadStringComplete(object sender, UploadStringCompletedEventArgs e)
        {
            //讀取並初始化使用者日記清單

            oud.ReadDefinition();
            oud.jItems = null;

            oua.ReadDefinition();
            oud.ReadDefinition();
            ouim.ReadDefinition();
            ouis.ReadDefinition();
            ouc.ReadDefinition();
            oul.ReadDefinition();


            try
            {

                if (e.Result != null)
                {
                    MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(e.Result));
                    // The diary reply is read as an array of ClassDiaryNode.
                    DataContractJsonSerializer objRespB = new DataContractJsonSerializer(typeof(ClassDiaryNode[]));
                    ClassDiaryNode[] listObjRespItems = (ClassDiaryNode[])objRespB.ReadObject(ms);

                    // The array replaces the diary holder's items and is written out before the
                    // index advances.
                    oud.jItems = listObjRespItems;
                    oud.writeFile();

                }

                updateIndex++;
                this.progressTotal.Value += 1;
                this.progressItem.Value = 0;

            }
            catch (Exception ex)
            {
                isCancel = true;
                errorMessage = string.Format("更新 使用者日記清單 發生錯誤，錯誤訊息:{0}", ex.Message.ToString());
            }
            
            processingUpdteTask();

        }

        /// <summary>
        /// 上傳使用者主科目清單完成時
        /// </summary>
        private void getUserItemsMain_UploadStringComplete(object sender, UploadStringCompletedEventArgs e)
        {
            //讀取並初始化使用者主科目清單

            ouim.ReadDefinition();
            ouim.jItems = null;


            try
            {

                if (e.Result != null)
                {
                    MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(e.Result));
                    // The main item reply is read as an array of ClassUserItemsMainNode.
                    DataContractJsonSerializer objRespB = new DataContractJsonSerializer(typeof(ClassUserItemsMainNode[]));
                    ClassUserItemsMainNode[] listObjRespItems = (ClassUserItemsMainNode[])objRespB.ReadObject(ms);

                    ouim.jItems = listObjRespItems;
                    ouim.writeFile();
                
                }

                // On success the total bar moves one step and the item bar resets for the sub item
                // request that follows.
                updateIndex++;
                this.progressTotal.Value += 1;
                this.progressItem.Value = 0;

            }
            catch (Exception ex)
            {
                isCancel = true;
                errorMessage = string.Format("更新 使用者主科目清單 發生錯誤，錯誤訊息:{0}", ex.Message.ToString());
            }

            processingUpdteTask();

        }

        /// <summary>
        /// 上傳使用者次科目清單完成時
        /// </summary>
        private void getUserItemsSub_UploadStringComplete(object sender, UploadStringCompletedEventArgs e)
        {
            //讀取並初始化使用者次科目清單
            ouis.ReadDefinition();
            ouis.jItems = null;

            try
            {

                if (e.Result != null)
                {
                    MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(e.Result));
                    // The sub item reply, fetched with searchLevel 3, is read as an array of
                    // ClassUserItemsSubNode.
                    DataContractJsonSerializer objRespB = new DataContractJsonSerializer(typeof(ClassUserItemsSubNode[]));
                    ClassUserItemsSubNode[] listObjRespItems = (ClassUserItemsSubNode[])objRespB.ReadObject(ms);

                    ouis.jItems = listObjRespItems;
                    ouis.writeFile();

                }

                updateIndex++;
                this.progressTotal.Value += 1;
                this.progressItem.Value = 0;

            }
            catch (Exception ex)
            {
                isCancel = true;
                errorMessage = string.Format("更新 使用者次科目清單 發生錯誤，錯誤訊息:{0}", ex.Message.ToString());
            }

            // Sub items are fourth of the seven names, so on success this call moves the chain on
            // to the diaries.
            processingUpdteTask();

        }

    }
}

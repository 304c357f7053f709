/*
 * Holds the app's shared constants (web API endpoints, site page addresses, keys) plus small
 * helpers used across pages. assWebAppKey wraps generateWebAppKey to build an auto-login address,
 * with the key as U and the target service as GO. generateWebAppKey reads the stored login account
 * and password from Settings and mixes them with a UTC+8 timestamp, a random seven-digit number
 * and the letters of a hash of that timestamp. It passes the result through RC4.EncryptIt and then
 * RC4.Encrypt, so those settings must be filled before it is called. cleanAllTempImageFiles
 * deletes UMPhoto files from isolated storage, toastMessage shows a popup, and UIThread moves
 * actions onto the UI dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Tasks;

using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Text;
using System.Net.NetworkInformation;

using Coding4Fun;

using System.IO.IsolatedStorage;
using System.Windows.Media.Imaging;
using System.Runtime.Serialization.Json;
using Microsoft.Phone;
using System.Windows.Threading;
using System.Device.Location;

namespace mibeRio.commonClass
{
    public class ClassMainData
    {
        public static Regex re_Return = new Regex(@"\r\n"); // 換行
        public static Regex re_n = new Regex(@"\n"); // 換行
        public static Regex re_s = new Regex(@"\s"); // 空白
        public static Regex re_tab = new Regex(@"\t"); // tab

        // 與 web 之同步機制需用的 key
        public static String EncoderKey = "YOUR_ENCODER_KEY";

        public static String api_key = "YOUR_API_KEY";
        // URL 中相關設定
        public static String sysAPIUrlgetUserAccounts = "http://www.pocketledger.example/api/getUserAccounts.php";
        /// <summary>
        /// Every endpoint is a fixed absolute address on the same host as miberioWebUrl; none is
        /// built from that root, so changing the host means editing each entry.
        /// </summary>
        public static String sysAPIUrlUserLogin = "http://www.pocketledger.example/api/UserLogin.php";
        public static String sysAPIUrlgetUserProfile = "http://www.pocketledger.example/api/getUserProfile.php";
        public static String sysAPIUrlgetUserItems = "http://www.pocketledger.example/api/getUserItems.php";
        public static String sysAPIUrlgetUserDiarys = "http://www.pocketledger.example/api/getUserDiarys.php";
        public static String sysAPIUrlgetUserBook = "http://www.pocketledger.example/api/getUserBook.php";
        public static String sysAPIUrlgetUserCurrency = "http://www.pocketledger.example/api/getUserCurrency.php";
        public static String sysAPIUrlgetUserLocs = "http://www.pocketledger.example/api/getUserLocs.php";

        public static String sysAPIUrlupdateUserLoc = "http://www.pocketledger.example/api/updateUserLoc.php";
        public static String sysAPIUrlgetSysLocs = "http://www.pocketledger.example/api/getSysLocs.php";
        public static String sysAPIUrlupdateSysLoc = "http://www.pocketledger.example/api/updateSysLoc.php";
        public static String sysAPIUrlupdateUserDiarys = "http://www.pocketledger.example/api/updateUserDiary.php";
        public static String sysAPIUrlupdateUserItems = "http://www.pocketledger.example/api/updateUserItem.php";
        public static String sysAPIUrlupdateUserProfile = "http://www.pocketledger.example/api/updateUserProfile.php";
        public static String sysAPIUrlupdateUserAccount = "http://www.pocketledger.example/api/updateUserAccount.php";
        public static String sysAPIUrlupdateUserBook = "http://www.pocketledger.example/api/updateUserBook.php";

        public static String sysAPIUrluploadImg = "http://www.pocketledger.example/api/uploadImg.php";

        // API 相關變數
        public static String sysAPIAcc = "YOUR_API_ACCOUNT";
        public static String releaseDate = "2012.01.03";
        // 會員相關網頁
        public static String miberioWebRegistrationUrl = "http://www.pocketledger.example/mobile/register.php";
        public static String miberioWebHowtoUrl = "http://www.pocketledger.example/mobile/guide.php";
        public static String miberioWebForgetPassword = "http://www.pocketledger.example/mobile/getpassword.php";

        // 網站主網址
        public static String miberioWebUrl = "http://www.pocketledger.example";
        // 服務條款
        public static String miberioServiceTermWebUrl = "http://www.pocketledger.example/mobile/service.php";
        // 使用報告
        public static String miberioReportWebUrl = "http://www.pocketledger.example/mobile/report.php";
        // 意見回應
        public static String miberioResponseWebUrl = "http://www.pocketledger.example/mobile/response.php";
        // 推薦工具
        public static String miberioToolsWebUrl = "http://www.pocketledger.example/mobile/tools.php";
        // 給系統管理員的消息
        public static String miberioNotifyWebUrl = "http://www.pocketledger.example/mobile/notify.php";
        // 隱私權
        public static String miberioPrivacyWebUrl = "http://www.pocketledger.example/mobile/privacy";
        // 會員條款
        public static String miberioMemberWebUrl = "http://www.pocketledger.example/mobile/members.php";
        // mibeRio VIP 特色
        public static String miberioGoVIPWebUrl = "http://www.pocketledger.example/mobile/govip.php";
        // 系統管理者的電郵
        public static String sysAdminEmail = "support@pocketledger.example";

        // 自動登入網址
        public static String miberioMainAutologin = "http://www.pocketledger.example/mobile/mAutoLogin.php";



        // VIP 狀態＝Yes 產生 WebAppKey
        public static string assWebAppKey(string serviceName)
        {
            string serviceurl = ClassMainData.miberioMainAutologin;
            string urlparm = generateWebAppKey();
            // Produces the auto-login address followed by ?U=<key>&GO=<serviceName>; about.xaml
            // passes "response", giving ...&GO=response. A new key is generated on every call, so
            // each link carries the current timestamp.
            serviceurl = string.Format("{0}?U={1}&GO={2}", serviceurl, urlparm, serviceName);
            return serviceurl;
        }

        // 產生最新的 WebAppKey
        public static string generateWebAppKey()
        {
            // 取得 UTC 時間並加上 8 個小時
            DateTime Now = DateTime.UtcNow;
            // Shifts UTC by a fixed eight hours instead of using the device's zone, so the
            // timestamp does not depend on the phone's time-zone setting; UTC 23:30 becomes 07:30
            // on the next day.
            Now = Now.AddHours(8);
            // EncoderKey is a public static field, so its value at the moment of the call decides
            // the outer encryption.
            string mEncoderKey = ClassMainData.EncoderKey;

            // 取得一般格式時間：yyyyMMddHHmmss
            string strNow = Now.ToString("yyyyMMddHHmmss");

            // 取亂數 7 位數！
            byte[] randomBytes = new byte[4];
            new RNGCryptoServiceProvider().GetBytes(randomBytes);
            // GetBytes fills four random bytes, which are read as a uint. Its remainder modulo
            // 8999999 lies in 0..8999998, so random lies in 1000000..9999998 and always has seven
            // digits; a uint of 9000000 gives remainder 1 and random 1000001.
            int random = 1000000 + (int)(BitConverter.ToUInt32(randomBytes, 0) % 8999999);
            // The same seven-digit string is appended to both the inner and the outer plaintext.
            string random_javascript = random.ToString();

            // The fourteen-digit timestamp written twice (28 characters) is the first argument of
            // the first RC4 call.
            string md52 = strNow + strNow;
            // 將時間字串作一次 MD5 ，再取出非數字的字元！
            string tempmd5 = "";
            tempmd5 = MD5Core.GetHashString(strNow);

            // Take only the characters that are not digits 0-9
            string md5_2 = "";
            for (int i = 0; i < tempmd5.Length; i++)
            {
                string chr = tempmd5.Substring(i, 1);
                // A character that sorts before "0" or after "9" is kept. For a hexadecimal hash
                // only the letters survive, so "3f9a0c" becomes "fac".
                if (String.Compare(chr, "0", true) < 0 || String.Compare(chr, "9", true) > 0)
                {
                    md5_2 = md5_2 + chr;
                }

            }

            // 組合帳號與密碼
            string key2_str = md5_2 + '\t' + Settings.loginAccount.Value + '\t' + Settings.loginPassword.Value + '\t' + random_javascript;

            // 第一次加密運算
            string key2 = RC4.EncryptIt(md52, key2_str, false, false);
            // 組合 time_buffer ＋ '\t'（一個 Tab 字元）＋ key2 ＋ '\t' ＋ random_buffer
            string time_str = strNow + "\t" + key2 + "\t" + random_javascript;

            // 第二次加密運算
            string key = "";
            // Outer pass over timestamp, tab, key2, tab, random, called with EncoderKey; its
            // result is the key that assWebAppKey places after U=.
            key = RC4.Encrypt(mEncoderKey, time_str, false);

            return key;
        }

        // 清除暫存圖片檔
        public static void cleanAllTempImageFiles()
        {
            // string.Format with no arguments just yields the prefix "UMPhoto".
            string defaultFileName = string.Format("UMPhoto");

            // GetFileNames with no pattern lists the files in the store's root only, so UMPhoto
            // files inside subfolders are not touched.
            using (IsolatedStorageFile MyIsolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // 取得已存檔案名稱的陣列
                String[] appfiles = MyIsolatedStorage.GetFileNames();
                if (appfiles.Length > 0)
                {
                    foreach (string appfile in appfiles)
                    {
                        // TrimStart drops any leading backslash, so names returned with or without
                        // one both match. IndexOf == 0 means the name begins with the prefix, and
                        // this check is case-sensitive.
                        if (appfile.TrimStart('\\').IndexOf(defaultFileName) == 0)  // 剔除檔名中以 UMPhoto 開頭的檔題
                        {
                            // Any exception from DeleteFile is swallowed, and the loop carries on
                            // with the next name.
                            try
                            {
                                MyIsolatedStorage.DeleteFile(appfile);
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }

           
        }


        /// <summary>
        /// Builds a Coding4Fun ToastPrompt and shows it at once, with the title and text stacked
        /// and wrapped at font size 25 beside the app icon. It creates a control, so call it on the
        /// UI thread; from background work, wrap the call in UIThread.Invoke.
        /// </summary>
        public static void toastMessage(string title,string Content)
        {
            var toast = new Coding4Fun.Phone.Controls.ToastPrompt();
                // 顯示資訊
                toast.Title = title;

                // The relative URI resolves the icon from the root of the app package.
                toast.ImageSource = new BitmapImage(new Uri("/ApplicationIcon.png", UriKind.Relative));
                toast.Message = Content;
                toast.TextOrientation = System.Windows.Controls.Orientation.Vertical;

                toast.TextWrapping = System.Windows.TextWrapping.Wrap;

            toast.FontSize = 25;
            
            toast.Show();
        
        }
            
    }

    // 避免畫面執行緒與作業執行緒交錯時出現「物件由其他執行緒擁有。」的錯誤訊息，這是一定要的模組
    public static class UIThread
    {
        /// <summary>
        /// Captured once by the static constructor, before the first Invoke, from the running
        /// deployment.
        /// </summary>
        private static readonly Dispatcher Dispatcher;

        static UIThread()
        {
            Dispatcher = Deployment.Current.Dispatcher;
        }

        public static void Invoke(Action action)
        {
            // On the UI thread the action runs immediately and finishes before Invoke returns.
            // From any other thread it is queued with BeginInvoke and Invoke returns without
            // waiting, so callers cannot rely on its effects right after the call.
            if (Dispatcher.CheckAccess())
                action.Invoke();
            else
                Dispatcher.BeginInvoke(action);
        }
    }

    
}

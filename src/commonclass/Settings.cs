/*
 * Gathers the app-wide settings as static readonly Setting<T> fields, each built with a key name
 * and a default value, so pages share state through Value. Pages pass data to each other this way:
 * openURL is set before webViewForm opens, Latitude and Longitude feed mapView, lastLocOP is set
 * before the UserLocs page opens, and loginAccount and loginPassword feed generateWebAppKey.
 * resetSettings gives every setting the same value as its declared default, with new instances for
 * the class-typed ones. Because the fields are readonly, only their Value changes and the Setting
 * objects themselves are never replaced.
 */
using System;
using System.Windows.Controls;
using Microsoft.Phone.Tasks;

using System.Security.Cryptography;
using System.Net.NetworkInformation;

using Coding4Fun;

using System.IO.IsolatedStorage;
using System.Runtime.Serialization.Json;
using Microsoft.Phone;
using mibeRio.commonclass;
using System.Device.Location;



using System.Windows;
using System.Windows.Threading;
namespace mibeRio.commonClass
{
    public static class Settings
    {
        /// <summary>
        /// Covers every field declared below; a setting added later must also be reset here, or it
        /// keeps its old value after a reset.
        /// </summary>
        public static void resetSettings()
        {
            mainMenuTask.Value = "";
            firstTimeUse.Value = "";
            isUpdating.Value = ""; 
            
            // With these emptied, any later generateWebAppKey call packs empty account and
            // password fields into the key.
            loginAccount.Value = "";
            loginPassword.Value = "";
            
            needExit.Value = false;
            // Empty here, whereas ClassUserProfile.loginReset writes "No"; code comparing against
            // either string sees these as different states.
            VIPaccount.Value = "";
            initInterface.Value = "Yes"; //=== 使用會員帳號！
            defaultInterface.Value = "full";
            defaultLanguage.Value = "cht";
            usingGPS.Value = "No";
            checkUpload.Value = "Yes";
            // The only setting reset to null, so its readers must handle a missing node.
            userItemsMainNode.Value = null;
            appSynDate.Value = "";
            appUploadUse.Value = "";
            appUploadDate.Value = "";
            // The count of uploadable records goes back to zero.
            appUploadNums.Value = 0;
            openURL.Value = "";
            // Empty is the third isLogin state, distinct from the "No" written by loginReset.
            isLogin.Value = "";
            defaultCurrency.Value = "";
            // mapView parses Latitude and Longitude with Double.Parse, so both must hold numeric
            // text before that page opens; the empty reset value would make its constructor throw.
            Latitude.Value = "";
            Longitude.Value = "";
            // New instances, so no object from before the reset stays reachable through these
            // settings.
            userBookNode.Value = new ClassUserBookNode();  
            userBookNode_Expense.Value = new ClassUserBookNode();  
            userBookNode_Income.Value = new ClassUserBookNode();
            userBookNode_Transfer.Value = new ClassUserBookNode();
            keepRecordColumn.Value = new ClassKeepRecord();
            simpleMode.Value = true;
            accountRecordMode.Value = "N";
            accountRecordSource.Value = "L";
            refreshQueryCondition.Value = false;
            queryCondition.Value = new ClassQueryCondition();
            updateNode.Value = new ItemViewModel();
            // "0" opens the common-locations list directly; mibeRioSetting also sets this just
            // before navigating to UserLocs.
            lastLocOP.Value = "0";
            updateUserAccount.Value = new mibeRio.commonclass.updateUserAccount();
        }

        public static void resetUserBookNode()
        {
        }


        #region Top level key/value pair for Settings
        // 是否由主選單進入某功能
        public static readonly Setting<String> mainMenuTask = new Setting<String>("mainMenuTask", "");
        // 是否第一次開啟本系統
        public static readonly Setting<String> firstTimeUse = new Setting<String>("firstTimeUse", "");
        // 是否正在更新資料中
        public static readonly Setting<String> isUpdating = new Setting<String>("isUpdating", "");
        // 登入帳號
        public static readonly Setting<String> loginAccount = new Setting<String>("loginAccount", "");
        // 登入密碼
        public static readonly Setting<String> loginPassword = new Setting<String>("loginPassword", "");
        // 可以關閉程式
        public static readonly Setting<bool> needExit = new Setting<bool>("needExit", false);

        // 是否為 VIP 會員
        public static readonly Setting<String> VIPaccount = new Setting<String>("VIPaccount", "");

        //=== 是否需要解決路徑針對會員的變數命名
        // 使用會員帳號
        public static readonly Setting<String> initInterface = new Setting<String>("initInterface", "Yes");
        // 預設使用界面版本
        public static readonly Setting<String> defaultInterface = new Setting<String>("defaultInterface", "full");
        // 預設輸出顯示語言
        public static readonly Setting<String> defaultLanguage = new Setting<String>("defaultLanguage", "cht");

        // 是否使用定位功能
        public static readonly Setting<String> usingGPS = new Setting<String>("usingGPS", "No");
        // 啟動時是否檢查有資料可以上傳
        public static readonly Setting<String> checkUpload = new Setting<String>("checkUpload", "Yes");
        // 科目目錄主相關檔案
        public static readonly Setting<ClassUserItemsMainNode> userItemsMainNode = new Setting<ClassUserItemsMainNode>("userItemsMainNode", null);
        // app 最近一次下載日期
        public static readonly Setting<String> appSynDate = new Setting<String>("appSynDate", "");
        // App 最近一次上傳日期，要週日才做上傳！
        // appUploadUse 表示開啟程式時是否要檢查，appUploadNums 表示可以上傳的筆數，會改成等到檢查後才由認證啟動！
        public static readonly Setting<String> appUploadUse = new Setting<String>("appUploadUse", "");
        public static readonly Setting<String> appUploadDate = new Setting<String>("appUploadDate", "");
        public static readonly Setting<int> appUploadNums = new Setting<int>("appUploadNums", 0);

        // mibeRio 網站的資料
        public static readonly Setting<String> openURL = new Setting<String>("openURL", "");

        // 登入後立即利用登入帳號釐清 VIP 狀態
        // isLogin : 1. "Yes" 2."No" 3. ""，什麼也不是表示還不知是否要在登入網頁後轉換成功還是失敗
        public static readonly Setting<String> isLogin = new Setting<String>("isLogin", "");

        // 預設幣別
        public static readonly Setting<String> defaultCurrency = new Setting<String>("defaultCurrency", "");
        // 經緯度
        public static readonly Setting<String> Latitude = new Setting<String>("Latitude", "");
        public static readonly Setting<String> Longitude = new Setting<String>("Longitude", "");

        // 交易 會計主、借貸科目及事件日記等連上系統的路徑
        public static readonly Setting<ClassUserBookNode> userBookNode = new Setting<ClassUserBookNode>("userBookNode", new ClassUserBookNode());
        // 支出
        public static readonly Setting<ClassUserBookNode> userBookNode_Expense = new Setting<ClassUserBookNode>("userBookNode_Expense", new ClassUserBookNode());
        // 收支
        public static readonly Setting<ClassUserBookNode> userBookNode_Income = new Setting<ClassUserBookNode>("userBookNode_Income", new ClassUserBookNode());
        // 轉帳
        public static readonly Setting<ClassUserBookNode> userBookNode_Transfer = new Setting<ClassUserBookNode>("userBookNode_Transfer", new ClassUserBookNode());

        // 交易時記憶欄位內容
        public static readonly Setting<ClassKeepRecord> keepRecordColumn = new Setting<ClassKeepRecord>("keepRecordColumn", new ClassKeepRecord());

        // 簡易界面
        public static readonly Setting<bool> simpleMode = new Setting<bool>("simpleMode", true);


        // 一般帳本登記模式，以系統帳號登記：Normal，「U」：以系統帳號登記，「L」：以本機帳號登記
        public static readonly Setting<String> accountRecordMode = new Setting<String>("accountRecordMode", "N");
        // 記錄來源判別："Online"：必須上網登記、"Local"：本機登記(必須上網同步)
        public static readonly Setting<String> accountRecordSource = new Setting<String>("accountRecordSource", "L");
        // 指定存取檔內容，需重整檢視
        public static readonly Setting<bool> refreshQueryCondition = new Setting<bool>("refreshQueryCondition", false);

        // 事件日記查詢條件選項
        public static readonly Setting<ClassQueryCondition> queryCondition = new Setting<ClassQueryCondition>("queryCondition", new ClassQueryCondition());

        // 系統位置清單更新的請求參數(缺少 cityItem )
        public static readonly Setting<ItemViewModel> updateNode = new Setting<ItemViewModel>("updateNode", new ItemViewModel());

        // 紀錄每次進入常用地點時，究竟是修改哪一個常用地點？，當自動定位抓到新的資料時會啟動修改功能，想要避免相互衝突
        // 以此設定進入常用地點時是由哪一個步驟執行 cityItem，若對錯了服務將發生執行錯誤！
        // lastLocOP =0 : 直接進入常用地點清單, =1 : 進入管理界面
        // =2 (由遠端程序回傳成功的新增資料，直接啟用設新增或修改定，並返回清單界面)，=3 該修改遠方資料表（刪除或修改資料）
        // 修正＝1的功能：因為在更新常用地點後將指定 "修改" ，但使用者的本意進入此模式其實只想做 "新增－＞修改" 的流程而己
        // 目前新增的 lastLocOP=0 , 修改的 lastLocOP=1 

        // lastLocOP=2,3 會和修改動作相衝，下次真的要修改時，頻幕就直接跳到管理界面
        public static readonly Setting<String> lastLocOP = new Setting<String>("lastLocOP", "0"); 


        // 會員帳戶發佈給網站的請求參數
        public static readonly Setting<mibeRio.commonclass.updateUserAccount> updateUserAccount = new Setting<mibeRio.commonclass.updateUserAccount>("updateUserAccount", new mibeRio.commonclass.updateUserAccount());

        #endregion 

    }

}

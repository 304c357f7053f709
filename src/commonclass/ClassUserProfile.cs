/*
 * Stores the signed-in member's profile as one ClassUserProfileNode, serialized to JSON in the
 * isolated-storage file userprofile.txt at the store root. ReadDefinition loads the file into
 * jItems and writeFile saves jItems back, so callers read jItems only after ReadDefinition and set
 * it before writeFile. loginReset clears the stored credentials and login flags in Settings;
 * logout does that and then rewrites the profile file. ClassLoginError is the JSON shape of a
 * login error, carrying error_text and error_id.
 */
using System.IO.IsolatedStorage;

using System.Linq;
using System.Text;

using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.IO;


namespace mibeRio.commonClass
{
    // 「會員基本資訊」資料結構
    public class ClassUserProfile
    {
        /// <summary>
        /// Null until ReadDefinition succeeds, and left null when the file is missing or its JSON
        /// fails to parse.
        /// </summary>
        public ClassUserProfileNode jItems;

        /// <summary>
        /// Relative name; both file methods put a backslash in front of it to address the store
        /// root.
        /// </summary>
        public string DataFilename = "userprofile.txt";


        // Constructor
        public ClassUserProfile()
        {

        }


        // Destructor
        ~ClassUserProfile()
        {
            // Runs on the finalizer thread when this instance is collected, and touches only this
            // instance's field.
            CleanData();
        }

        public void CleanData()
        {
            // Once cleared, both file methods would build the path "\\" alone instead of the
            // profile file name.
            DataFilename = "";
        }


        // 取出指定存取檔內容
        public int ReadDefinition()
        {
            string jsonString = "";
            string filename = "\\" + DataFilename;
            // Cleared first, so a missing file or a parse failure leaves null rather than a
            // previous profile.
            jItems = null;
            using (IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (isf.FileExists(filename))
                {
                    using (IsolatedStorageFileStream isfs = isf.OpenFile(filename, FileMode.Open))
                    {
                        using (StreamReader sr = new StreamReader(isfs))
                        {
                            // read data from source
                            jsonString = sr.ReadToEnd();
                        }

                        // The text read by StreamReader is encoded again as UTF-8 because the
                        // serializer reads bytes.
                        MemoryStream jsonMemoryStream = new MemoryStream(Encoding.UTF8.GetBytes(jsonString));
                        DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(typeof(ClassUserProfileNode));
                        // Malformed JSON makes ReadObject throw out of this method, and jItems
                        // then stays null.
                        jItems = (ClassUserProfileNode)jsonSerializer.ReadObject(jsonMemoryStream);
                        jsonMemoryStream.Close();
                    }
                }
                else
                {
                    // Both branches return 0, so callers test jItems for null rather than the
                    // result.
                    return 0;
                }
            }
            return 0;
        }

        // 寫入指定存取檔內容
        public bool writeFile()
        {           
            string filename = "\\" + DataFilename;

            DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(typeof(ClassUserProfileNode));
            MemoryStream jsonMemoryStream = new MemoryStream();
            // Serializes whatever jItems holds at the moment of the call, including changes made
            // after ReadDefinition.
            jsonSerializer.WriteObject(jsonMemoryStream, jItems);
            byte[] jsonBuffer = jsonMemoryStream.ToArray();
            jsonMemoryStream.Close();
          
            // 取得 json string 格式！
            string jsonString = Encoding.UTF8.GetString(jsonBuffer, 0, jsonBuffer.Length);
            
            using (IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // FileMode.Create overwrites any existing file, so the whole profile is replaced
                // on each save.
                using (IsolatedStorageFileStream isfs = new IsolatedStorageFileStream(filename, System.IO.FileMode.Create, isf))
                {
                    using (StreamWriter sr = new StreamWriter(isfs))
                    {
                        // write data into target
                        sr.Write(jsonString);
                    }
                }
            }
            // Returns true whenever it completes; storage or serialization errors propagate as
            // exceptions instead of returning false.
            return true;
        }

        public void loginSuccess()
        {
            
        }
        // Login 函式失敗時由外部函式執行
        public void loginReset()
        {
            // Clears the values that generateWebAppKey reads, so later keys carry empty
            // credentials.
            Settings.loginAccount.Value = "";
            Settings.loginPassword.Value = "";
            // Sets "No" here, while Settings.resetSettings leaves VIPaccount and isLogin empty;
            // these are different strings.
            Settings.VIPaccount.Value = "No";
            Settings.isLogin.Value = "No";
            App.appLogin = "No"; 
        }

        // 會員登出清除登入時的兩個訊息
        public void logout()
        {
            loginReset();
            // loginReset changes only Settings, so the file is rewritten from jItems as it
            // currently stands.
            writeFile();
        }

    }

  
    // 會員基本資訊資料結構節點
    [DataContract]
    public class ClassUserProfileNode
    {
        /*
            uid 會員ID
            nickname 會員暱稱
            sex 會員性別
            lifestyle 生活型態
            starsign 星座
            currency 幣別
            grade 會員會籍
        */

        [DataMember(Name = "uid")]
        public  string uid { get; set; }

        /// <summary>
        /// Members without a Name use the property name as the JSON key, so renaming a property
        /// changes the key expected in the JSON.
        /// </summary>
        [DataMember]
        public string nickname { get; set; }

        [DataMember]
        public  string sex { get; set; }

        [DataMember]
        public  string lifestyle { get; set; }

        [DataMember]
        public string lifestyle_string { get; set; }

        [DataMember]
        public  string starsign { get; set; }

        [DataMember]
        public string starsign_string { get; set; }

        [DataMember]
        public  string currency { get; set; }

        /// <summary>
        /// mibeRioSetting hides its 常用地點 entry when this equals "E".
        /// </summary>
        [DataMember]
        public string grade { get; set; }

    } // End of ClassUserProfileNode


    // 呼叫遠端回傳的登入錯誤資訊資料結構
    [DataContract]
    public class ClassLoginError
    {
        /// <summary>
        /// The JSON keys must be exactly error_text and error_id to fill these properties.
        /// </summary>
        [DataMember]
        public string error_text { get; set; }

        [DataMember]
        public string error_id { get; set; }

    } // End of ClassLoginError
}

/*
 * Holds an array of ClassUserItemsMainNode records, loaded from and saved to a JSON file in
 * isolated storage, and translates between a node's ztypename and its uid. ReadDefinition must run
 * before findID or findName, because both enumerate jItems, which stays null until a file has been
 * read. writeFile serializes the whole array back, replacing the file.
 * ClassUserItemsMainNodeSetting repeats the node's members as plain string fields.
 */
using System;
using System.IO.IsolatedStorage;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.ServiceModel.Web;
using System.Runtime.Serialization;
using System.Windows;
using System.Text;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace mibeRio.commonClass
{
    #region UserItemsMain
    /**---------------------------------UserItemsMain----------------------------------**/
    public class ClassUserItemsMain
    {
        /// <summary>
        /// Set to null at the start of every ReadDefinition and filled only when the file exists;
        /// while it is null, findID and findName throw when they enumerate it.
        /// </summary>
        public ClassUserItemsMainNode[] jItems;

        public string DataFilename = "UserItemsMain.txt";

        public ClassUserItemsMain()
        {

        }
        ~ClassUserItemsMain()
        {
            CleanData();

        }
        public void CleanData()
        {
            DataFilename = "";

        }

        /// <summary>
        /// Returns the uid of the first node whose trimmed ztypename equals the trimmed name, or a
        /// single space when no node matches.
        /// </summary>
        public String findID(String name)
        {
            String itemName = " ";
            foreach (ClassUserItemsMainNode currentNode in jItems)
            {
                if (currentNode.ztypename.Trim() == name.Trim())
                {
                    itemName = currentNode.uid;
                    break;
                }
            }
            return itemName;
        }
        /// <summary>
        /// The reverse lookup: it matches on the trimmed uid and returns that node's ztypename
        /// untrimmed, or a single space when nothing matches.
        /// </summary>
        public String findName(String ID)
        {
            String itemName = " ";
            foreach (ClassUserItemsMainNode currentNode in jItems)
            {
                if (currentNode.uid.Trim() == ID.Trim())
                {
                    itemName = currentNode.ztypename;
                    break;
                }
            }
            return itemName;
        }
        /// <summary>
        /// The file text is turned into a UTF-8 byte stream and deserialized as a JSON array. The
        /// method always returns 0, and a malformed file surfaces as a serializer exception.
        /// </summary>
        public int ReadDefinition()
        {
            string loadJSONString = "";
            string fileName = "\\" + DataFilename;
            jItems = null;

            using (IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (userStore.FileExists(fileName))
                {
                    using (IsolatedStorageFileStream fileStream = userStore.OpenFile(fileName, System.IO.FileMode.Open))
                    {
                        using (StreamReader sr = new StreamReader(fileStream))
                        {
                            loadJSONString = sr.ReadToEnd();
                        }
                        //deserialize the JSON object  
                        MemoryStream stream1 = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(loadJSONString));
                        {
                            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(ClassUserItemsMainNode[]));
                            jItems = (ClassUserItemsMainNode[])ser.ReadObject(stream1);
                            stream1.Close();
                        }
                    }
                }
            }
            return 0;
        }
        /// <summary>
        /// Serializes the current jItems to JSON and writes it with FileMode.Create, replacing the
        /// earlier contents. It returns true unless an exception escapes.
        /// </summary>
        public bool writeFile()
        {
            string fileName = "\\" + DataFilename;
            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(ClassUserItemsMainNode[]));
            MemoryStream stream1 = new MemoryStream();
            ser.WriteObject(stream1, jItems);
            byte[] ByteArray = stream1.ToArray();
            stream1.Close();
            string result = Encoding.UTF8.GetString(ByteArray, 0, ByteArray.Length);

            using (IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (IsolatedStorageFileStream fileStream = new IsolatedStorageFileStream(fileName, System.IO.FileMode.Create, userStore))
                {
                    using (StreamWriter sw = new StreamWriter(fileStream))
                    {
                        sw.Write(result);
                    }
                }
            }
            return true;
        }
    }
    [DataContractAttribute]
    public class ClassUserItemsMainNode
    {
        [DataMember]
        public string uid { get; set; }
        [DataMember]
        public string ptopid { get; set; }
        [DataMember]
        public string zenable { get; set; }
        [DataMember]
        public string ztypename { get; set; }
        [DataMember]
        public string zorder { get; set; }
        [DataMember]
        public string zcomuse { get; set; }
        [DataMember]
        public string ztypenote { get; set; }
        public ClassUserItemsMainNode()
        {

        }
    }
    /// <summary>
    /// This class has no data-contract attributes and uses fields rather than properties. It is not
    /// the type the JSON file is read into, and its fields start as empty strings instead of null.
    /// </summary>
    public class ClassUserItemsMainNodeSetting
    {
        public string uid = "";
        public string ptopid = "";
        public string zenable = "";
        public string ztypename = "";
        public string zorder = "";
        public string zcomuse = "";
        public string ztypenote = "";

        public ClassUserItemsMainNodeSetting()
        {

        }
    }



    #endregion
}

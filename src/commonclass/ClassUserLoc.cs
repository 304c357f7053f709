/*
 * Keeps a list of user-defined location entries in memory and moves it to and from one JSON text
 * file in the application's isolated storage. The constructor picks which file the instance uses.
 * ReadDefinition replaces Items with the file's contents, callers edit Items and find entries by
 * uid with findID, and writeFile serializes the whole list back over the same file.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO.IsolatedStorage;
using System.IO;

using System.Runtime.Serialization.Json;
using System.Windows;

namespace mibeRio.commonclass
{
    public class ClassUserLoc
    {
        /// <summary>
        /// ReadDefinition replaces this with a new list object when it reads a file, so references
        /// taken to it before that read keep pointing at the old list.
        /// </summary>
        public List<ClassUserLocNode> Items = new List<ClassUserLocNode>();

        /// <summary>
        /// 数据文件名
        /// </summary>
        public string DataFilename = "UserLoc.txt";

        //本地沉淀文件
        public string LocalDataFilename = "UserLoc.txt";
        //查询返回数据
        public string QueryDataFilename = "userbookQuery.txt";
     
        #region construct 构造函数
        public ClassUserLoc()
        {
            DataFilename = LocalDataFilename;
        }

        /// <summary>
        /// The argument's value is never read: any call to this overload, even with null, targets
        /// the query file instead of the local one.
        /// </summary>
        public ClassUserLoc(string filetype) {
            DataFilename = QueryDataFilename;
        }

        ~ClassUserLoc()
        {
            CleanData();
        }

        public void CleanData()
        {
            DataFilename = "";
        }

        #endregion

        #region 通用方法

        /// <summary>
        /// Scans the list in order, comparing uids with ordinal string equality. Returns the index
        /// of the first matching entry, or -1 when none matches or the list is empty.
        /// </summary>
        public int findID(string ID)
        {
            int t = -1;

            for (int i = 0; i < Items.Count; i++)
            {
                ClassUserLocNode NODE = Items[i];
                if (NODE.uid == ID)
                {
                    t = i;
                    break;
                }
            }

            return t;
        }//

        public int ReadDefinition()
        {
            string strJson = "";
            string filename = "\\" + DataFilename;

            // Cleared first so that a missing file leaves Items empty instead of holding stale
            // entries. The method still returns 0 in that case.
            Items.Clear();

            using (IsolatedStorageFile appStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (appStorage.FileExists(filename))
                {
                    using (IsolatedStorageFileStream isfs = appStorage.OpenFile(filename, System.IO.FileMode.Open))
                    {
                        using (StreamReader reader = new StreamReader(isfs))
                        {
                            strJson = reader.ReadToEnd();
                        }//2

                        // The text is turned back into UTF-8 bytes because the serializer reads
                        // from a stream. Malformed JSON makes ReadObject throw, and Items then
                        // stays empty.
                        using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(strJson)))
                        {
                            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(List<ClassUserLocNode>));
                            Items.Clear();
                            Items = (List<ClassUserLocNode>)ser.ReadObject(ms);
                        }//3

                    }//1
                }//if (appStorage.FileExists(filename))
            }//using


            return 0;
        }//ReadDefinition

        public bool writeFile()
        {
            string filename = "\\" + DataFilename;

            DataContractJsonSerializer Json = new DataContractJsonSerializer(typeof(List<ClassUserLocNode>));
            MemoryStream ms = new MemoryStream();
            Json.WriteObject(ms, Items);
            byte[] json = ms.ToArray();
            ms.Close();
            string strJson = Encoding.UTF8.GetString(json, 0, json.Length);


            using (IsolatedStorageFile appStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // FileMode.Create truncates an existing file, so the stored list is replaced by
                // the current Items and never appended to.
                using (IsolatedStorageFileStream isfs = new IsolatedStorageFileStream(filename, System.IO.FileMode.Create, appStorage))
                {
                    using (StreamWriter writer = new StreamWriter(isfs))
                    {
                        writer.Write(strJson);
                    }//2

                }//1
            }//using


            return true;
        }//writeFile


        #endregion 通用方法
    }
}

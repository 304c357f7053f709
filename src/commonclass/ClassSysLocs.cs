/*
 * Keeps an in-memory list of ClassSysLocsNode records that is loaded from and saved to a JSON text
 * file in the application's isolated storage. The constructor picks which file name the instance
 * uses, ReadDefinition replaces Items with the file's contents, findID searches the loaded list,
 * and writeFile serializes Items back over the same file. Items is the state these methods share,
 * so a lookup only sees what the last read or a direct edit put there.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;

using System.IO.IsolatedStorage;
using System.Text;
using System.Runtime.Serialization.Json;
using System.IO;

namespace mibeRio.commonclass
{
    public class ClassSysLocs
    {
        public List<ClassSysLocsNode> Items = new List<ClassSysLocsNode>();

        /// <summary>
        /// Name of the file that is read and written; the two fields below hold the names the
        /// constructors choose between.
        /// </summary>
        public string DataFilename = "SysLocs.txt";
        public string LocalDataFilename = "SysLocs.txt";
        public string QueryDataFilename = "userbookQuery.txt";
        public ClassSysLocs()
        {
            this.DataFilename = this.LocalDataFilename;
        }
        /// <summary>
        /// The filetype argument is not read: any call to this overload selects the query file name
        /// instead of the local one.
        /// </summary>
        public ClassSysLocs(string filetype)
        {
            this.DataFilename = this.QueryDataFilename;
        }
        ~ClassSysLocs()
        {
            CleanData();
        }
        public void CleanData()
        {
            DataFilename = "";
        }
        #region ClassSysLocs 定義
        // 取得ID
        public int findID(string ID)
        {
            // Returns the index of the first node whose uid equals ID, or -1 when none matches or
            // Items is empty; the scan is linear.
            int rr = -1;
            for (int i = 0; i < this.Items.Count; i++)
            {
                ClassSysLocsNode node = this.Items[i];
                if (node.uid == ID)
                {
                    rr = i;
                    break;
                }
            }
            return rr;
        }
        /// <summary>
        /// 讀取 ClassSysLocs 分類定義檔
        /// </summary>
        public int ReadDefinition()
        {
            string str = "";
            // The leading backslash makes the path relative to the root of the user's isolated
            // store.
            string filename = "\\" + DataFilename;
            // Items is emptied first, so a missing file leaves an empty list rather than the
            // previous contents; the method returns 0 whether or not a file was found.
            Items.Clear();

            using (IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (isf.FileExists(filename))
                {

                    using (IsolatedStorageFileStream isStream
                        = isf.OpenFile(filename, System.IO.FileMode.Open))
                    {
                        using (StreamReader sr = new StreamReader(isStream))
                        {
                            str = sr.ReadToEnd();
                        }
                        // The text is turned back into UTF-8 bytes because
                        // DataContractJsonSerializer reads from a stream, not from a string.
                        using (MemoryStream rxms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(str)))
                        {
                            System.Runtime.Serialization.Json.DataContractJsonSerializer sjson
                                = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(List<ClassSysLocsNode>));

                            Items.Clear();
                            // The deserialized list replaces Items outright rather than being
                            // merged into it.
                            Items = (List<ClassSysLocsNode>)sjson.ReadObject(rxms);
                        }
                    }
                }
            }
            return 0;
        }
        public bool writeFile()
        {
            string filename = "\\" + DataFilename;

            // Serializes with the same list type that ReadDefinition expects, so a written file
            // can be read back.
            System.Runtime.Serialization.Json.DataContractJsonSerializer json = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(List<ClassSysLocsNode>));
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            json.WriteObject(ms, this.Items);
            byte[] byteVal = ms.ToArray();
            ms.Close();
            string outStr = System.Text.Encoding.UTF8.GetString(byteVal, 0, byteVal.Length);

            using (IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // FileMode.Create replaces any existing file, so each write stores the whole
                // current list; storage errors propagate, and true is returned only when none
                // occurred.
                using (IsolatedStorageFileStream isfs = new IsolatedStorageFileStream(filename, System.IO.FileMode.Create, isf))
                {
                    using (StreamWriter RecordSw = new StreamWriter(isfs))
                    {
                        RecordSw.Write(outStr);
                    }
                }
            }
            return true;
        }

        // End ClassSysLocs
        #endregion
    }
}

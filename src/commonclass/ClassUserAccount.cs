/*
 * Loads, searches and saves the user's account list, stored as a JSON array in a file at the root
 * of the application's isolated storage. ReadDefinition fills jItems from that file. The find
 * methods do linear searches over jItems, and writeFile serializes jItems back over the file. The
 * find methods iterate jItems directly, so it must have been loaded or assigned before they are
 * called.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;

using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

using System.Text;

namespace mibeRio.commonClass
{
    public class ClassUserAccount
    {
        /// <summary>
        /// Stays null until ReadDefinition finds the file or a caller assigns it.
        /// </summary>
        public ClassUserAccountNode[] jItems;
        public string DataFilename = "useraccount.txt";

        public ClassUserAccount()
        {
        }

        ~ClassUserAccount()
        {
            CleanData();
        }

        public void CleanData()
        {
            DataFilename = "";
        }
        
        public string findID(string name)
        {
            // A single space comes back when no account name matches. Both sides are trimmed but
            // compared case-sensitively, so "Cash " matches "Cash" but not "cash".
            string chkID = " ";
            foreach (var node in jItems)
            {
                if (node.zaccname.Trim() == name.Trim())
                {
                    chkID = node.id;
                    break;
                }
            }

            return chkID;
        }

        public string findName(string ID)
        {
            string chkName = " ";
            foreach (var node in jItems)
            {
                if (node.id.Trim() == ID.Trim())
                {
                    chkName = node.zaccname;
                    break;
                }
            }

            return chkName;
        }

        /// <summary>
        /// Trimmed id comparison, first match wins. Example: ids "3" then "7", and findIndex(" 7 ")
        /// counts i to 1 and returns 1, while an unknown id returns -1.
        /// </summary>
        public int findIndex(string ID)
        {
            int i = -1;
            int chkIndex = -1;
            foreach (var node in jItems)
            {
                i++;
                if (node.id.Trim() == ID.Trim())
                {
                    chkIndex = i;
                    break;
                }
            }

            return chkIndex;
        }

        public int ReadDefinition()
        {
            string fileContent = "";
            string filePath = String.Concat("\\", DataFilename);

            // Cleared first so that a missing file leaves jItems null instead of keeping the
            // previous list.
            jItems = null;

            using (IsolatedStorageFile f = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (f.FileExists(filePath))
                {
                    using (IsolatedStorageFileStream isoFileStream = f.OpenFile(filePath, System.IO.FileMode.Open))
                    {
                        using (StreamReader isoReader = new StreamReader(isoFileStream))
                        {
                            fileContent = isoReader.ReadToEnd();
                        }

                        var stream1 = new MemoryStream(Encoding.UTF8.GetBytes(fileContent));
                        var ser = new DataContractJsonSerializer(typeof(ClassUserAccountNode[]));

                        jItems = (ClassUserAccountNode[])ser.ReadObject(stream1);
                        stream1.Close();
                    }
                }
            }

            // Returns 0 on every path that completes, whether or not the file existed.
            return 0;
        }

        public bool writeFile()
        {
            string filePath = String.Concat("\\", DataFilename);
            DataContractJsonSerializer ser2 = new DataContractJsonSerializer(typeof(ClassUserAccountNode[]));
            MemoryStream stream2 = new MemoryStream();
            ser2.WriteObject(stream2, jItems);
            byte[] dataBytes2 = stream2.ToArray();
            stream2.Close();

            string strContent = Encoding.UTF8.GetString(dataBytes2, 0, dataBytes2.Length);
            using (IsolatedStorageFile fileStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // FileMode.Create truncates any existing file, so the stored list is replaced as a
                // whole rather than merged.
                using (var stream = new IsolatedStorageFileStream(filePath, FileMode.Create, fileStorage))
                {
                    using (StreamWriter writer = new StreamWriter(stream))
                    {
                        writer.Write(strContent);
                    }
                }
            }   
            return true;
        }
    }

    [DataContract]
    public class ClassUserAccountNode
    {
        /// <summary>
        /// The JSON key is "uid" while the property is id; the other members keep their property
        /// names as keys.
        /// </summary>
        [DataMember(Name = "uid")]
        public string id { get; set; }

        [DataMember]
        public string pgbaccid { get; set; }

        [DataMember]
        public string pgcurrency { get; set; }

        [DataMember]
        public string zaccname { get; set; }

        [DataMember]
        public string zdefmoney { get; set; }

        [DataMember]
        public string zaccnote { get; set; }

        [DataMember]
        public string zstatus { get; set; }

        [DataMember]
        public string zorder { get; set; }

        [DataMember]
        public string zbalance { get; set; }
    }

}

/*
 * Keeps a list of user sub-items as a JSON array in an isolated-storage file. ReadDefinition fills
 * jItems from the file, writeFile overwrites the file from jItems, and findID and findName map
 * between ztypename and uid by linear scan. The find methods iterate jItems directly, so they need
 * ReadDefinition to have found the file or jItems to be assigned; otherwise jItems is null.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows.Resources;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace mibeRio.commonClass
{
    public class ClassUserItemsSub
    {
        public ClassUserItemsSubNode[] jItems;

        public ClassUserItemsSub()
        {
 
        }

        /// <summary>
        /// The finalizer only blanks DataFilename and runs during garbage collection.
        /// </summary>
        ~ClassUserItemsSub()
        {
            CleanData();
        }

        public void CleanData()
        {
            DataFilename = "";

        }

        /// <summary>
        /// Relative to the store root; the file methods turn "UserItemsSub.txt" into
        /// "\UserItemsSub.txt".
        /// </summary>
        public string DataFilename = "UserItemsSub.txt";

        /// <summary>
        /// Returns the uid of the first entry whose trimmed ztypename equals the trimmed name, or a
        /// single space when none matches.
        /// </summary>
        public string findID(string name)
        {
            string rtnStr = " ";

            foreach (ClassUserItemsSubNode cbN in jItems)
            {
                if (cbN.ztypename.Trim() == name.Trim())
                {
                    rtnStr = cbN.uid;
                    break;
                }
                
            }

            return rtnStr;
        }

        /// <summary>
        /// Returns the ztypename for the first trimmed uid match; if two entries share a uid, the
        /// earlier one in the array wins.
        /// </summary>
        public string findName(string ID)
        {
            string rtnStr = " ";

            foreach (ClassUserItemsSubNode cbN in jItems)
            {
                if (cbN.uid.Trim() == ID.Trim())
                {
                    rtnStr = cbN.ztypename;
                    break;
                }
            }

            return rtnStr;
        }

        /// <summary>
        /// Always returns 0. jItems is reset to null first, so it stays null when the file does not
        /// exist.
        /// </summary>
        public int ReadDefinition()
        {
            string sampleJson = "";

            string fileName = "\\" + DataFilename;

            jItems = null;

            using (IsolatedStorageFile isolatedStorageFile = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (isolatedStorageFile.FileExists(fileName))
                {
                    using (IsolatedStorageFileStream fileStream = isolatedStorageFile.OpenFile(fileName, FileMode.Open))
                    {
                        using (StreamReader sr = new StreamReader(fileStream))
                        {
                            sampleJson = sr.ReadToEnd();
                        }

                        // The file text is turned back into UTF-8 bytes for the stream-based JSON
                        // serializer.
                        using (MemoryStream ms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(sampleJson)))
                        {
                            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(ClassUserItemsSubNode[]));
                            jItems = (ClassUserItemsSubNode[])ser.ReadObject(ms);
                            ms.Close();
                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// The whole array is serialized into memory, then written with FileMode.Create, which
        /// overwrites the previous file contents.
        /// </summary>
        public bool writeFile()
        {
            string fileName = "\\" + DataFilename;

            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(ClassUserItemsSubNode[]));
            MemoryStream ms = new MemoryStream();
            ser.WriteObject(ms, jItems);
            byte[] json = ms.ToArray();
            ms.Close();
            string content = System.Text.Encoding.UTF8.GetString(json, 0, json.Length);

            using (IsolatedStorageFile isolatedStorageFile = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (IsolatedStorageFileStream fileStream = new IsolatedStorageFileStream(fileName, FileMode.Create, isolatedStorageFile))
                {
                    using (StreamWriter sw = new StreamWriter(fileStream))
                    {
                        sw.Write(content);
                    }

                }
            }
            return true;
        }
    }

    /// <summary>
    /// Each property is a JSON key with the same name as the property, and every value is stored as
    /// a string.
    /// </summary>
    [DataContract]
    public class ClassUserItemsSubNode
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
    }
}

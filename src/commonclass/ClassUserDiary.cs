/*
 * Keeps diary entries as a JSON array in an isolated-storage file. ReadDefinition parses the file
 * into jItems, writeFile serializes jItems back over the file, and findID and findName scan jItems
 * linearly. jItems stays null until ReadDefinition runs, and ReadDefinition also leaves it null
 * when the file is missing, so the find methods need a successful read or an assigned array first.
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
    public class ClassUserDiary
    {
        public ClassDiaryNode[] jItems;

        public ClassUserDiary()
        {
 
        }

        /// <summary>
        /// The finalizer only blanks DataFilename and runs when the garbage collector collects the
        /// object.
        /// </summary>
        ~ClassUserDiary()
        {
            CleanData();
        }

        public void CleanData()
        {
            DataFilename = "";

        }

        /// <summary>
        /// The name is relative to the store root: both file methods prefix it with a backslash,
        /// e.g. "diary.txt" becomes "\diary.txt".
        /// </summary>
        public string DataFilename = "diary.txt";

        /// <summary>
        /// Compares trimmed titles and returns the uid of the first match. With no match it returns
        /// a single space, so callers must test for " " and not for an empty string.
        /// </summary>
        public string findID(string name)
        {
            string rtnStr = " ";

            foreach (ClassDiaryNode cbN in jItems)
            {
                if (cbN.ztitle.Trim() == name.Trim())
                {
                    rtnStr = cbN.uid;
                    break;
                }
                
            }

            return rtnStr;
        }

        /// <summary>
        /// The reverse lookup: the first entry whose trimmed uid equals the trimmed ID gives its
        /// title, otherwise a single space.
        /// </summary>
        public string findName(string ID)
        {
            string rtnStr = " ";

            foreach (ClassDiaryNode cbN in jItems)
            {
                if (cbN.uid.Trim() == ID.Trim())
                {
                    rtnStr = cbN.ztitle;
                    break;
                }
            }

            return rtnStr;
        }

        /// <summary>
        /// Always returns 0. A missing file leaves jItems null, while unreadable JSON makes the
        /// serializer throw out of this method.
        /// </summary>
        public int ReadDefinition()
        {
            string sampleJson = "";

            string fileName = "\\" + DataFilename;

            // Cleared first, so a missing file never leaves the previous read's entries in place.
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

                        // The text is re-encoded as UTF-8 bytes because the serializer reads from
                        // a stream.
                        using (MemoryStream ms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(sampleJson)))
                        {
                            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(ClassDiaryNode[]));
                            jItems = (ClassDiaryNode[])ser.ReadObject(ms);
                            ms.Close();
                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// FileMode.Create replaces any existing file, so the file always matches the current
        /// jItems. The method returns true on every path that completes, and storage errors surface
        /// as exceptions.
        /// </summary>
        public bool writeFile()
        {
            string fileName = "\\" + DataFilename;

            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(ClassDiaryNode[]));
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
    /// The JSON keys are the property names as written; uid sets the same name explicitly.
    /// </summary>
    [DataContract]
    public class ClassDiaryNode
    {
        [DataMember(Name = "uid")]
        public string uid { get; set; }
        [DataMember]
        public string ztitle { get; set; }
        [DataMember]
        public string zcontent { get; set; }
        [DataMember]
        public string ztype { get; set; }
        [DataMember]
        public string zstartdate { get; set; }
        [DataMember]
        public string zenddate { get; set; }
        [DataMember]
        public string zstatus { get; set; }
        [DataMember]
        public string zinlist { get; set; }
        [DataMember]
        public string zeditdate { get; set; }
    }
}

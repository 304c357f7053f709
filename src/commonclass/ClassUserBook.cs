/*
 * Keeps a list of ClassUserBookNode records in memory and persists it as a JSON array in a file in
 * the application's isolated storage. A caller constructs ClassUserBook, choosing either the local
 * file or the query file. It then calls ReadDefinition to replace Items with the file's content,
 * works on Items using findID for lookups, and calls writeFile to overwrite the file with the
 * whole list. ClassUserBookNode is the stored record, with reset defaults, generateID and the
 * zifins swap helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Text;
using System.Runtime.Serialization.Json;

namespace mibeRio.commonClass
{
    public class ClassUserBook
    {
        /// <summary>
        /// ReadDefinition assigns a new list here rather than filling this one, so a reference to
        /// the old list taken earlier does not see the loaded data.
        /// </summary>
        public List<ClassUserBookNode> Items = new List<ClassUserBookNode>();
        public string DataFilename = "userbook.txt";
        public string LocalDataFilename = "userbook.txt";
        public string QueryDataFilename = "userbookQuery.txt";

        public ClassUserBook()
        {
            DataFilename = LocalDataFilename;
            
        }
        /// <summary>
        /// The filetype argument is never examined; calling this overload with any string selects
        /// QueryDataFilename.
        /// </summary>
        public ClassUserBook(string filetype)
        {
            DataFilename = QueryDataFilename;
        }
        ~ClassUserBook()
        {
            CleanData();

        }
        public void CleanData()
        {
            DataFilename = "";

        }

        /// <summary>
        /// Linear scan that returns the index of the first node whose uid equals ID exactly, with
        /// no trimming and a case-sensitive match. It returns -1 when nothing matches or Items is
        /// empty.
        /// </summary>
        public int findID(string ID)
        {
            int sindex = -1;

            for(int i=0;i<Items.Count;i++)
            {
                ClassUserBookNode currentNode = Items[i];
                if(currentNode.uid==ID)
                {
                    sindex = i;
                    break;
                }
            }
            return sindex;
        }
        
        /// <summary>
        /// Items is cleared first, so a missing file leaves an empty list rather than stale
        /// entries. When the file exists, its whole text is deserialized as a JSON list. The method
        /// always returns 0; a malformed file surfaces as a serializer exception, not as a return
        /// code.
        /// </summary>
        public int ReadDefinition()
        {
            
            string loadJSONString = "";
            // The leading backslash places the file at the root of the isolated store.
            string fileName = "\\" + DataFilename;
            Items.Clear();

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
                        using (MemoryStream stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(loadJSONString)))
                        {
                            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(List<ClassUserBookNode>));
                            Items.Clear();
                            Items = (List<ClassUserBookNode>)ser.ReadObject(stream);
                        }

                    }
                }
            }
            return 0;
        }
        /// <summary>
        /// Serializes all of Items to JSON in memory, then writes the text with FileMode.Create,
        /// which replaces any existing file rather than appending to it. It returns true whenever
        /// no exception is thrown.
        /// </summary>
        public bool writeFile()
        {
            string fileName = "\\" + DataFilename;
            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(List<ClassUserBookNode>));
            MemoryStream stream1 = new MemoryStream();
            ser.WriteObject(stream1, Items);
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
    public class ClassUserBookNode
    {
        [DataMember(Name = "uid")]
        public string uid { get; set; }
        [DataMember]
        public string wid { get; set; }
        [DataMember]
        public string recordStatus { get; set; }
        [DataMember]
        public string ztype { get; set; }
        [DataMember]
        public string ptopid { get; set; }
        [DataMember]
        public string pitemid { get; set; }
        [DataMember]
        public string paccid { get; set; }
        [DataMember]
        public string pfromaccid { get; set; }
        [DataMember]
        public string ptoaccid { get; set; }
        [DataMember]
        public string zdate { get; set; }
        [DataMember]
        public string ztime { get; set; }
        [DataMember]
        public string zmoney { get; set; }
        [DataMember]
        public string zfee { get; set; }
        [DataMember]
        public string ztomoney { get; set; }
        [DataMember]
        public string zifins { get; set; }
        [DataMember]
        public string zinvoice1 { get; set; }
        [DataMember]
        public string zinvoice2 { get; set; }
        [DataMember]
        public string zexpnote { get; set; }
        [DataMember]
        public string pprjuid { get; set; }
        [DataMember]
        public string parentuid { get; set; }
        [DataMember]
        public string property { get; set; }
        [DataMember]
        public string meditdate { get; set; }
        [DataMember]
        public string plocation { get; set; }
        [DataMember]
        public string pimguid { get; set; }
        [DataMember]
        public string pimgurl { get; set; }
        [DataMember]
        public string pphoto { get; set; }
        [DataMember]
        public string zlat { get; set; }
        [DataMember]
        public string zlng { get; set; }
        [DataMember]
        public string zlatlng { get; set; }
        [DataMember]
        public string zinsnums { get; set; }
        [DataMember]
        public string ztotal { get; set; }

        /// <summary>
        /// DataContractJsonSerializer does not run this constructor when reading, so nodes loaded
        /// by ReadDefinition get no defaults from reset, and members absent from the JSON stay
        /// null.
        /// </summary>
        public ClassUserBookNode()
        {
            reset();
           
        }
        /// <summary>
        /// Blanks the node: text fields become empty, the amount fields zmoney, zfee, ztomoney,
        /// ztotal and zinsnums become "0", zifins becomes "N" and wid becomes "4". zdate and ztime
        /// take the current local time in yyyy-MM-dd and 24-hour HH:mm:ss form.
        /// </summary>
        public void reset()
        {
            uid = "";
            wid = "4";
            ztype = "";
            ptopid = "";
            pitemid = "";
            paccid = "";
            pfromaccid = "";
            ptoaccid = "";
            zdate = System.DateTime.Now.ToString("yyyy-MM-dd");
            ztime = System.DateTime.Now.ToString("HH:mm:ss");
            zmoney = "0";
            zfee = "0";
            ztomoney = "0";
            zifins = "N";
            zinvoice1 = "";
            zinvoice2 = "";
            zexpnote = "";
            pprjuid = "";
            parentuid = "";
            property = "";
            meditdate = "";
            plocation = "";
            pphoto = "";
            zlatlng = "";
            zlat = "";
            zlng = "";
            ztotal = "0";
            zinsnums = "0";
            recordStatus = "";
            pimguid = "";
            pimgurl = "";
        }
        /// <summary>
        /// Assigns a fresh GUID string, overwriting any existing uid.
        /// </summary>
        public void generateID()
        {
            uid = System.Guid.NewGuid().ToString();
        }
        /// <summary>
        /// When zifins is "Y", swaps zmoney and ztotal. With zmoney "100" and ztotal "1200", the
        /// node ends with zmoney "1200" and ztotal "100". Any other zifins value leaves both fields
        /// untouched.
        /// </summary>
        public void switch_zifins_BeforeEdit()
        {
            if (zifins == "Y")
            {
                string newzmoney = zmoney;
                zmoney = ztotal;
                ztotal = newzmoney;
            }
        }
        /// <summary>
        /// Performs the same swap as switch_zifins_BeforeEdit, so applying both to one node returns
        /// zmoney and ztotal to their starting values.
        /// </summary>
        public void switch_zifins_BeforeSave()
        {
            if (zifins == "Y")
            {
                string newzmoney = zmoney;
                zmoney = ztotal;
                ztotal = newzmoney;
            }
        }
        private void getImagefile()
        {
             
        }
    }
}

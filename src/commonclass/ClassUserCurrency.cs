/*
 * Loads a table of currencies, each with an id, two names, a rate and a decimal field, from a JSON
 * file in isolated storage into the jItems array, and writes it back. The lookup methods and
 * exchangeTWD scan jItems by cuid, so ReadDefinition has to run first and find the file; otherwise
 * jItems is null and any lookup throws NullReferenceException. exchangeTWD combines findIndex with
 * the stored rate to turn an amount into a rounded whole number.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

using System.IO.IsolatedStorage;
using System.Text;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.IO;

namespace mibeRio.commonclass
{
    public class ClassUserCurrency
    {
        /// <summary>
        /// Null until ReadDefinition finds the file; every lookup method iterates over it.
        /// </summary>
        public ClassUserCurrencyNode[] jItems;

        public string DataFilename = "UserCurrency.txt";

        public ClassUserCurrency()
        {

        }
        ~ClassUserCurrency()
        {
            CleanData();
        }
        public void CleanData()
        {
            DataFilename = "";
        }
        public int ReadDefinition()
        {
            string str = "";
            string filename = "\\" + DataFilename;
            // Reset first so that a missing file leaves jItems null instead of keeping stale
            // entries; the return value is 0 in both cases.
            jItems = null;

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
                        using (MemoryStream rxms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(str)))
                        {
                            System.Runtime.Serialization.Json.DataContractJsonSerializer sjson
                                = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(ClassUserCurrencyNode[]));
                            jItems = (ClassUserCurrencyNode[])sjson.ReadObject(rxms);
                            rxms.Close();
                        }
                    }
                }
            }

            return 0;
        }

        public bool writeFile()
        {
            string filename = "\\" + DataFilename;

            System.Runtime.Serialization.Json.DataContractJsonSerializer json = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(ClassUserCurrencyNode[]));
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            json.WriteObject(ms, jItems);
            byte[] byteVal = ms.ToArray();
            ms.Close();
            string outStr = System.Text.Encoding.UTF8.GetString(byteVal, 0, byteVal.Length);

            using (IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // FileMode.Create overwrites the previous file with the newly serialized array.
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

        public ClassUserCurrencyNode findID(string id)
        {
            // When no cuid matches, the caller gets this fresh empty node, so the result is never
            // null.
            ClassUserCurrencyNode node = new ClassUserCurrencyNode();
            foreach (ClassUserCurrencyNode jItem in jItems)
            {
                if (jItem.cuid == id)
                {
                    node = jItem;
                    break;
                }
            }
            return node;
        }
        public string findName(string id)
        {
            // An unmatched id yields an empty string; a match yields that node's cht value.
            string name = "";
            foreach (ClassUserCurrencyNode jItem in jItems)
            {
                if (jItem.cuid == id)
                {
                    name = jItem.cht;
                    break;
                }
            }
            return name;
        }
        public int findIndex(string id)
        {
            // i starts at -1 and is incremented before the comparison, so the first element is
            // index 0; r stays -1 when nothing matches.
            int i = -1;

            int r = -1;

            foreach (ClassUserCurrencyNode jItem in jItems)
            {
                i++;
                if (jItem.cuid == id)
                {
                    r = i;
                    break;
                }
            }
            return r;

        }
        public int exchangeTWD(string pgcurrency, double currentMoney)
        {
            // An unknown currency leaves exchange at 0, so the method returns 0 instead of
            // failing.
            double exchange = 0;
            int i = findIndex(pgcurrency);
            if (i >= 0)
            {
                // The rate is kept as a string with a dot decimal, so it is parsed with the
                // invariant culture whatever the phone's culture.
                double rate = double.Parse(jItems[i].rate, System.Globalization.CultureInfo.InvariantCulture);
                exchange = currentMoney * rate;
            }

            // Math.Round rounds halves to the even neighbour, so 12.5 becomes 12 and 13.5 becomes
            // 14; with a rate of 30.5 and 10 units, 305 is formatted as "305" and parsed back to
            // 305. Results too large for an int make int.Parse throw.
            string exchanges = string.Format("{0}", Math.Round(exchange));
            int twdmoney = 0;
            twdmoney = int.Parse(exchanges);
            return twdmoney;
        }
    }

    /// <summary>
    /// Shape of one JSON entry in the currency file; rate and the decimal field are kept as
    /// strings, and only rate is parsed, in exchangeTWD.
    /// </summary>
    [DataContract]
    public class ClassUserCurrencyNode
    {
        [DataMember]
        public string cuid { get; set; }

        [DataMember]
        public string cht { get; set; }

        [DataMember]
        public string eng { get; set; }

        [DataMember]
        public string rate { get; set; }

        /// <summary>
        /// The JSON key is "decimal", a C# keyword, so the property has another name and Name maps
        /// it back to that key.
        /// </summary>
        [DataMember(Name = "decimal")]
        public string rate_decimal { get; set; }
    }


}

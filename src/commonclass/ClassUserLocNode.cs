/*
 * Describes one user-defined location entry, with properties serialized to JSON under the same key
 * names, plus helpers to blank the entry and give it a fresh identifier.
 */
using System;
using System.Runtime.Serialization;

namespace mibeRio.commonclass
{   
    //用户自定义的地址
    [DataContractAttribute]
    public class ClassUserLocNode
    {
        [DataMemberAttribute(Name = "uid")]
        public string uid { get; set; }
        [DataMemberAttribute(Name = "location")]
        public string location { get; set; }    //地址
        [DataMemberAttribute(Name = "ifuse")]
        public string ifuse { get; set; }       //使用己有地址  Y N
        [DataMemberAttribute(Name = "name")]
        public string name { get; set; }        //用户名称
        [DataMemberAttribute(Name = "city")]
        public string city { get; set; }        //所属城市代码
        [DataMemberAttribute(Name = "city_string")]
        public string city_string { get; set; } //所属城市
 
   
        public void reset()
        {
            // Sets every field to an empty string rather than null.
            uid = "";
            location = "";
            ifuse = "";
            name = "";
            city = "";
            city_string = "";
        }

        public void generateID()
        {
            // A new random GUID in its hyphenated 36-character form, the value findID later
            // matches against.
            uid = Guid.NewGuid().ToString();
        }

    }
}

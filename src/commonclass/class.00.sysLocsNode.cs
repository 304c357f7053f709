/*
 * Defines a data-contract record for one saved map location, with every field, coordinates
 * included, held as a string so it serializes as-is. reset blanks all nine properties and
 * generateID gives the record a fresh random identifier.
 */
using System;
using System.Windows;
using System.Runtime.Serialization;  

namespace mibeRio.commonclass
{
    /// <summary>
    /// 自訂地圖坐標格式
    /// </summary>
    [DataContract]
    public class ClassSysLocsNode
    {
        /// <summary>
        /// Serialized under the explicit member name "uid"; the other members use their property
        /// names.
        /// </summary>
        [DataMember(Name = "uid")]
        public string uid { get; set; }

        [DataMember()]
        public string name { get; set; }

        [DataMember()]
        public string city { get; set; }

        [DataMember()]
        public string city_string { get; set; }

        [DataMember()]
        public string lat { get; set; }

        [DataMember()]
        public string lng { get; set; }

        [DataMember()]
        public string zoom { get; set; }

        [DataMember()]
        public string address { get; set; }

        [DataMember()]
        public string tel { get; set; }

        /// <summary>
        /// Sets every property to an empty string rather than null, so later string checks on a
        /// cleared node do not meet null.
        /// </summary>
        public void reset()
        {
            this.uid = "";
            this.name = "";
            this.city = "";
            this.city_string = "";
            this.lat = "";
            this.lng = "";
            this.zoom = "";
            this.address = "";
            this.tel = "";
        }

        /// <summary>
        /// Overwrites any existing uid with a new GUID in its default hyphenated text form.
        /// </summary>
        public void generateID()
        {
            this.uid = Guid.NewGuid().ToString();
        }
    }
}

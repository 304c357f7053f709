/*
 * Defines the request and reply data objects for calls to the remote API, each a set of public
 * string properties tagged with DataMember so DataContractJsonSerializer can read or write them.
 * Every class except the empty ClassUpdateResult builds itself by calling its own reset, which
 * puts each property it assigns back to a default, so an instance can be reused by calling reset
 * again. Most classes also carry success_text and error_text, which hold the outcome the server
 * reports for that call. getUserBook is the only one whose defaults come from outside the class,
 * from Settings.queryCondition. ClassKeepRecord holds plain bool flags rather than serialized
 * strings.
 */
using System.Runtime.Serialization;
using mibeRio.commonClass;

namespace mibeRio.commonclass
{
    /// <summary>
    /// Has no members, so constructing it does nothing beyond creating the object.
    /// </summary>
    public class ClassUpdateResult
    {
        public ClassUpdateResult() { }
    }

    /// <summary>
    /// All values, including order and default money, are kept as strings, so any number parsing
    /// happens wherever these are read or sent.
    /// </summary>
    public class updateUserAccount
    {
        [DataMember(Name = "urAction")]
        public string urAction { get; set; }
        
        [DataMember]
        public string wid { get; set; }

        [DataMember]
        public string uid { get; set; }

        [DataMember]
        public string pgbaccid { get; set; }
        
        [DataMember]
        public string pgcurrency { get; set; }

        [DataMember]
        public string zaccname { get; set; }

        [DataMember]
        public string zdefmoney { get; set; }

        [DataMember]
        public string zstatus { get; set; }

        [DataMember]
        public string zorder { get; set; }

        [DataMember]
        public string success_text { get; set; }

        [DataMember]
        public string error_text { get; set; }

        public updateUserAccount()
        {
            reset();
        }

        /// <summary>
        /// Sets every property back to an empty string except wid, which becomes "12"; calling it
        /// on a used instance clears the last success_text and error_text along with the inputs.
        /// </summary>
        public void reset()
        {
            urAction = "";
            wid = "12";
            uid = "";
            pgbaccid = "";
            pgcurrency = "";
            zaccname = "";
            zdefmoney = "";
            zstatus = "";
            zorder = "";
            success_text = "";
            error_text = "";
        }
    }

    /// <summary>
    /// Holds only a currency value plus the two outcome texts.
    /// </summary>
    public class updateUserProfile
    {
        [DataMember(Name = "currency")]
        public string currency { get; set; }
        [DataMember]
        public string success_text { get; set; }

        [DataMember]
        public string error_text { get; set; }

        public updateUserProfile()
        {
            reset();
        }

        /// <summary>
        /// Clears all three properties to empty strings.
        /// </summary>
        public void reset()
        {
            currency = "";
            success_text = "";
            error_text = "";
        }
    }
    
    /// <summary>
    /// Carries a location string and an ifuse flag kept as text, plus the outcome texts.
    /// </summary>
    public class ClassupdateUserLoc
    {
        [DataMember(Name = "location")]
        public string location { get; set; }

        [DataMember]
        public string ifuse { get; set; }

        [DataMember]
        public string success_text { get; set; }

        [DataMember]
        public string error_text { get; set; }

        public ClassupdateUserLoc()
        {
            reset();
        }

        public void reset()
        {
            location = "";
            ifuse = "";
            success_text = "";
            error_text = "";
        }
    }

    /// <summary>
    /// Latitude, longitude and zoom are strings rather than numbers, so their format is whatever
    /// the caller puts in and the server expects.
    /// </summary>
    public class ClassupdateSysLoc
    {
        [DataMember(Name = "name")]
        public string name { get; set; }

        [DataMember]
        public string lat { get; set; }

        [DataMember]
        public string lng { get; set; }

        [DataMember]
        public string zoom { get; set; }

        [DataMember]
        public string location { get; set; }

        [DataMember]
        public string uid { get; set; }

        [DataMember]
        public string success_text { get; set; }

        [DataMember]
        public string error_text { get; set; }

        public ClassupdateSysLoc()
        {
            reset();
        }

        /// <summary>
        /// Clears every property, including uid, to an empty string.
        /// </summary>
        public void reset()
        {
            name = "";
            lat = "";
            lng = "";
            zoom = "";
            location = "";
            uid = "";
            success_text = "";
            error_text = "";
        }
    }

    /// <summary>
    /// The NE and SW latitude and longitude pairs name two opposite corners, all kept as strings.
    /// </summary>
    public class ClassgetSysLocs
    {
        [DataMember(Name = "NE_Lat")]
        public string NE_Lat { get; set; }

        [DataMember]
        public string NE_Lng { get; set; }

        [DataMember]
        public string SW_Lat { get; set; }

        [DataMember]
        public string SW_Lng { get; set; }

        [DataMember]
        public string maxRecs { get; set; }

        [DataMember]
        public string success_text { get; set; }

        [DataMember]
        public string error_text { get; set; }

        public ClassgetSysLocs()
        {
            reset();
        }

        public void reset()
        {
            NE_Lat = "";
            NE_Lng = "";
            SW_Lat = "";
            SW_Lng = "";
            success_text = "";
            error_text = "";
        }
    }

    /// <summary>
    /// Fields for a diary entry: title, type and an in-list value, all strings, with wid and uid
    /// identifying the record and owner.
    /// </summary>
    public class updateUserDiarys
    {
        [DataMember(Name = "wid")]
        public string wid { get; set; }

        [DataMember]
        public string uid { get; set; }
        
        [DataMember]
        public string ztitle { get; set; }
        
        [DataMember]
        public string ztype { get; set; }
       
        [DataMember]
        public string zinlist { get; set; }
        
        [DataMember]
        public string success_text { get; set; }

        [DataMember]
        public string error_text { get; set; }
        public updateUserDiarys()
        {
            reset();
        }
        /// <summary>
        /// Unlike updateUserAccount, wid here resets to an empty string rather than a fixed value.
        /// </summary>
        public void reset()
        {
            wid = "";
            uid = "";
            ztitle = "";
            ztype = "";
            zinlist = "";
            success_text = "";
            error_text = "";
        }
    }

    /// <summary>
    /// Carries an action, a search level and a parent id alongside the item's enable flag, type
    /// name, order and common-use value.
    /// </summary>
    public class updateUserItems
    {
        [DataMember(Name = "wid")]
        public string wid { get; set; }

        [DataMember]
        public string uid { get; set; }

        [DataMember]
        public string urAction { get; set; }

        [DataMember]
        public string searchLevel { get; set; }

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
        public string success_text { get; set; }

        [DataMember]
        public string error_text { get; set; }
        public updateUserItems()
        {
            reset();
        }
        public void reset()
        {
            wid = "";
            uid = "";
            urAction = "";
            searchLevel = "";
            ptopid = "";
            zenable = "";
            ztypename = "";
            zorder = "";
            zcomuse = "";
            success_text = "";
            error_text = "";
        }
    }

    /// <summary>
    /// Reports which wids succeeded and which failed as two strings.
    /// </summary>
    public class updateUserBook
    {
        [DataMember(Name = "wid")]
        
        public string success_wids { get; set; }

        [DataMember]
        public string error_wids { get; set; }

        [DataMember]
        public string success_text { get; set; }

        [DataMember]
        public string error_text { get; set; }
        public updateUserBook()
        {
            reset();
        }
        public void reset()
        {
            success_wids = "";
            error_wids = "";
            success_text = "";
            error_text = "";
        }
    }
    
    /// <summary>
    /// Carries an image source name and the owning uid.
    /// </summary>
    public class uploadImg
    {
        [DataMember(Name = "wid")]

        public string srcname { get; set; }
        [DataMember]       

        public string uid { get; set; }

        [DataMember]
        public string success_text { get; set; }

        [DataMember]
        public string error_text { get; set; }
        public uploadImg()
        {
            reset();
        }
        public void reset()
        {
            srcname = "";
            uid = "";
            success_text = "";
            error_text = "";
        }
    }
    
    /// <summary>
    /// Query parameters for reading book records.
    /// </summary>
    public class getUserBook
    {
        [DataMember(Name = "wid")]
        public string topItem { get; set; }

        [DataMember]
        public string dateType { get; set; }

        [DataMember]
        public string startDate { get; set; }

        [DataMember]
        public string endDate { get; set; }

        [DataMember]
        public string maxRecs { get; set; }

        [DataMember]
        public string success_text { get; set; }

        [DataMember]
        public string error_text { get; set; }
        public getUserBook()
        {
            reset();
        }
        /// <summary>
        /// Fills defaults: topItem "-1", dateType "T" and maxRecs "1000". startDate and endDate are
        /// copied from Settings.queryCondition.Value when reset runs, so a later change to that
        /// setting reaches an existing instance only after reset is called again.
        /// </summary>
        public void reset()
        {
            topItem = "-1";
            dateType = "T";
            startDate = Settings.queryCondition.Value.sbegin;
            endDate = Settings.queryCondition.Value.send;
            maxRecs = "1000";
            success_text = "";
            error_text = "";
        }
    }

    /// <summary>
    /// The resetPassword page deserializes the login reply into this class and treats success_text
    /// equal to "ok" as success.
    /// </summary>
    public class userLoginStatus
    {
        [DataMember(Name = "success_text")]
        public string success_text { get; set; }
        [DataMember]
        public string error_text { get; set; }
        [DataMember]
        public string error_id { get; set; }
        public userLoginStatus()
        {
            reset();
        }
        /// <summary>
        /// Clears the outcome texts and error_id to empty strings.
        /// </summary>
        public void reset()
        {
            success_text = "";
            error_text = "";
            error_id = "";
        }
    }

    /// <summary>
    /// Six public bool fields rather than properties, with no DataMember tags.
    /// </summary>
    public class ClassKeepRecord
    {
        public bool Date;
        public bool Account;
        public bool Pacc;
        public bool Pprju;
        public bool StatAttribute;
        public bool Location;

        public ClassKeepRecord()
        {
            reset();
        }

        /// <summary>
        /// Turns every flag off; a new instance starts with all six false.
        /// </summary>
        public void reset()
        {
             Date = false;
             Account = false;
             Pacc = false;
             Pprju = false;
             StatAttribute = false;
             Location = false;
        }
    }
}

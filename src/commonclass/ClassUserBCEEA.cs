/*
 * Three data-contract records for expense, income and transfer entries, each holding every value
 * as a string so DataContractJsonSerializer can map JSON fields by property name. All three share
 * uid, puseruid, ptopid, pitemid, zdate, zmoney, pprjuid, pvisapay, meditdate and mcreatedate.
 * Expense adds paccid, zifins, zinvoice1, zinvoice2, zmemo, zpaydate and parentuid. Income adds
 * paccid, zexpnote and zpaydate. Transfer uses pfromaccid and ptoaccid in place of paccid and adds
 * zfee, ztomoney and zmemo. The types carry no logic beyond their empty constructors.
 */
using System.Runtime.Serialization;

namespace mibeRio.commonClass
{
    [DataContractAttribute]
    public class ClassExpenseNode
    {
        /// <summary>
        /// Name = "uid" pins the JSON key explicitly; the other members take their property names,
        /// so every JSON key has the same spelling as its property.
        /// </summary>
        [DataMember(Name = "uid")]
        public string uid { get; set; }
        [DataMember]
        public string puseruid { get; set; }
        [DataMember]
        public string ptopid { get; set; }
        [DataMember]
        public string pitemid { get; set; }
        [DataMember]
        public string paccid { get; set; }
        [DataMember]
        public string zdate { get; set; }
        /// <summary>
        /// zmoney is declared as a string, so the serializer does no numeric checking on the
        /// amount.
        /// </summary>
        [DataMember]
        public string zmoney { get; set; }
        [DataMember]
        public string zifins { get; set; }
        [DataMember]
        public string zinvoice1 { get; set; }
        [DataMember]
        public string zinvoice2 { get; set; }
        [DataMember]
        public string zmemo { get; set; }
        [DataMember]
        public string zpaydate { get; set; }
        [DataMember]
        public string pprjuid { get; set; }
        [DataMember]
        public string pvisapay { get; set; }
        [DataMember]
        public string parentuid { get; set; }
        [DataMember]
        public string meditdate { get; set; }
        [DataMember]
        public string mcreatedate { get; set; }

        public ClassExpenseNode()
        {

        }

    }

    /// <summary>
    /// Income nodes have no zifins, zinvoice1, zinvoice2 or zmemo members, so JSON fields with
    /// those names are skipped when an income node is read.
    /// </summary>
    [DataContractAttribute]
    public class ClassIncomeNode
    {
        [DataMember(Name = "uid")]
        public string uid { get; set; }
        [DataMember]
        public string puseruid { get; set; }
        [DataMember]
        public string ptopid { get; set; }
        [DataMember]
        public string pitemid { get; set; }
        [DataMember]
        public string paccid { get; set; }
        [DataMember]
        public string zdate { get; set; }
        [DataMember]
        public string zmoney { get; set; }
        [DataMember]
        public string zexpnote { get; set; }
        [DataMember]
        public string zpaydate { get; set; }
        [DataMember]
        public string pprjuid { get; set; }
        [DataMember]
        public string pvisapay { get; set; }
        [DataMember]
        public string meditdate { get; set; }
        [DataMember]
        public string mcreatedate { get; set; }
        public ClassIncomeNode()
        {

        }

    }

    [DataContractAttribute]
    public class ClassTransferNode
    {
        [DataMember(Name = "uid")]
        public string uid { get; set; }
        [DataMember]
        public string puseruid { get; set; }
        [DataMember]
        public string ptopid { get; set; }
        [DataMember]
        public string pitemid { get; set; }
        /// <summary>
        /// Transfer nodes have no paccid; the source and destination accounts are held separately
        /// in pfromaccid and ptoaccid.
        /// </summary>
        [DataMember]
        public string pfromaccid { get; set; }
        [DataMember]
        public string ptoaccid { get; set; }
        [DataMember]
        public string zdate { get; set; }
        [DataMember]
        public string zmoney { get; set; }
        [DataMember]
        public string zfee { get; set; }
        [DataMember]
        public string ztomoney { get; set; }
        [DataMember]
        public string zmemo { get; set; }
        [DataMember]
        public string pprjuid { get; set; }
        [DataMember]
        public string pvisapay { get; set; }
        [DataMember]
        public string meditdate { get; set; }
        [DataMember]
        public string mcreatedate { get; set; }

        public ClassTransferNode()
        {

        }

    }

}

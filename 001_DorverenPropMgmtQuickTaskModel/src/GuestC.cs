/*
 * Holds one guest card in full, identified by PropertyId and GuestCardNo. It holds an address as
 * GCAddress, preferences stored as code and display-value pairs, and lists of contacts, comments
 * and roommates. Every member is a plain auto-property, so Address and the lists stay null until
 * assigned. Each code/value pair is kept consistent only by the code that fills it. The string
 * members prefixed _permit sit beside the data with no logic here.
 */
using System;
using System.Collections.Generic;

namespace Dorveren.PropMgmt.QuickTask.Model
{
    public class GuestC
    {
        #region "Constructor"
        #endregion

        #region "Data contract definitions"
        public int GuestCardNo { get; set; }
        public string PropertyId { get; set; }
        public GCAddress Address { get; set; }
        public string AptShown { get; set; }
        public string MarketingSourceCode { get; set; }
        public string MarketingSource { get; set; }
        public string Requirements { get; set; }
        public string DateNeeded { get; set; }
        public Boolean Qualified { get; set; }
        public string FollowupDate { get; set; }
        public string GuestActionCode { get; set; }
        public string GuestActionValue { get; set; }
        public string GuestActionDate { get; set; }
        public string AppointmentDate { get; set; }
        public string UnitType { get; set; }
        public string UnitSubType { get; set; }
        public string TypeSubType { get; set; }
        public string RangeCode { get; set; }
        public string RangeValue { get; set; }
        public string MovingCode { get; set; }
        public string MovingValue { get; set; }
        public string CommunityCode { get; set; }
        public string CommunityValue { get; set; }
        public string ClassStanding { get; set; }
        public string School { get; set; }
        public string HomeZipCode { get; set; }
        /// <summary>
        /// TermDesired and OrigGuestCardNo are ints that read 0 when not set, which can't be told
        /// apart from an explicit 0.
        /// </summary>
        public int TermDesired { get; set; }
        public string OrigPropID { get; set; }
        public int OrigGuestCardNo { get; set; }
        public List<GCContact> Contacts { get; set; }
        public List<GCComment> Comments { get; set; }
        public List<GCRoommate> Roommates { get; set; }
        public string mode { get; set; }
        public string _permitEdit { get; set; }
        public string _permitView { get; set; }
        public string _permitMemos { get; set; }
        public string _permitEditContact { get; set; }
        public string _permitEditContactLA { get; set; }
        public string _permitAddContact { get; set; }
        public string _permitAddMemo { get; set; }
        public string UnitLongName { get; set; }
        #endregion
    }
}

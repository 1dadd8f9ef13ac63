/*
 * Holds one contact entry in GuestC.Contacts, with code and display-value pairs for the leasing
 * agent and the action. ContactSeqNo reads 0 when unset, and ContactDate is a plain string.
 */
namespace Dorveren.PropMgmt.QuickTask.Model
{
    public class GCContact
    {
        #region "Constructor"
        #endregion

        #region "Data contract definitions"
        public int ContactSeqNo { get; set; }
        public string ContactType { get; set; }
        public string ContactDate { get; set; }
        public string LeasingAgentCode { get; set; }
        public string LeasingAgentName { get; set; }
        public string ActionCode { get; set; }
        public string ActionCodeValue { get; set; }
        public string mode { get; set; }
        public string Editable { get; set; }
        #endregion
    }
}

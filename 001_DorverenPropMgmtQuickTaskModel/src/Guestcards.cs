/*
 * Holds one row of a guest card list: the guest name, the status, and the PropertyId and
 * GuestCardNo pair that identifies the card. It also has string _permit members for add, edit,
 * delete, view and memo actions, and GuestCardNo reads 0 when unset.
 */
namespace Dorveren.PropMgmt.QuickTask.Model
{
    public class Guestcards
    {
        #region "Constructor"
        #endregion

        #region "Data contract definitions"

        public string GuestFirstName { get; set; }
        public string PropertyId { get; set; }
        public string GuestLastName { get; set; }
        public int GuestCardNo { get; set; }
        public string GuestStatus { get; set; }
        public string MemoTypeNeeded { get; set; }
        public string _permitAdd { get; set; }
        public string _permitEdit { get; set; }
        public string _permitDelete { get; set; }
        public string _permitView { get; set; }
        public string _permitMemos { get; set; }
        public string _permitAddMemo { get; set; }

        #endregion

        
    }
}

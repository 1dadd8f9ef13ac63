/*
 * Holds one comment kept in GuestC.Comments. The date, Editable and AddEdit are strings, not dates
 * or bools, so their allowed values come only from the code that sets them.
 */
namespace Dorveren.PropMgmt.QuickTask.Model
{
    public class GCComment
    {
        #region "Constructor"
        #endregion

        #region "Data contract definitions"
        public int CommentSeqno { get; set; }
        public string CommentDesc { get; set; }
        public string CommentDate { get; set; }
        public string CommentInitiator { get; set; }
        public string mode { get; set; }
        public string AddEdit { get; set; }
        public string Editable { get; set; }
        #endregion
    }
}

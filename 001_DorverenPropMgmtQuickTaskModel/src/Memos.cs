/*
 * Holds one memo list row with form codes, string dates, an int MemoId that reads 0 when unset,
 * and string _permit members. Unlike GCMemo, it has no guest card number or prompt details.
 */
namespace Dorveren.PropMgmt.QuickTask.Model
{
    public class Memos
    {
        #region "Constructor"
        #endregion

        #region "Data contract definitions"
        public string FormCode { get; set; }
        public string ActualFormCode { get; set; }
        public string FormDescription { get; set; }
        public string EffectiveDate { get; set; }
        public string ExpirationDate { get; set; }
        public int MemoId { get; set; }
        public string _permitAdd { get; set; }
        public string _permitEdit { get; set; }
        public string _permitDelete { get; set; }
        #endregion
    }
}

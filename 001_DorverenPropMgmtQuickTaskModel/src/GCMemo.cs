/*
 * Holds one memo identified by PropertyId, GuestCardNo and MemoId. Its dates are kept as strings
 * and its prompt answers as GCMemoDetail items.
 */
using System.Collections.Generic;

namespace Dorveren.PropMgmt.QuickTask.Model
{
    public class GCMemo
    {
        #region "Constructor"
        #endregion

        #region "Data contract definitions"
        public string PropertyId { get; set; }
        public int GuestCardNo { get; set; }
        public string FormCode { get; set; }
        /// <summary>
        /// FormCode and ActualFormCode are separate members, and nothing in the class derives one
        /// from the other.
        /// </summary>
        public string ActualFormCode { get; set; }
        public int MemoId { get; set; }

        public string FormDescription { get; set; }
        public string EffectiveDate { get; set; }
        public string ExpirationDate { get; set; }
        public string NotifyDate { get; set; }
        public string ActionDate { get; set; }
        public string FreeFormTextValue { get; set; }
        /// <summary>
        /// Null until a caller assigns a list of GCMemoDetail.
        /// </summary>
        public List<GCMemoDetail> GCMemoDetails { get; set; }
        public string mode { get; set; }
        public string _permitEdit { get; set; }
        #endregion
    }
}

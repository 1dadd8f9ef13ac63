/*
 * Holds one inventory receipt as a summary row. InventoryID is a string here, unlike the int
 * InventoryID in CurrInvReceiptDetails.
 */
namespace Dorveren.PropMgmt.QuickTask.Model
{
    public class InvReceipt
    {
        #region "Constructor"
        #endregion

        #region "Data contract definitions"
        public string InventoryID { get; set; }
        public string DocumentID { get; set; }
        public string VendorID { get; set; }
        public string VendorDesc { get; set; }
        public string POID { get; set; }
        public string AccountingDate { get; set; }
        /// <summary>
        /// TotalAmount is a float that reads 0 when unset.
        /// </summary>
        public float TotalAmount { get; set; }
        public string AllowDelete { get; set; }
        public string Key { get; set; }
        #endregion
    }
}

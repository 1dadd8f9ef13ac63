/*
 * Declares the same properties, with the same names and types, as CurrInvReceiptDetails, including
 * the ReceiptWHItem list, so values can be copied between the two member by member. It stores
 * values only, and ReceiptDetails is null until assigned.
 */
using System.Collections.Generic;

namespace Dorveren.PropMgmt.QuickTask.Model
{
    public class CurrSettingsDetails
    {
        #region "Constructor"
        #endregion

        #region "Data contract definitions"
        public string FormMode { get; set; }
        public string Key { get; set; }
        public string DocumentID { get; set; }
        public string VendorID { get; set; }
        public string VendorKey { get; set; }
        public string VendorName { get; set; }
        public string AccountingDate { get; set; }
        public bool Credit { get; set; }
        public decimal? ProrateAmount { get; set; }
        public decimal? TotalAmount { get; set; }
        public string TransType { get; set; }
        public List<ReceiptWHItem> ReceiptDetails { get; set; }
        public int InventoryID { get; set; }
        public string POID { get; set; }
        public string POComment { get; set; }
        public string POKey { get; set; }
        public bool DetailLineItems1For1 { get; set; }
        public bool AllowOverrideUnitCostAtReceiving { get; set; }
        public bool AllowQtyReceivedToExceedOrdered { get; set; }
        public bool BatchApproved { get; set; }
        public string BatchKey { get; set; }
        public string BatchID { get; set; }
        public bool ViewOnly { get; set; }
        public bool ValueInventory { get; set; }
        /// <summary>
        /// mode is a separate member from FormMode, and nothing in the class relates the two.
        /// </summary>
        public string mode { get; set; }
        public string PhysicalCount { get; set; }
        public bool TrackJobs { get; set; }
        /// <summary>
        /// The two classes share no base type, so adding or changing a member here does not change
        /// CurrInvReceiptDetails.
        /// </summary>
        public bool IsSimplifiedSetup { get; set; }
        
        #endregion
    }
}

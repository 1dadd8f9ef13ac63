/*
 * Holds one line of an inventory receipt, listed in CurrInvReceiptDetails.ReceiptDetails. It
 * covers the warehouse item, any PO line, job fields, expense and tax codes, quantities and
 * amounts. Most numeric and flag members are nullable, so null means not supplied and stays
 * distinct from zero or false. DetailLineItems1For1 and DropShip are plain bools that start false.
 * Nothing here derives one field from another.
 */
using System;

namespace Dorveren.PropMgmt.QuickTask.Model
{
    public class ReceiptWHItem
    {
        #region "Constructor"
        #endregion

        #region "Data contract definitions"
        public string WarehouseID { get; set; }
        public string ItemID { get; set; }
        public int InventorySeqNoValue { get; set; }
        public string WarehouseItemKey { get; set; }
        public decimal? QuantityEntered { get; set; }
        public bool? Deleted { get; set; }
        public string TranSubCode { get; set; }
        public bool? AllJobs { get; set; }
        public bool? JobClosed { get; set; }
        /// <summary>
        /// DetailLineItems1For1 is also on CurrInvReceiptDetails, and the two copies are
        /// independent.
        /// </summary>
        public bool DetailLineItems1For1 { get; set; }
        public string POID { get; set; }
        public string POKey { get; set; }
        public int? PoLine { get; set; }
        public string PoLineKey { get; set; }
        public string PropertyID { get; set; }
        public string PropertyKey { get; set; }
        public string JobActivityEstimateKey { get; set; }
        public string PostToClosedJobs { get; set; }
        public string PostNonExistingJAE { get; set; }
        public string CostLevel { get; set; }
        public string JobKey { get; set; }
        public bool DropShip { get; set; }
        public string ReserveNeededDate { get; set; }
        public string Job { get; set; }
        public string Phase { get; set; }
        public string Cost { get; set; }
        public string Type { get; set; }
        public string AccountGroup { get; set; }
        public string CostTypeCategory { get; set; }
        public string JobRelated { get; set; }
        public string ExpenseCode { get; set; }
        /// <summary>
        /// ExpenseCode/ExpenseCodePO, SalesTaxCode/SalesTaxCodePO and TaxPct/TaxPctPO are stored
        /// side by side, and the class does not choose between them.
        /// </summary>
        public string ExpenseCodePO { get; set; }
        public string AccountDescription { get; set; }
        public bool? WarehouseAccrueTax { get; set; }
        public bool? WarehouseAccrueTaxAsIs { get; set; }
        public string SalesTaxCode { get; set; }
        public string SalesTaxCodePO { get; set; }
        public string SalesTaxKey { get; set; }
        public decimal? TaxPct { get; set; }
        public decimal? TaxPctPO { get; set; }
        public decimal? TaxAmtValue { get; set; }
        public decimal? QuantityRemaining { get; set; }
        public decimal? QuantityOrdered { get; set; }
        /// <summary>
        /// The Display quantities are separate from QuantityRemaining and QuantityOrdered, and no
        /// conversion between them happens here.
        /// </summary>
        public decimal? QuantityRemainingDisplay { get; set; }
        public decimal? QuantityOrderedDisplay { get; set; }
        public decimal? QuantityOnHand { get; set; }
        public string UOM { get; set; }
        public decimal? UnitCost { get; set; }
        public decimal? OverheadAmount { get; set; }
        public decimal? ProrateAmount { get; set; }
        /// <summary>
        /// LineTotal is stored, not computed: UnitCost 2.50 with QuantityEntered 4 leaves LineTotal
        /// null rather than 10.00 until it is assigned.
        /// </summary>
        public decimal? LineTotal { get; set; }
        public bool? MissingGLData { get; set; }
        public string mode { get; set; }
        
        #endregion
    }
}

/*
 * Holds one item line of a WarehousePC, listed in WarehousePC.Items and linked to its header and
 * item by GUID strings.
 */
namespace Dorveren.PropMgmt.QuickTask.Model
{
    public class PCWarehouseItem
    {
        #region "Constructor"
        #endregion

        #region "Data contract definitions"
        public string DetailKeyGUID { get; set; }
        public string HeaderKeyGUID { get; set; }
        public int SeqNo { get; set; }
        public string ItemKeyGUID { get; set; }
        public string ItemID { get; set; }
        public string ItemDescription { get; set; }
        public float OldQuantity { get; set; }
        /// <summary>
        /// NewQuantity is null when unset. NewQuantitySet is a separate flag, and nothing here
        /// keeps the two in step.
        /// </summary>
        public float? NewQuantity { get; set; }
        public bool NewQuantitySet { get; set; }
        public float PhysicalCountUnitCost { get; set; }
        public string UOM { get; set; }
        public string OrderUOM { get; set; }
        public string StoreUOM { get; set; }
        public string IssueUOM { get; set; }
        /// <summary>
        /// The three conversion factors are ints, so they hold whole ratios only, and they read 0
        /// when unset.
        /// </summary>
        public int IssuePerStore { get; set; }
        public int IssuePerOrder { get; set; }
        public int StorePerOrder { get; set; }
        /// <summary>
        /// AdjustmentQuantity is stored as given and is not computed here from OldQuantity and
        /// NewQuantity.
        /// </summary>
        public float AdjustmentQuantity { get; set; }
        public string Bin { get; set; }
        #endregion

        
    }
}

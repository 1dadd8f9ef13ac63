/*
 * Holds the header of one WarehousePC with its item lines in Items as PCWarehouseItem. Items is
 * null until assigned. WarehouseID and WarehouseKeyGUID are stored separately, and nothing here
 * links them to a Warehouse.
 */
using System.Collections.Generic;

namespace Dorveren.PropMgmt.QuickTask.Model
{
    public class WarehousePC
    {
        #region "Constructor"
        #endregion

        #region "Data contract definitions"
        public string KeyGUID { get; set; }
        public int InventoryID { get; set; }
        public string DocumentID { get; set; }
        public string WarehouseKeyGUID { get; set; }
        public string WarehouseID { get; set; }
        public string WarehouseDescription { get; set; }
        public string AccountingDate { get; set; }
        public bool PostToGL { get; set; }
        public bool ValueInventory { get; set; }

        public List<PCWarehouseItem> Items { get; set; }

        #endregion
    }
}

/*
 * Holds one warehouse with its GUID keys, an IsPCInProgress flag that starts false, and a
 * WHItemCount that reads 0 when unset. The count is stored, not counted here.
 */
namespace Dorveren.PropMgmt.QuickTask.Model
{
    public class Warehouse
    {
        #region "Constructor"
        #endregion

        #region "Data contract definitions"
        public string WarehouseID { get; set; }
        public string WarehouseDesc { get; set; }
        public string KeyGUID { get; set; }
        public string PropertyGUID { get; set; }
        public bool IsPCInProgress { get; set; }

        public int WHItemCount { get; set; }

        #endregion
    }
}

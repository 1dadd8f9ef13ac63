/*
 * Holds one PO summary row: id, description, vendor and date as strings, a GUID key and a float
 * amount.
 */
namespace Dorveren.PropMgmt.QuickTask.Model
{
    public class PO
    {
        #region "Constructor"
        #endregion

        #region "Data contract definitions"
        public string POId { get; set; }
        public float POAmount { get; set; }
        public string PODesc { get; set; }
        public string KeyGUID { get; set; }
        public string PODate { get; set; }
        public string Vendor { get; set; }

        #endregion

        
    }
}

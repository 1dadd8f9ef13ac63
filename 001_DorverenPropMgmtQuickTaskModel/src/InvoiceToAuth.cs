/*
 * Holds one invoice as a selectable row: its GUID, id, vendor, dates as strings and a float
 * amount. The Selected flag starts false.
 */
namespace Dorveren.PropMgmt.QuickTask.Model
{
    public class InvoiceToAuth
    {
        #region "Constructor"
        #endregion

        #region "Data contract definitions"
        public string InvoiceGUID { get; set; }
        public string InvoiceID { get; set; }
        public string InvoiceDesc { get; set; }
        public string VendorID { get; set; }
        public string VendorShortName { get; set; }
        public string InvoiceDate { get; set; }
        public string DueDate { get; set; }
        public float InvoiceAmount { get; set; }
        public bool Selected { get; set; }
        #endregion
    }
}

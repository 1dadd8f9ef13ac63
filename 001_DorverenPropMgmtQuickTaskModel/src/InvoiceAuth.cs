/*
 * Holds a property, an expense code and a vendor, each as a code or id with a GUID string. The
 * IncludeAllProperties flag starts false, and nothing here relates it to PropertyID.
 */
using System;

namespace Dorveren.PropMgmt.QuickTask.Model
{
    public class InvoiceAuth
    {
        #region "Constructor"
        #endregion

        #region "Data contract definitions"
        public string PropertyID { get; set; }
        public string PropertyName { get; set; }
        public string PropertyGUID { get; set; }
        public string ExpenseCode { get; set; }
        public string ExpenseGUID { get; set; }
        public string VendorCode { get; set; }
        public string VendorName { get; set; }
        public Boolean IncludeAllProperties { get; set; }
        public string VendorGUID { get; set; }
        #endregion
    }
}

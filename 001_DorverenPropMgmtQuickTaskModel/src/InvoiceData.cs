/*
 * Holds one invoice header with vendor address fields, and its lines in DetailData as
 * InvoiceDetailData items. InvoiceAmount is stored, not summed from the lines, so the two can
 * differ unless the code that fills them keeps them equal. DetailData is null until assigned.
 */
using System;
using System.Collections.Generic;

namespace Dorveren.PropMgmt.QuickTask.Model
{
    public class InvoiceData
    {
        #region "Constructor"
        #endregion

        #region "Data contract definitions"
        public string Key { get; set; }
        public string InvoiceID { get; set; }
        public string InvoiceDesc { get; set; }
        public string VendorID { get; set; }
        public string VendorShortName { get; set; }
        public string InvoiceDate { get; set; }
        public string DueDate { get; set; }
        public float InvoiceAmount { get; set; }
        public string Type { get; set; }
        public string Status { get; set; }
        public string VendorAddress1 { get; set; }
        public string VendorAddress2 { get; set; }
        public string VendorCity { get; set; }
        public string VendorState { get; set; }
        public string VendorZip { get; set; }
        public List<InvoiceDetailData> DetailData { get; set; }
        #endregion
    }
}

/*
 * Holds one line for InvoiceData.DetailData: a key string, a description, and a float amount that
 * reads 0 when unset.
 */
namespace Dorveren.PropMgmt.QuickTask.Model
{
    public class InvoiceDetailData
    {
        #region "Constructor"
        #endregion

        #region "Data contract definitions"
        public string LineItemKey { get; set; }
        public string LineDesc { get; set; }
        public float LineItemAmount { get; set; }
        #endregion
    }
}

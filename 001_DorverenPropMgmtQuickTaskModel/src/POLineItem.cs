/*
 * Holds one PO line with its expense code and its MTD and YTD actual and budget figures.
 */
namespace Dorveren.PropMgmt.QuickTask.Model
{
    public class POLineItem
    {
        #region "Constructor"
        #endregion

        #region "Data contract definitions"
        public string LineItemDesc { get; set; }
        public string ItemKeyGUID { get; set; }
        public float LineItemAmt { get; set; }
        public string Property { get; set; }
        public string ExpenseCode { get; set; }
        public string ExpenseCodeDesc { get; set; }
        /// <summary>
        /// The four figures are floats stored as given, and nothing here computes them or compares
        /// them with LineItemAmt.
        /// </summary>
        public float MTDActual { get; set; }
        public float MTDBudget { get; set; }
        public float YTDActual { get; set; }
        public float YTDBudget { get; set; }
        public string TransDesc { get; set; }

        #endregion

        
    }
}

/*
 * Holds three boolean options that also appear by the same names in CurrInvReceiptDetails, and
 * each starts false.
 */
namespace Dorveren.PropMgmt.QuickTask.Model
{
    public class InventorySettings
    {
        #region "Constructor"
        #endregion

        #region "Data contract definitions"
        public bool TrackJobs { get; set; }
        public bool ValueInventory { get; set; }
        public bool IsSimplifiedSetup { get; set; }
        #endregion
    }
}

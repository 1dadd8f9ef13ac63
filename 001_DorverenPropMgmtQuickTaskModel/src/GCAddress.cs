/*
 * Holds one address and its contact details, and is referenced from GuestC.Address. Every member
 * is a settable value with no checks.
 */
namespace Dorveren.PropMgmt.QuickTask.Model
{
    public class GCAddress
    {
        #region "Constructor"
        #endregion

        #region "Data contract definitions"
        /// <summary>
        /// AddrId is an int and reads 0 when not set.
        /// </summary>
        public int AddrId { get; set; }
        public string AddrLine2 { get; set; }
        public string AddrLine3 { get; set; }
        public string AddrLine4 { get; set; }
        public string ZipCode { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Country { get; set; }
        public string Fax { get; set; }
        public string Phone1No { get; set; }
        public string Phone2No { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// PreferredContact and PreferredContactValue are stored side by side, and nothing here
        /// keeps the value in step with the code.
        /// </summary>
        public string PreferredContact { get; set; }
        public string PreferredContactValue { get; set; }
        public string Notes { get; set; }
        public string mode { get; set; }
        #endregion
    }
}

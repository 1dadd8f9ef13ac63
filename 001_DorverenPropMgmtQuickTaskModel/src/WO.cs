/*
 * Holds one WO summary row with its GUID key, number, title, priority, status and location ids as
 * strings.
 */
namespace Dorveren.PropMgmt.QuickTask.Model
{
    public class WO
    {
        #region "Constructor"
        #endregion

        #region "Data contract definitions"
        public string KeyGUID { get; set; }
        public string WONumber { get; set; }
        public string WOTitle { get; set; }
        public string Priority { get; set; }
        public string Status { get; set; }
        public string SubmittedOn { get; set; }
        public string PropertyId { get; set; }
        public string BldgId { get; set; }
        public string UnitId { get; set; }
        /// <summary>
        /// ResiId is an int here and reads 0 when unset, while CurrWODetails keeps ResiId as a
        /// string.
        /// </summary>
        public int ResiId { get; set; }
        public string CreateType { get; set; }

        #endregion

        
    }
}

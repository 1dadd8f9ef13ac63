/*
 * Declares UnitListSortOrder, which Availabilty.SortOrder uses, and a ProfileSetting class made
 * only of settable string members.
 */
using System.Runtime.CompilerServices;

namespace Dorveren.PropMgmt.QuickTask.Model
{
    public enum UnitListSortOrder
    {
        /// <summary>
        /// Numbering starts at 1, so the later members take 2 to 5 and the default value 0 has no
        /// name. Code that casts stored numbers to this enum must match these values.
        /// </summary>
        TypePlusDaysVacant =1,
        TypePlusExpectReadyDate,
        TypePlusMarketRent,
        TypePlusID,
        ID
    }
    public class ProfileSetting
    {
        #region "Constructor"
        #endregion

        #region "Data contract definitions"
        /// <summary>
        /// Every member is a string that starts null, and the class has no other logic.
        /// </summary>
        public string ti { get; set; }
        public string cn { get; set; }
        public string ci { get; set; }
        public string cs { get; set; }
        public string iu { get; set; }
        public string pu { get; set; }
        public string oa { get; set; }
        public string ot { get; set; }
        public string or { get; set; }
        public string ru { get; set; }
        public string ev { get; set; }
        public string v { get; set; }
        public string dt { get; set; }

        #endregion
    }
}

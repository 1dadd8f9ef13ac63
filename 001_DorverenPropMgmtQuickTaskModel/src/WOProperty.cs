/*
 * Holds one property with its GUID key, id, name and display options, plus a string _permitGCAdd
 * member.
 */
namespace Dorveren.PropMgmt.QuickTask.Model
{
    public class WOProperty
    {
        #region "Constructor"
        /// <summary>
        /// Empty, so all members start null.
        /// </summary>
        public WOProperty()
        {

        }

        #endregion

        #region "Data contract definitions"
        public string KeyGUID { get; set; }
        public string PropertyId { get; set; }
        public string PropertyName { get; set; }
        public string UnitLongName { get; set; }
        /// <summary>
        /// UseBldgNumber and TrackAmenities are strings here but Boolean in Availabilty, so copying
        /// between the two needs conversion.
        /// </summary>
        public string UseBldgNumber { get; set; }
        public string _permitGCAdd { get; set; }
        public string TrackAmenities { get; set; }

        #endregion
    }
}

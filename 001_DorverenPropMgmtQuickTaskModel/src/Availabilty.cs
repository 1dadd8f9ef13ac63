/*
 * Carries the inputs for a unit availability lookup on one property, plus an optional Unit in
 * UnitDetail for one unit's details. It only stores values and has no behaviour of its own.
 */
using System;

namespace Dorveren.PropMgmt.QuickTask.Model
{
    public class Availabilty
    {
        #region "Constructor"
        #endregion

        #region "Data contract definitions"
        public string PropertyId { get; set; }
        public string PropertyName { get; set; }
        public string UnitLongName { get; set; }
        public Boolean UseBldgNumber { get; set; }
        public Boolean TrackAmenities { get; set; }
        public string UnitType { get; set; }
        public string UnitSubType { get; set; }
        public string Bedrooms { get; set; }
        /// <summary>
        /// Reads 0 when never set, and 0 is not a named UnitListSortOrder member because that enum
        /// starts at 1.
        /// </summary>
        public UnitListSortOrder SortOrder { get; set; }
        public Boolean IncludeNA { get; set; }
        public Boolean IncludeVA { get; set; }
        public Unit UnitDetail { get; set; }
        #endregion
    }
}

/*
 * Holds one amenity of a Unit as a code and a description, with a CodeFilter flag that starts
 * false.
 */
using System;

namespace Dorveren.PropMgmt.QuickTask.Model
{
    public class UnitAmenityList
    {
        #region "Constructor"
        #endregion

        #region "Data contract definitions"
        public string AmenityCode { get; set; }
        public string AmenityDesc { get; set; }
        public Boolean CodeFilter { get; set; }

        #endregion
    }
}

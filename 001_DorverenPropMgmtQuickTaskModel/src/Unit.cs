/*
 * Holds one unit's details, identified by PropertyId, BldgId and UnitId, with its amenities in
 * AmenityList. Availabilty.UnitDetail holds one of these.
 */
using System.Collections.Generic;

namespace Dorveren.PropMgmt.QuickTask.Model
{
    public class Unit
    {
        #region "Constructor"
        #endregion

        #region "Data contract definitions"
        public string BldgId { get; set; }
        public string PropertyId { get; set; }
        public string UnitId { get; set; }
        public string UnitType { get; set; }
        public string UnitAddress { get; set; }
        public string UnitSubType { get; set; }
        public string UnitOccuStatus { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        /// <summary>
        /// MarketRent is a float that reads 0 when unset, while Bedrooms and Bathrooms are strings.
        /// </summary>
        public float MarketRent { get; set; }
        /// <summary>
        /// The four dates are strings, with no parsing or ordering checks here.
        /// </summary>
        public string VacateDate { get; set; }
        public string ExpectedMoveOutDate { get; set; }
        public string ExpectedTransferDate { get; set; }
        public string ExpectedMakeReadyDate { get; set; }
        /// <summary>
        /// Null until a caller assigns a list of UnitAmenityList.
        /// </summary>
        public List<UnitAmenityList> AmenityList { get; set; }
        public string Bedrooms { get; set; }
        public string Bathrooms{get;set;}
        public string UnitStatus { get; set; }
        #endregion

        
    }
}

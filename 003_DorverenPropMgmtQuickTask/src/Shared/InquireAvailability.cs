/*
 * Fills a caller-supplied availability object in place. The property identity and display options
 * come from the arguments. Bedrooms, UnitType and UnitSubType are reset to empty strings,
 * IncludeVA is set true, IncludeNA false, and sorting goes to UnitListSortOrder.ID.
 */
using Dorveren.PropMgmt.QuickTask.Model;

namespace Dorveren.PropMgmt.QuickTask.Shared
{
    public class InquireAvailability
    {
        public InquireAvailability()
        {

        }

        /// <summary>
        /// AvailabilityParams must be non-null, because it is mutated directly and nothing is
        /// returned.
        /// </summary>
        public void InitializeAvailability(string PID, string PropertyName, bool UseBldgNumber, string UnitLongName, bool TrackAmenities, Availabilty AvailabilityParams)
        {
            AvailabilityParams.PropertyId = PID;
            AvailabilityParams.PropertyName = PropertyName;
            AvailabilityParams.UseBldgNumber = UseBldgNumber;
            AvailabilityParams.UnitLongName = UnitLongName;
            AvailabilityParams.TrackAmenities = TrackAmenities;

            AvailabilityParams.Bedrooms = "";

            AvailabilityParams.IncludeNA = false;
            AvailabilityParams.IncludeVA = true;

            AvailabilityParams.UnitSubType = "";
            AvailabilityParams.UnitType = "";
            AvailabilityParams.SortOrder = UnitListSortOrder.ID;
        }
    }
}

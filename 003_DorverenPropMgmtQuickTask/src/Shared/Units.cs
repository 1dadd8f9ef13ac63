/*
 * Maps JSON unit records into Model.Unit objects and derives a sorted, de-duplicated amenity list
 * from them. GetUnitsList appends units to a caller-supplied list. When the constructor's Web API
 * version is 4 or higher and the caller asks for additional data, it also reads address, rent,
 * status, date, room and amenity fields. GetUniqueAmenitiesList works over units filled that way,
 * since amenity lists are filled only in that branch. UnitAmenityListComparer supplies value
 * equality for amenities over code, description and filter.
 */
using System;
using Android.Widget;
using Android.App;
using Android.Views;
using Android.OS;
using Android.Util;
using Android.Graphics;
using System.Collections.Generic;
using System.Json;

using Dorveren.IPM.QuickTask.DataAccess;
using Dorveren.PropMgmt.QuickTask.Model;
using System.Linq;

namespace Dorveren.PropMgmt.QuickTask.Shared
{
  public class Units
  {
    int WebAPIVersion;

    public Units(int apiversion)
    {
      WebAPIVersion = apiversion;
    }

    /// <summary>
    /// bCaptureAdditional defaults to false, so callers that omit it get only the five identifying
    /// fields whatever the API version.
    /// </summary>
    public List<Dorveren.PropMgmt.QuickTask.Model.Unit> GetUnitsList(String sResponseMessage, List<Dorveren.PropMgmt.QuickTask.Model.Unit> Units, Boolean bCaptureAdditional = false)
    {
      System.Json.JsonValue outData = System.Json.JsonValue.Parse(sResponseMessage);
      foreach (JsonValue item in outData)
      {
        if (Units != null)
        {
          Dorveren.PropMgmt.QuickTask.Model.Unit unit = new Model.Unit()
          {
            PropertyId = (String)item["PropertyId"],
            BldgId = (String)item["BldgId"],
            UnitType = (String)item["UnitType"],
            UnitId = (string)item["UnitId"],
            UnitAddress = (string)item["UnitAddress"],
          };
          if (WebAPIVersion >= 4 && bCaptureAdditional)
          {
            unit.City = (String)item["City"];
            unit.State = (String)item["State"];
            unit.Zip = (String)item["Zip"];
            unit.MarketRent = (float)item["MarketRent"];
            unit.UnitOccuStatus = (String)item["UnitOccuStatus"];
            unit.UnitStatus = (String)item["UnitStatus"];
            // Optional fields are copied only when their value is non-null, leaving the model
            // default otherwise.
            if (item["UnitSubType"] != null)
            {
              unit.UnitSubType = (String)item["UnitSubType"];
            }
            if (item["ExpectedMoveOutDate"] != null)
            {
              unit.ExpectedMoveOutDate = (String)item["ExpectedMoveOutDate"];
            }
            if (item["ExpectedTransferDate"] != null)
            {
              unit.ExpectedTransferDate = (String)item["ExpectedTransferDate"];
            }
            if (item["VacateDate"] != null)
            {
              unit.VacateDate = (String)item["VacateDate"];
            }
            if (item["ExpectedMakeReadyDate"] != null)
            {
              unit.ExpectedMakeReadyDate = (String)item["ExpectedMakeReadyDate"];
            }
            if (item["Bedrooms"] != null)
            {
              unit.Bedrooms = (String)item["Bedrooms"];
            }
            if (item["Bathrooms"] != null)
            {
              unit.Bathrooms = (String)item["Bathrooms"];
            }
            if (item["AmenityList"] != null)
            {
              // The unit was created just above, so this creates the list unless Model.Unit
              // already initialises it; one entry per AmenityList element is then appended in
              // order.
              if (unit.AmenityList == null)
              {
                unit.AmenityList = new List<UnitAmenityList>();
              }
              for (int i = 0; i < item["AmenityList"].Count; i++)
              {
                UnitAmenityList amenity = new UnitAmenityList()
                {
                  AmenityCode = (String)item["AmenityList"][i]["AmenityCode"],
                  AmenityDesc = (String)item["AmenityList"][i]["AmenityDesc"],
                };
                unit.AmenityList.Add(amenity);
                amenity = null;
              }
            }
          }

          Units.Add(unit);
          unit = null;
        }
      }
      return Units;
    }

    /// <summary>
    /// Keeps the first amenity seen for each AmenityCode across all units, in unit order, then
    /// sorts the result by AmenityDesc. The returned items are the same objects held in the units'
    /// lists.
    /// </summary>
    public List<UnitAmenityList> GetUniqueAmenitiesList(List<Model.Unit> unitlist)
    {
      List<UnitAmenityList> ll = new List<UnitAmenityList>();
      foreach (var item in unitlist)
      {
        if (item.AmenityList != null && item.AmenityList.Count > 0)
        {
          // The filter is evaluated lazily, element by element, after earlier adds, so a code
          // repeated inside one unit's list is also dropped. Example: unit A has P1 Pool and G1
          // Gym, and unit B has P1 Spa and D1 Deck. The result is D1 Deck, G1 Gym, P1 Pool, and P1
          // Spa is discarded.
          foreach (var amenity in item.AmenityList.Where(x => !ll.Select(o => o.AmenityCode).Contains(x.AmenityCode)))
          {
            ll.Add(amenity);
          }
        }
      }
      return ll.OrderBy(o => o.AmenityDesc).ToList();
    }
  }
  /// <summary>
  /// Equality needs all three fields to match, so two amenities with the same code but different
  /// descriptions are distinct here, unlike in GetUniqueAmenitiesList.
  /// </summary>
  public class UnitAmenityListComparer : IEqualityComparer<UnitAmenityList>
  {
    // Amenities are equal if their codes, descriptions and code filters are equal.
    public bool Equals(UnitAmenityList x, UnitAmenityList y)
    {

      //Check whether the compared objects reference the same data.
      if (Object.ReferenceEquals(x, y)) return true;

      //Check whether any of the compared objects is null.
      if (Object.ReferenceEquals(x, null) || Object.ReferenceEquals(y, null))
        return false;

      //Check whether the lists' properties are equal.
      return x.AmenityCode.Equals(y.AmenityCode) && x.AmenityDesc.Equals(y.AmenityDesc) && x.CodeFilter.Equals(y.CodeFilter);
    }

    // If Equals() returns true for a pair of objects 
    // then GetHashCode() must return the same value for these objects.

    public int GetHashCode(UnitAmenityList obj)
    {
      //Get hash code for the AmenityCode field if it is not null.
      int hashAmenityCode = obj.AmenityCode == null ? 0 : obj.AmenityCode.GetHashCode();

      //Get hash code for the AmenityDesc field.
      int hashAmenityDesc = obj.AmenityDesc == null ? 0 : obj.AmenityDesc.GetHashCode();

      //Get hash code for the CodeFilter field.
      int hashCodeFilter = obj.CodeFilter.GetHashCode();

      //Calculate the hash code for the lists.
      return hashAmenityCode ^ hashAmenityDesc ^ hashCodeFilter;
    }
  }
}

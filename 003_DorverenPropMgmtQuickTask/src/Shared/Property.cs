/*
 * Converts JSON response strings into property models. GetPropertiesList appends WOProperty
 * objects to the caller's list, while GetPropertyPolicies returns a fresh list of
 * PropertyPolicies. The Web API version given to the constructor decides whether newer fields are
 * read.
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

namespace Dorveren.PropMgmt.QuickTask.Shared
{
  public class Property
  {
    /// <summary>
    /// Set once by the constructor and compared against 4 to decide whether TrackAmenities is read.
    /// </summary>
    int WebAPIVersion;

    public Property(int apiversion)
    {
      WebAPIVersion = apiversion;
    }

    public List<WOProperty> GetPropertiesList(String sResponseMessage, List<WOProperty> WOProperties)
    {
      WOProperty Property = null;

      foreach (JsonValue item in System.Json.JsonValue.Parse(sResponseMessage))
      {
        Property = new WOProperty()
        {
          PropertyId = (String)item["PropertyId"],
          PropertyName = (String)item["PropertyName"],
          KeyGUID = (String)item["KeyGUID"],
          UnitLongName = (String)item["UnitLongName"],
          UseBldgNumber = (String)item["UseBldgNumber"],
          _permitGCAdd = (String)item["_permitGCAdd"],

        };
        // TrackAmenities is read only for version 4 or later and only when its value is not null;
        // otherwise the property keeps the model's default.
        if (WebAPIVersion >= 4)
        {
          if (item["TrackAmenities"] != null)
          {
            Property.TrackAmenities = (String)item["TrackAmenities"];
          }
        }
        if (WOProperties != null)
        {
          WOProperties.Add(Property);
        }
      }
      return WOProperties;
    }

    public List<PropertyPolicies> GetPropertyPolicies(String sResponseMessage, List<PropertyPolicies> PropertyPolicies)
    {
      System.Json.JsonValue properties = System.Json.JsonValue.Parse(sResponseMessage);

      if (properties != null)
      {
        // The incoming list is dropped, not appended to: a successful parse returns a new list, so
        // entries passed in are not kept. If the parse yields null, the argument comes back
        // unchanged.
        PropertyPolicies = null;
        PropertyPolicies = new List<PropertyPolicies>();
        for (int items = 0; items < properties.Count; items++)
        {
          PropertyPolicies policies = new PropertyPolicies()
          {
            PropertyId = (String)properties[items]["PropertyId"],
            PolicyCode = (String)properties[items]["PolicyCode"],
            PropertyType = (String)properties[items]["PropertyType"],
            PolicyNo = (String)properties[items]["PolicyNo"],
            PolicyValue = (String)properties[items]["PolicyValue"],

          };
          PropertyPolicies.Add(policies);
          policies = null;
        }
      }
      return PropertyPolicies;
    }
  }
}

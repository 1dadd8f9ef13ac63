/*
 * Parses a JSON response string holding an array of building records and appends one
 * Model.Building per element, with its property id, building id and description, to a list the
 * caller supplies and then gets back.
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
  public class Building
  {
    public Building()
    {
    }

    public List<Dorveren.PropMgmt.QuickTask.Model.Building> GetBuildingsList(String sResponseMessage, List<Dorveren.PropMgmt.QuickTask.Model.Building> Bldgs)
    {
      System.Json.JsonValue outData = System.Json.JsonValue.Parse(sResponseMessage);
      foreach (JsonValue item in outData)
      {
        // With a null list the response is still parsed and walked, but nothing is added and null
        // is returned.
        if (Bldgs != null)
        {
          Bldgs.Add(new Dorveren.PropMgmt.QuickTask.Model.Building()
          {
            PropertyId = (String)item["PropertyId"],
            BldgId = (String)item["BldgId"],
            BldgDesc = (String)item["BldgDesc"],

          });
        }
      }
      return Bldgs;
    }
  }
}

/*
 * Parses a JSON array from a server response into Model.Location entries with property, GUID and
 * description, and appends them to the caller's list, returning that same list. A null list
 * returns null after the text is parsed.
 */
using System;
using System.Collections.Generic;
using System.Json;
using Dorveren.PropMgmt.QuickTask.Model;

namespace Dorveren.PropMgmt.QuickTask.Shared
{
    public class Location
    {
        public Location()
        {
        }

        public List<Dorveren.PropMgmt.QuickTask.Model.Location> GetLocationsList(String sResponseMessage, List<Dorveren.PropMgmt.QuickTask.Model.Location> Locations)
        {
            foreach (JsonValue item in JsonValue.Parse(sResponseMessage))
            {
                if (Locations != null)
                {
                    Locations.Add(new Dorveren.PropMgmt.QuickTask.Model.Location { PropertyId = (string)item["PropertyId"], LocationGUID = (string)item["LocationGUID"], LocationDesc = (string)item["LocationDesc"] });
                }
            }

            return Locations;
        }
    }
}

/*
 * Parses a JSON array from a server response into Model.EmployeeVendor entries with assigned-to
 * GUID, type and value, and appends them to the caller's list, returning that same list. A null
 * list returns null, though the text is still parsed.
 */
using System;
using System.Collections.Generic;
using System.Json;
using Dorveren.PropMgmt.QuickTask.Model;

namespace Dorveren.PropMgmt.QuickTask.Shared
{
    public class EmployeeVendor
    {
        public EmployeeVendor()
        {
        }

        public List<Dorveren.PropMgmt.QuickTask.Model.EmployeeVendor> GetEmployeeVendorsList(String sResponseMessage, List<Dorveren.PropMgmt.QuickTask.Model.EmployeeVendor> EmployeeVendors)
        {
            foreach (JsonValue item in JsonValue.Parse(sResponseMessage))
            {
                if (EmployeeVendors != null)
                {
                    EmployeeVendors.Add(new Dorveren.PropMgmt.QuickTask.Model.EmployeeVendor { AssignedToGUID = (string)item["AssignedToGUID"], AssignedToType = (string)item["AssignedToType"], AssignedToValue = (string)item["AssignedToValue"] });
                }
            }

            return EmployeeVendors;
        }
    }
}

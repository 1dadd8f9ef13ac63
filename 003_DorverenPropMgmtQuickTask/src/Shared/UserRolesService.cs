/*
 * Parses a JSON array of role entries into UserRole objects, each holding a role name and a
 * membership flag, and appends them to a caller-supplied list.
 */
using Dorveren.PropMgmt.QuickTask.Model;
using System;
using System.Collections.Generic;
using System.Json;

namespace Dorveren.PropMgmt.QuickTask.Shared
{
    public class UserRolesService : IDisposable
    {
        public UserRolesService()
        {
           
        }       

        public List<UserRole> GetUserRoles(string sResponseMessage, List<UserRole> UserRolesList)
        {
            JsonValue json = JsonValue.Parse(sResponseMessage);
            foreach (JsonValue IR in json)
            {
                // With a null list every element is skipped and null is returned.
                if (UserRolesList != null)
                {
                    UserRolesList.Add(new UserRole
                    {
                        Role = (string)IR["Role"],
                        IsInRole = (bool)IR["IsInRole"]
                    });
                }
            }
            return UserRolesList;
        }
      
        public void Dispose()
        {
           
        }
    }
}

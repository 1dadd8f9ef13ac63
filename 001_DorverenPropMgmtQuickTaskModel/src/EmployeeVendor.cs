/*
 * Holds one assignee choice as a GUID string, a type string and a display value, with no checks on
 * any of them.
 */
namespace Dorveren.PropMgmt.QuickTask.Model
{
    public class EmployeeVendor
    {
        #region "Constructor"
        #endregion

        #region "Data contract definitions"
        public string AssignedToGUID { get; set; }
        public string AssignedToType { get; set; }
        public string AssignedToValue { get; set; }
        #endregion

        
    }
}

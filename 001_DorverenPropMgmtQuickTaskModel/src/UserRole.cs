/*
 * Pairs a role name string with an IsInRole flag that starts false.
 */
namespace Dorveren.PropMgmt.QuickTask.Model
{
    public class UserRole
    {
        #region "Constructor"
        #endregion

        #region "Data contract definitions"
        public string Role { get; set; }
        public bool IsInRole { get; set; }
        #endregion

        
    }
}

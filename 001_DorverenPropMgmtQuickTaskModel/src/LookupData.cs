/*
 * Holds one generic lookup entry as Id, display Value and MoreInfo strings, all unchecked.
 */
namespace Dorveren.PropMgmt.QuickTask.Model
{
    public class LookupData
    {
        #region "Constructor"
        #endregion

        #region "Data contract definitions"
        public string Id { get; set; }
        public string Value { get; set; }
        public string MoreInfo { get; set; }
        #endregion
        
    }


}

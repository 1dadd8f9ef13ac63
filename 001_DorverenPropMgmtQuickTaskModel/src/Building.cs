/*
 * Holds one building record as three plain strings: its id, the property id it belongs to, and a
 * description, with no checks on any of them.
 */
namespace Dorveren.PropMgmt.QuickTask.Model
{
    public class Building
    {
        #region "Constructor"
        #endregion

        #region "Data contract definitions"
        public string BldgId { get; set; }
        public string PropertyId { get; set; }
        public string BldgDesc { get; set; }

        #endregion

        
    }
}

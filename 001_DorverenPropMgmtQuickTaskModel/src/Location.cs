/*
 * Holds one location within a property, keyed by a GUID string.
 */
namespace Dorveren.PropMgmt.QuickTask.Model
{
    public class Location
    {
        #region "Constructor"
        /// <summary>
        /// Does nothing beyond default initialisation, so every string starts null.
        /// </summary>
        public Location()
        {

        }
        #endregion

        #region "Data contract definitions"
        public string LocationGUID { get; set; }
        public string PropertyId { get; set; }
        public string LocationDesc { get; set; }
       
        #endregion

        
    }
}

/*
 * Holds the name, value, domain and path of one cookie as plain strings, with no encoding or
 * checks.
 */
namespace Dorveren.PropMgmt.QuickTask.Model
{
    public class QTCookie
    {
        #region "Constructor"
        #endregion

        #region "Data contract definitions"
        public string Name { get; set; }
        public string Value { get; set; }
        public string Domain { get; set; }
        public string Path { get; set; }

        #endregion

        
    }
}

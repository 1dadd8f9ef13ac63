/*
 * Holds one policy entry for a property as code, number and value strings, alongside the property
 * id and type.
 */
namespace Dorveren.PropMgmt.QuickTask.Model
{
    public class PropertyPolicies
    {
        #region "Constructor"
        #endregion

        #region "Data contract definitions"
        public string PropertyId { get; set; }
        public string PropertyType { get; set; }
        public string PolicyCode { get; set; }
        public string PolicyNo { get; set; }
        public string PolicyValue { get; set; }

        #endregion

        
    }
}

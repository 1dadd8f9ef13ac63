/*
 * Defines one SQLite row per tenant, keyed by TenantID, with declared column sizes for name and
 * auth JSON.
 */
using SQLite;

namespace Dorveren.IPM.QuickTask.DataAccess
{
    [Table("QTProfileData")]
    public class QTProfileData
    {
        [PrimaryKey]
        public string TenantID { get; set; }
        [MaxLength(200)]
        public string ProfileName { get; set; }
        [MaxLength(500)]
        public string AuthJSONData { get; set; }
    }
}

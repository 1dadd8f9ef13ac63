/*
 * Pairs an image GUID string with an int sequence number that reads 0 when not set.
 */
namespace Dorveren.PropMgmt.QuickTask.Model
{
    public class EntityImages
    {
        #region "Constructor"
        #endregion

        #region "Data contract definitions"
        public int SeqNo { get; set; }
        public string ImageGUID { get; set; }

        #endregion
    }
}

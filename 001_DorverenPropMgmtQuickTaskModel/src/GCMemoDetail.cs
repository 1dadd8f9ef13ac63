/*
 * Describes one prompt of a memo form and holds its answer in PromptValue. Limits such as
 * MinValue, MaxValue, IsRequired and ValueLength are only stored here and are not applied.
 */
namespace Dorveren.PropMgmt.QuickTask.Model
{
    public class GCMemoDetail
    {
        #region "Constructor"
        #endregion

        #region "Data contract definitions"
        public int PromptSeqNo { get; set; }
        public string PromptLabel { get; set; }
        public string PromptDataType { get; set; }
        public string TableCode { get; set; }
        public string TableCodeValue { get; set; }
        public int ValueLength { get; set; }
        public string IsRequired { get; set; }
        /// <summary>
        /// MinValue and MaxValue are strings, so they compare as text against PromptValue unless
        /// the caller converts them.
        /// </summary>
        public string MinValue { get; set; }
        public string MaxValue { get; set; }
        public string DisplayMessage { get; set; }
        public string TopicKey { get; set; }
        public string PromptValue { get; set; }
        public int DisplayOrder { get; set; }
        public int SearchItemSeqNo { get; set; }
        public int FormCopy { get; set; }

        #endregion
    }
}

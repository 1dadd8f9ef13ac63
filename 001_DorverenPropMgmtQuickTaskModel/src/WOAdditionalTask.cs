/*
 * Holds one extra task of a WO, listed in CurrWODetails.AdditionalTasks, with type, item, problem
 * and assignee as key and display-value pairs.
 */
namespace Dorveren.PropMgmt.QuickTask.Model
{
    public class WOAdditionalTask
    {
        #region "Constructor"
        #endregion

        #region "Data contract definitions"
                public string TypeKey { get; set; }
        public string TypeValue { get; set; }
        public string ItemKey { get; set; }
        public string ItemValue { get; set; }
        public string ProblemKey { get; set; }
        public string ProblemValue { get; set; }
        public string TaskTitle { get; set; }
        public string TaskDesc { get; set; }
        public string TaskComment { get; set; }
        /// <summary>
        /// AddEdit, WOTaskKeyGUID and mode are separate strings that start null, and nothing in the
        /// class sets or checks them.
        /// </summary>
        public string AddEdit { get; set; }
        public string WOTaskKeyGUID { get; set; }
        public string AssignedToValue { get; set; }
        public string AssignedToKey { get; set; }
        public string mode { get; set; }

        #endregion
    }
}

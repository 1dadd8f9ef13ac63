/*
 * Carries the content of one WO: identifiers, priority, and type, item and problem as key/value
 * pairs, along with location, resident, task text and assignee. Further tasks are kept as
 * WOAdditionalTask items. Each pair stores a key beside its display value, and nothing here keeps
 * the two consistent. AdditionalTasks is null until a caller assigns a list.
 */
using System.Collections.Generic;

namespace Dorveren.PropMgmt.QuickTask.Model
{
    public class CurrWODetails
    {
        #region "Constructor"
        
        #endregion

        #region "Data contract definitions"
        public string KeyGUID { get; set; }
        public string DetailGUID { get; set; }
        public string WONumber { get; set; }
        public string SubmittedOn { get; set; }
        public string PriorityCode { get; set; }
        public string PriorityValue { get; set; }
        public string TypeKey { get; set; }
        public string TypeValue { get; set; }
        public string ItemKey { get; set; }
        public string ItemValue { get; set; }
        public string ProblemKey { get; set; }
        public string ProblemValue { get; set; }
        public string PropertyId { get; set; }
        public string PropertyName { get; set; }
        public string Location { get; set; }
        public string LocationDesc { get; set; }
        public string LocationGUID { get; set; }
        public string BldgId { get; set; }
        public string UnitId { get; set; }
        public string ResiId { get; set; }
        public string ResidentName { get; set; }
        public string ResidentKey { get; set; }
        public string WOTitle { get; set; }
        public string WOComment { get; set; }
        public string TaskTitle { get; set; }
        public string TaskDesc { get; set; }
        public string TaskComment { get; set; }
        /// <summary>
        /// Pets and Permission are bool here but string in Tasks, so values passed between the two
        /// classes need conversion.
        /// </summary>
        public bool Pets { get; set; }
        public bool Permission { get; set; }
        public string AssignedToValue { get; set; }
        public string AssignedToKey { get; set; }
        /// <summary>
        /// Each WOAdditionalTask repeats the type, item, problem and assignee pairs for its own
        /// task.
        /// </summary>
        public List<WOAdditionalTask> AdditionalTasks { get; set; }
        
        #endregion


        
        
    }
}

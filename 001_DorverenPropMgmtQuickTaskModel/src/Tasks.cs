/*
 * Holds one WO task row: header and detail GUIDs, WO and location fields, the assigned employee,
 * time entry figures and closing details. Pets and Permission are strings here, unlike the bools
 * in CurrWODetails.
 */
using System;

namespace Dorveren.PropMgmt.QuickTask.Model
{
    public class Tasks
    {
        #region "Constructor"
        #endregion

        #region "Data contract definitions"
        public string HeaderGUID { get; set; }
        public string DetailGUID { get; set; }
        public string WONumber { get; set; }
        public string WOTitle { get; set; }
        public string Priority { get; set; }
        public string Status { get; set; }
        public string SubmittedOn { get; set; }
        public string PropertyId { get; set; }
        public string PropertyName { get; set; }
        public string BldgId { get; set; }
        public string UnitId { get; set; }
        public string Location { get; set; }
        public string WOComment { get; set; }
        public string Pets { get; set; }
        public string Permission { get; set; }
        public string TaskTitle { get; set; }
        public string TaskDesc { get; set; }
        public string TaskComment { get; set; }
        public string EmployeeGUID { get; set; }
        public string EmployeeId { get; set; }
        public string EmployeeFirst { get; set; }
        public string EmployeeLast { get; set; }
        public string TaskCreated { get; set; }
        /// <summary>
        /// Hours, rates and costs are stored floats, and nothing here computes LaborCost.
        /// RegularHours 2 at RegularRate 20 does not make LaborCost 40 in this class.
        /// </summary>
        public float RegularHours { get; set; }
        public float OvertimeHours { get; set; }
        public float RegularRate { get; set; }
        public float OvertimeRate { get; set; }
        public float MaterialCost { get; set; }
        public float LaborCost { get; set; }
        public string BillableYN { get; set; }
        public string TimeEntryComment { get; set; }
        /// <summary>
        /// ClosedOnDate and ClosedOnTime are strings kept beside the DateTime ClosedOnDateTime,
        /// which reads DateTime.MinValue when unset. Nothing here keeps them in step.
        /// </summary>
        public string ClosedOnDate { get; set; }
        public string ClosedOnTime { get; set; }
        public string ClosingComment { get; set; }
        public DateTime ClosedOnDateTime { get; set; }
        public bool CurrentLastOpenTask { get; set; }
        public string HeaderClosingComments { get; set; }
        #endregion

        
    }
}

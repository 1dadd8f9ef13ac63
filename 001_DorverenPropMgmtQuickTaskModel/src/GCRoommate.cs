/*
 * Holds one occupant name in GuestC.Roommates with a Primary flag. Nothing here stops more than
 * one roommate in a list from having Primary set to true.
 */
using System;

namespace Dorveren.PropMgmt.QuickTask.Model
{
    public class GCRoommate
    {
        #region "Constructor"
        #endregion

        #region "Data contract definitions"
        public int GuestOccuSeqNo { get; set; }
        public string OccuSalutaion { get; set; }
        public string OccuFirstName { get; set; }
        public string OccuMiddleName { get; set; }
        public string OccuLastName { get; set; }
        public string mode { get; set; }
        public Boolean Primary { get; set; }
        public string AddEdit { get; set; }
        #endregion
    }
}

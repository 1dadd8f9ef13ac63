/*
 * Binds a list of additional work-order tasks to an Android list, showing each task's title in a
 * row inflated from the AdditionalTaskListItem layout. The list passed to the constructor is held
 * by reference in a public field, so Count, the indexer and GetView all read whatever that list
 * holds at the time.
 */
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
    public class AdditionalTaskListAdapter : BaseAdapter<Model.WOAdditionalTask>
    {
        Activity context;
        public List<Model.WOAdditionalTask> AdditionalTasksData;
        public AdditionalTaskListAdapter(Activity context, List<Model.WOAdditionalTask> alldata)
        {
            this.context = context;
            AdditionalTasksData = alldata;
        }
        public override int Count
        {
            get { return AdditionalTasksData.Count; }
        }

        public override long GetItemId(int position)
        {
            // The row position doubles as the item id, so an item's id changes whenever the list
            // is reordered or has entries inserted or removed.
            return position;
        }

        public override Model.WOAdditionalTask this[int position]
        {
            get { return AdditionalTasksData[position]; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            Dorveren.PropMgmt.QuickTask.Model.WOAdditionalTask task = AdditionalTasksData[position];

            View view = convertView; // re-use an existing view, if one is available
           
            // A recycled view that is not a LinearLayout is replaced with a freshly inflated row;
            // passing false leaves attaching the row to the list view.
            if (convertView == null || !(convertView is LinearLayout))      
                    view = context.LayoutInflater.Inflate(Resource.Layout.AdditionalTaskListItem, parent, false);
           
            // set the task title
            TextView tasktitle = view.FindViewById(Resource.Id.txttasktitle) as TextView;
            tasktitle.SetText(task.TaskTitle, TextView.BufferType.Normal);
           
            return view;
        }
    }
}

/*
 * Binds a list of PO objects to ListView rows, showing each order's number, description and amount
 * in a POrow layout. Count and the indexer read the list passed to the constructor directly, so
 * positions match the caller's list.
 */
using Android.App;
using Android.Views;
using Android.Widget;
using Dorveren.PropMgmt.QuickTask.Model;
using System.Collections.Generic;

namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
    public class POsListAdapter : BaseAdapter<PO>
    {
        Activity context;
        public List<PO> POslist;

        public POsListAdapter(Activity context, List<PO> allpos)
        {
            this.context = context;
            POslist = allpos;
        }

        public override int Count
        {
            get { return POslist.Count; }
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override PO this[int position]
        {
            get { return POslist[position]; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var thisPO = POslist[position];

            // A recycled view is reused only when it is a LinearLayout; anything else is replaced
            // by a freshly inflated POrow.
            View view = convertView;
            if (convertView == null || !(convertView is LinearLayout))
                view = context.LayoutInflater.Inflate(Resource.Layout.POrow, parent, false);

            var txtPO = view.FindViewById<TextView>(Resource.Id.txtPONumber);
            var txtPODesc = view.FindViewById(Resource.Id.txtPODesc) as TextView;
            var txtPOAmount = view.FindViewById(Resource.Id.txtPOAmount) as TextView;

            txtPO.SetText(thisPO.POId, TextView.BufferType.Normal);
            txtPODesc.SetText(thisPO.PODesc, TextView.BufferType.Normal);
            // {0:C} formats the amount as currency for the current culture; for example, 1234.5
            // shows as $1,234.50 under en-US.
            txtPOAmount.SetText(string.Format("{0:C}",thisPO.POAmount), TextView.BufferType.Normal);

            return view;
        }
    }
}

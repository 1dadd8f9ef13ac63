/*
 * Shows a list of warehouse receipt items in an Android list view, one row per item, with each row
 * built by GetView from the item at that position. The adapter keeps the caller's list itself, so
 * Count and the row text read whatever that list holds when they are called.
 */
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Dorveren.PropMgmt.QuickTask.Model;

namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
    public class WHItemListAdapter : BaseAdapter<ReceiptWHItem>
    {
        private Activity context;

        /// <summary>
        /// This holds the same list object that was passed to the constructor, and Count, the
        /// indexer and GetView all read from it.
        /// </summary>
        public List<ReceiptWHItem> WHItemsData;

        public WHItemListAdapter(Activity context, List<ReceiptWHItem> alldata)
        {
            this.context = context;
            WHItemsData = alldata;
        }

        public override int Count
        {
            get
            {
                return WHItemsData.Count;
            }
        }

        public override long GetItemId(int position)
        {
            // Row ids are just positions, so an item's id shifts when earlier items are inserted
            // or removed.
            return position;
        }

        public override ReceiptWHItem this[int position]
        {
            get { return WHItemsData[position]; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            ReceiptWHItem _singleData = WHItemsData[position];
            // re-use an existing view, if one is available
            // otherwise create a new one
            View view = convertView;
            // A recycled view is reused only if it is a LinearLayout; a null or other view is
            // replaced by a newly inflated WHListItem row.
            if (convertView == null || !(convertView is LinearLayout))
                view = context.LayoutInflater.Inflate(Resource.Layout.WHListItem, parent, false);

            var txtItemName = view.FindViewById<TextView>(Resource.Id.multiContent) as TextView;
            // For example, quantity 3, item A1 and warehouse W2 give the text "3 A1 for W2".
            txtItemName.SetText(_singleData.QuantityEntered.ToString() + " " + _singleData.ItemID + " for " + _singleData.WarehouseID, TextView.BufferType.Normal);
            return view;
        }
    }
}

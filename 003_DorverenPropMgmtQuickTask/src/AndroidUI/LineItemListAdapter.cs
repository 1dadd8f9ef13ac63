/*
 * Binds an invoice's line items to rows of the singlelineitemscreen layout. Each row shows the
 * line description, styled as a list title, and the line amount in the current culture's currency
 * format. The row id is the position, and the list passed in is held by reference.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;
using Dorveren.PropMgmt.QuickTask.Model;
using Dorveren.PropMgmt.QuickTask.Shared;


namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
    public class LineItemListAdapter : BaseAdapter<InvoiceDetailData>
    {
        public List<InvoiceDetailData> InvoiceLineItemslist;
        Activity context;

        public LineItemListAdapter(Activity context, List<InvoiceDetailData> allLineItems)
        {
            this.context = context;
            this.InvoiceLineItemslist = allLineItems;
        }

        public override int Count
        {
            get { return InvoiceLineItemslist.Count; }
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override InvoiceDetailData this[int position]
        {
            get { return InvoiceLineItemslist[position]; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = InvoiceLineItemslist[position];

            View view = convertView;
            // Recycled rows are reused only when they are LinearLayouts; any other view causes a
            // new row to be inflated.
            if (view == null || !(view is LinearLayout))
            { 
                view = context.LayoutInflater.Inflate(Resource.Layout.singlelineitemscreen, parent, false); 
            }

            TextView Desc = view.FindViewById<TextView>(Resource.Id.linedesc);
            Desc.SetText(item.LineDesc, TextView.BufferType.Normal);
            // The title style is applied on every bind so a recycled row always gets the same
            // appearance.
            Desc.SetTextAppearance(context, Resource.Style.listtitle);

            // For example, an amount of 250 shows as $250.00 under en-US.
            view.FindViewById<TextView>(Resource.Id.lineamount).SetText(String.Format("{0:C}", item.LineItemAmount), TextView.BufferType.Normal);

            return view;
        }

    }

}

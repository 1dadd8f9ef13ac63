/*
 * Binds a list of InvoiceToAuth items to rows of the invoiceauthlistitem layout for a ListView.
 * Count, the indexer and GetItemId all read the public Invoicelist, and the row id is simply the
 * position. GetView fills in the description, id, vendor, due date and amount for each row. It
 * shows a check mark only for items whose Selected flag is set.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;
using Dorveren.PropMgmt.QuickTask.Model;

namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
    public class InvoiceListAdapter : BaseAdapter<InvoiceToAuth>
    {
        /// <summary>
        /// Holds the caller's list reference itself, so changes the caller makes to that list show
        /// up after the view redraws.
        /// </summary>
        public List<InvoiceToAuth> Invoicelist;
        Activity context;
        InvoiceAuth invoiceauthParams;

        public InvoiceListAdapter(Activity context, List<InvoiceToAuth> allinvoices, InvoiceAuth invoiceauthParams)
        {
            this.context = context;
            this.Invoicelist = allinvoices;
            this.invoiceauthParams = invoiceauthParams;
        }

        public override int Count
        {
            get { return Invoicelist.Count; }
        }

        public override long GetItemId(int position)
        {
            // The row id is the position, so ids are not stable when items are inserted or
            // removed.
            return position;
        }

        public override InvoiceToAuth this[int position]
        {
            get { return Invoicelist[position]; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = Invoicelist[position];

            View view = convertView;
            // A recycled row is reused only when it is a LinearLayout. Otherwise a new row is
            // inflated against parent without being attached to it.
            if (view == null || !(view is LinearLayout))
            {
                view = context.LayoutInflater.Inflate(Resource.Layout.invoiceauthlistitem, parent, false);
            }

            TextView Desc = view.FindViewById<TextView>(Resource.Id.invoicedesc);
            TextView InvoiceId = view.FindViewById(Resource.Id.invoiceid) as TextView;
            TextView Vendor = view.FindViewById(Resource.Id.invoicevendor) as TextView;
            TextView DueDate = view.FindViewById(Resource.Id.invoicepaydue) as TextView;
            TextView Amount = view.FindViewById(Resource.Id.invoiceamount) as TextView;
            ImageView SelectedImage = view.FindViewById<ImageView>(Resource.Id.imgSelected);
            Space SelectedSpace = view.FindViewById<Space>(Resource.Id.selectedspace);

            // The check drawable is set on every bind because rows are recycled and may come from
            // any earlier item.
            SelectedImage.SetBackgroundResource(Resource.Drawable.ic_selected_check);

            // The image and its spacer are toggled together, and ViewStates.Gone means an
            // unselected row takes no space for the mark.
            if (item.Selected)
            {
                SelectedSpace.Visibility = ViewStates.Visible;
                SelectedImage.Visibility = ViewStates.Visible;
            }
            else
            {
                SelectedSpace.Visibility = ViewStates.Gone;
                SelectedImage.Visibility = ViewStates.Gone;
            }

            Desc.SetText(item.InvoiceDesc, TextView.BufferType.Normal);
            InvoiceId.SetText(item.InvoiceID, TextView.BufferType.Normal);
            // The vendor line reads as id then short name, for example "Vendor: V100 - Supply".
            Vendor.SetText("Vendor: " + item.VendorID + " - " + item.VendorShortName, TextView.BufferType.Normal);
            // The due date is the month-first string InvoiceService wrote, read back in the
            // invariant culture; a null or badly formed one shows empty.
            DateTime dueDate;
            // A parsed due date is shown as abbreviated month, two-digit day and four-digit year,
            // separated by spaces.
            DueDate.SetText(DateTime.TryParse(item.DueDate, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out dueDate) ? String.Format("{0:MMM dd yyyy}", dueDate) : "", TextView.BufferType.Normal);
            // Amounts use the device culture's currency format, the same as on the detail screen.
            Amount.SetText(String.Format("{0:C}", item.InvoiceAmount) ?? "", TextView.BufferType.Normal);

            return view;
        }
    }
}

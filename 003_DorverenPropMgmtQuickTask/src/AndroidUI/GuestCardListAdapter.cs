/*
 * Binds a list of guest cards to a ListView. Each row shows the card number and a status word on
 * one text line and the guest's name on another. Rows are identified by their position in the
 * list.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Dorveren.PropMgmt.QuickTask.Model;

namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
    public class GuestCardListAdapter : BaseAdapter<Guestcards>
    {
        Activity context;
        public List<Guestcards> GuestCardslist;
        public GuestCardListAdapter(Activity context, List<Guestcards> allguestcards)
        {
            this.context = context;
            this.GuestCardslist = allguestcards;
        }

        public override int Count
        {
            get { return GuestCardslist.Count; }
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override Guestcards this[int position]
        {
            get { return GuestCardslist[position]; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            Guestcards item = GuestCardslist[position];
            View view = convertView;
            // A recycled row is reused only when it is a LinearLayout; otherwise the guest card
            // row layout is inflated again.
            if (convertView == null || !(convertView is LinearLayout))
            {
                view = context.LayoutInflater.Inflate(Resource.Layout.customguestcarditem, parent, false);
            }

            var guestcardno = view.FindViewById<TextView>(Resource.Id.FifthLine);
            var guestlastname = (view.FindViewById(Resource.Id.nav_item) as TextView);
            string guestcardstatus = "";
            // Status codes are compared after ToUpper, so "p" and "P" both show "Phoned"; any
            // other code shows "Unknown".
            switch (item.GuestStatus.ToUpper())
            {
                case "V": guestcardstatus = "Visited"; break;
                case "P": guestcardstatus = "Phoned"; break;
                case "R": guestcardstatus = "Returned"; break;
                case "I": guestcardstatus = "Internet"; break;
                default: guestcardstatus = "Unknown"; break;
            }

            guestcardno.SetText(item.GuestCardNo.ToString() + "\n" + guestcardstatus, TextView.BufferType.Normal);
            // The first name follows a comma only when it is non-empty, e.g. "Smith, Ann"; a null
            // or empty first name shows just "Smith".
            guestlastname.SetText(item.GuestLastName + (((item.GuestFirstName ?? "") == "" ? "" : ", " + item.GuestFirstName)), TextView.BufferType.Normal);

            return view;
        }
    }
}

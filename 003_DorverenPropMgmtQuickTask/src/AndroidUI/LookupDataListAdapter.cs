/*
 * Binds lookup entries to a list and chooses the row layout and text by lookup code. A check icon
 * marks the entry whose id matches the caller's current selection. Most codes show only the
 * entry's value, while "invvendor" and "costtypeforir" build their text from pipe-separated
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Dorveren.PropMgmt.QuickTask.Model;

namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
    public class LookupDataListAdapter : BaseAdapter<LookupData>
    {
        Activity context;
        public List<LookupData> LookupTableData;
        /// <summary>
        /// The id of the entry already chosen. When it is null, the icon keeps whatever state the
        /// inflated or recycled row has.
        /// </summary>
        string IncomingId = "";
        string IncomingValue = "";
        string LookUpCode = "";
        public LookupDataListAdapter(Activity context, List<LookupData> alldata, string iid, string ivalue, string slookupcode)
        {
            this.context = context;
            this.LookupTableData = alldata;
            this.IncomingId = iid;
            this.IncomingValue = ivalue;
            this.LookUpCode = slookupcode;
        }
        public override int Count
        {
            get { return LookupTableData.Count; }
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override LookupData this[int position]
        {
            get { return LookupTableData[position]; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            LookupData item = LookupTableData[position];
            View view = convertView;
            ImageView imageView = null;
            
            // try to reuse convertView if it's not  null, otherwise inflate it from our item layout
            if (convertView == null || !(convertView is LinearLayout)) {
                // Only "costtypeforir" gets its own row layout. This switch matches the code
                // case-sensitively, while the text switch below lowercases it first.
                switch (LookUpCode)
                {
                    case "costtypeforir":
                        view = context.LayoutInflater.Inflate(Resource.Layout.customchecklistitemforir, parent, false);
                        imageView = view.FindViewById<ImageView>(Resource.Id.checkListIcon);
                        break;
                    default:
                        view = context.LayoutInflater.Inflate(Resource.Layout.customchecklistitem, parent, false);
                        imageView = view.FindViewById<ImageView>(Resource.Id.checkListIcon);
                        break;
                }
               
                
            }
            else
                imageView = view.FindViewById<ImageView>(Resource.Id.checkListIcon);

            var title = view.FindViewById(Resource.Id.nav_item) as TextView;

                if (imageView != null && this.IncomingId != null)
                {
                    // Ids are compared ignoring case, so "ABC" matches "abc". Non-matching rows
                    // set the icon to Invisible, which keeps its space in the row.
                    if (item.Id.ToLower() == this.IncomingId.ToLower())
                    {
                        imageView.SetImageResource(Resource.Drawable.white_check);
                        imageView.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        imageView.Visibility = ViewStates.Invisible;
                    }
                }

                string strdisplaytext = "";
                switch (LookUpCode.ToLower())
                {
                    case "invvendor":
                        // The vendor id carries pipe-separated parts, and the second part leads
                        // the text: id "x|V100" with value "Supply" shows "V100 - Supply".
                        strdisplaytext = item.Id.Split('|')[1] + " - " + item.Value;
                        title.SetText(strdisplaytext, TextView.BufferType.Normal);
                        break;
                    
                    case "costtypeforir":
                        // MoreInfo needs at least five pipe-separated parts, and the text goes to
                        // the FifthLine and fourthLine views instead of nav_item. For example,
                        // "P1|50|Labor|x|Setup" shows "Cost Type: Labor", "Cost:50" and "Phase: P1
                        // - Setup".
                        string[] str_morevalues = item.MoreInfo.Split('|');
                        title = view.FindViewById<TextView>(Resource.Id.FifthLine);
                        var phase = (view.FindViewById(Resource.Id.fourthLine) as TextView);
                        
                        title.SetText("Cost Type: " + str_morevalues[2] + "\nCost:" + str_morevalues[1], TextView.BufferType.Normal);
                        phase.SetText("Phase: " + str_morevalues[0] + " - " + str_morevalues[4], TextView.BufferType.Normal);
                        break;
                    default:
                        strdisplaytext = item.Value;
                        title.SetText(strdisplaytext, TextView.BufferType.Normal);
                        break;
                }

                return view;
        }
    }
}

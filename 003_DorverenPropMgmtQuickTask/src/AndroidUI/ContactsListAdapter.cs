using System;
using System.Collections.Generic;
using Android.App;
using Android.Widget;
using Android.Content;
using Android.Views;
using Dorveren.PropMgmt.QuickTask.Model;

namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
    /// <summary>
    /// Adapter for the contacts list; it shares the caller's list, and each row reads as
    /// "&lt;kind&gt; on &lt;date&gt;".
    /// </summary>
    public class ContactsListAdapter : BaseAdapter<GCContact>
    {
        private Activity context;
        public List<GCContact> ContactsData;
        

        public ContactsListAdapter(Activity context,  List<GCContact> alldata)
        {
            this.context = context;
            this.ContactsData = alldata;
            
        }
       
        //We need to implement these 4 methods for this to work properly
        //They are used to help populate our list when its created and get item by a certain position
        //You can read more info on these 4 methods from this official guide
        //https://developer.android.com/reference/android/widget/Adapter.html
        public override int Count
        {
            get { return ContactsData.Count; }
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override GCContact this[int position]
        {
            get { return ContactsData[position]; }
        }

        // This method is also called everytime an item in our ListView gets populated
        // It is also the most vital part of being able to customize the view
        // Here we customize and add our own configurations to the item(s) in our ListView
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            GCContact item = ContactsData[position];
            View view = convertView;


            if (convertView == null || !(convertView is LinearLayout))
            {
                view = context.LayoutInflater.Inflate(Resource.Layout.LinkTextViewItem, parent, false);
            }

            TextView contactdesc = view.FindViewById(Resource.Id.linkname) as TextView;
            var ctypedesc = "";
            // ContactType must not be null here; a type other than p, v or i leaves the row text
            // empty apart from any asterisk.
            switch (item.ContactType.ToLower())
            {
                case "p":
                    // ContactDate is re-parsed and shown with the "f" pattern (full date, short
                    // time) of the current culture.
                    ctypedesc = "Phoned on " + System.DateTime.Parse(item.ContactDate.ToString()).ToString("f");
                    break;
                case "v":
                    ctypedesc = "Visited on " + System.DateTime.Parse(item.ContactDate.ToString()).ToString("f");
                    break;
                case "i":
                    ctypedesc = "Internet contact on " + System.DateTime.Parse(item.ContactDate.ToString()).ToString("f");
                    break;
            }           

            // Unlike comments, the read-only asterisk on a contact is added at the end of the
            // text.
            if (item.Editable != "Y")
            {
                ctypedesc += "*";
            }

            contactdesc.SetText(ctypedesc, TextView.BufferType.Normal);


            return view;
        }
    }
}

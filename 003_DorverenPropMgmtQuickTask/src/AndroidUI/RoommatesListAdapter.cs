using System.Collections.Generic;
using Android.App;
using Android.Widget;
using Android.Content;
using Android.Views;
using Dorveren.PropMgmt.QuickTask.Model;

namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
    /// <summary>
    /// Adapter for the roommates list; each row shows "LastName, FirstName" in the shared link text
    /// row layout.
    /// </summary>
    public class RoommatesListAdapter : BaseAdapter<GCRoommate>
    {
        private Activity context;
        public List<GCRoommate> RoommatesData;

        public RoommatesListAdapter(Activity context, List<GCRoommate> alldata)
        {
            this.context = context;
            // The loop starts at index 1: entry 0 is the inquirer, edited in the fields above the
            // list, so a list of three yields two rows.
            for (int i = 1; i <= alldata.Count - 1; ++i)
            {
                // The list is created only once there is something to add, so it stays null for an
                // input of zero or one item, which Count treats as empty.
                if (RoommatesData == null)
                {
                    RoommatesData = new List<GCRoommate>();
                }

                RoommatesData.Add(alldata[i]);
            }
        }

        //We need to implement these 4 methods for this to work properly
        //They are used to help populate our list when its created and get item by a certain position
        //You can read more info on these 4 methods from this official guide
        //https://developer.android.com/reference/android/widget/Adapter.html
        public override int Count
        {
            // Null-guarded because the constructor leaves the list null when fewer than two items
            // came in.
            get { return RoommatesData == null ? 0 : RoommatesData.Count; }
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override GCRoommate this[int position]
        {
            get { return RoommatesData[position]; }
        }

        // This method is also called everytime an item in our ListView gets populated
        // It is also the most vital part of being able to customize the view
        // Here we customize and add our own configurations to the item(s) in our ListView
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            GCRoommate item = RoommatesData[position];
            View view = convertView;


            // A recycled view is reused only if it is a LinearLayout; anything else gets a fresh
            // inflate of the row layout.
            if (convertView == null || !(convertView is LinearLayout))
            {
                view = context.LayoutInflater.Inflate(Resource.Layout.LinkTextViewItem, parent, false);
            }

            TextView name = view.FindViewById(Resource.Id.linkname) as TextView;
            name.SetText(item.OccuLastName + ", " + item.OccuFirstName, TextView.BufferType.Normal);


            return view;
        }
    }
}

using System.Collections.Generic;
using Android.App;
using Android.Widget;
using Android.Content;
using Android.Views;
using Dorveren.PropMgmt.QuickTask.Model;

namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
    /// <summary>
    /// Adapter for the comments list; it keeps the caller's list itself rather than a copy, so
    /// changes to that list show on the next refresh.
    /// </summary>
    public class CommentsListAdapter : BaseAdapter<GCComment>
    {
        private Activity context;
        public List<GCComment> CommentsData;
        

        public CommentsListAdapter(Activity context,  List<GCComment> alldata)
        {
            this.context = context;
            this.CommentsData = alldata;
            
        }
       
        //We need to implement these 4 methods for this to work properly
        //They are used to help populate our list when its created and get item by a certain position
        //You can read more info on these 4 methods from this official guide
        //https://developer.android.com/reference/android/widget/Adapter.html
        public override int Count
        {
            // No null guard, so the list passed to the constructor must not be null.
            get { return CommentsData.Count; }
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override GCComment this[int position]
        {
            get { return CommentsData[position]; }
        }

        // This method is also called everytime an item in our ListView gets populated
        // It is also the most vital part of being able to customize the view
        // Here we customize and add our own configurations to the item(s) in our ListView
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            GCComment item = CommentsData[position];
            View view = convertView;


            if (convertView == null || !(convertView is LinearLayout))
            {
                view = context.LayoutInflater.Inflate(Resource.Layout.LinkTextViewItem, parent, false);
            }

            TextView commentdesc = view.FindViewById(Resource.Id.linkname) as TextView;
            // Comments whose Editable flag is not exactly "Y" get a leading asterisk, which marks
            // them as read-only in the list.
            commentdesc.SetText((item.Editable=="Y" ? "" : "*") + item.CommentDesc, TextView.BufferType.Normal);


            return view;
        }
    }
}

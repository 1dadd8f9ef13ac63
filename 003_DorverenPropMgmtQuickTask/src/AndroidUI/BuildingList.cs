/*
 * Shows the buildings of one property as a tappable list and opens the unit list for the chosen
 * building. OnCreate stores the property id and caller tag from the launching intent. OnStart
 * shows the busy view, sets up the action bar and starts CreateListViewAdapter. That method
 * fetches either through GetBuildingsListIONAPI and HandleResponseIONAPI or through the direct
 * request in GetBuildingsList. Each fetcher clears the shared Bldgs list and parses the JSON body,
 * or shows its own alert and returns null when the session is invalid or an exception occurs. A
 * non-null result replaces Bldgs and feeds a new BuildingListAdapter, and row taps index into that
 * same Bldgs list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Android.App;
using Android.OS;
using Android.Widget;
using Dorveren.PropMgmt.QuickTask.Model;
using Dorveren.PropMgmt.QuickTask.Shared;
using Android.Content;
using Android.Views;
using Android.Graphics;
using Android.Runtime;
using Android.Net;

namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
    [Activity(Label = "")]
    public class BuildingList : QuickTaskBaseActivity
    {
        /// <summary>
        /// Rows currently bound to the list view. HandleItemClick indexes it by row position, so it
        /// must stay the same list the adapter was built from.
        /// </summary>
        List<Model.Building> Bldgs = new List<Model.Building>();
        /// <summary>
        /// Property id from the intent, passed into every fetch query and every activity launched
        /// from here.
        /// </summary>
        string PropertyId;
        /// <summary>
        /// Caller tag from the intent. "manage" switches the action bar to the three-segment layout
        /// and changes the tag handed on to UnitList.
        /// </summary>
        private string CalledFrom = "";
        LinearLayout llBusyView;

        protected override void OnCreate(Bundle bundle)
        {
            
            base.OnCreate(bundle);

            // Extras are read once per activity instance, and a missing extra leaves the field
            // null.
            PropertyId = Intent.GetStringExtra("propertyid");
            CalledFrom = Intent.GetStringExtra("CalledFrom");
            // UnitList sets this same layout, which supplies the list and busy view ids looked up
            // later.
            SetContentView(Resource.Layout.bldgslayout);

            //support icon  
            ActionBar.SetIcon(Android.Resource.Color.Transparent);

        }

        /// <summary>
        /// Runs on every return to the screen, so each visit shows the busy view again and
        /// refetches the building list.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();

            llBusyView = null;
            llBusyView = FindViewById(Resource.Id.llBusyView) as LinearLayout;
            llBusyView.Visibility = ViewStates.Visible;

            // Only the exact tag "manage" gets the segment bar. Any other value, including null,
            // gets the plain "Select Building" title.
            if(CalledFrom=="manage")
            {
                //Change the actionbar 
                CommonFunctions.CustomizeActionBarWithSegments(this,"Building", "Location", "Work Orders", false);
                var btnb = this.FindViewById<Button>(Resource.Id.btnBuilding);
                var btnl = this.FindViewById<Button>(Resource.Id.btnLocation);
                var btnw = this.FindViewById<Button>(Resource.Id.btnbtnWO);
                
                //Hook up each segment button's Click event 
                btnb.Click += Btnb_Click;
                btnl.Click += Btnl_Click;
                btnw.Click += Btnw_Click;

                //set the building segment active and the others inactive each time they are launched
                btnb.SetBackgroundResource(Resource.Drawable.button_segactive);
                btnl.SetBackgroundResource(Resource.Drawable.button_seg);
                btnw.SetBackgroundResource(Resource.Drawable.button_seg);
            }
            else
            {
                CommonFunctions.CustomizeActionBar(this, "Select Building",false);
            }

            //Create the  list view 
            CreateListViewAdapter();
        }

        /// <summary>
        /// Marks Work Orders as the active segment and opens WorkOrdersList for the whole property
        /// with the tag "manage:property" and no building or unit extras.
        /// </summary>
        private void Btnw_Click(object sender, EventArgs e)
        {
            var btnb = this.FindViewById<Button>(Resource.Id.btnBuilding);
            var btnl = this.FindViewById<Button>(Resource.Id.btnLocation);
            var btnw = this.FindViewById<Button>(Resource.Id.btnbtnWO);
            
            btnb.SetBackgroundResource(Resource.Drawable.button_seg);
            btnl.SetBackgroundResource(Resource.Drawable.button_seg);
            btnw.SetBackgroundResource(Resource.Drawable.button_segactive);

            Intent intent = null;
            intent = new Intent(this, typeof(WorkOrdersList));
            intent.PutExtra("propertyid", PropertyId.ToString());
            intent.PutExtra("CalledFrom", "manage:property");
            // ReorderToFront brings an already running instance of the target activity forward
            // instead of stacking a new one.
            intent.AddFlags(ActivityFlags.ReorderToFront);
            StartActivity(intent);
        }

        /// <summary>
        /// Same pattern as Btnw_Click, but it opens LocationList and passes the plain "manage" tag.
        /// </summary>
        private void Btnl_Click(object sender, EventArgs e)
        {
            var btnb = this.FindViewById<Button>(Resource.Id.btnBuilding);
            var btnl = this.FindViewById<Button>(Resource.Id.btnLocation);
            var btnw = this.FindViewById<Button>(Resource.Id.btnbtnWO);

            btnb.SetBackgroundResource(Resource.Drawable.button_seg);
            btnl.SetBackgroundResource(Resource.Drawable.button_segactive);
            btnw.SetBackgroundResource(Resource.Drawable.button_seg);

            Intent intent = null;
            intent = new Intent(this, typeof(LocationList));
            intent.PutExtra("propertyid", PropertyId.ToString());
            intent.PutExtra("CalledFrom", "manage");
            intent.AddFlags(ActivityFlags.ReorderToFront);
            StartActivity(intent);
        }

        /// <summary>
        /// Left empty, so tapping the Building segment keeps this screen as it is.
        /// </summary>
        private void Btnb_Click(object sender, EventArgs e)
        {
         
        }

        /// <summary>
        /// Create a listadapter and attach it to the view, also retrieves building list from amsi
        /// </summary>
        private async void CreateListViewAdapter()
        {
            // As an async void method its exceptions cannot reach OnStart. This catch is where
            // they surface: the busy view is hidden and the message is only written to the
            // console.
            try
            {
                List<Model.Building> buildings;
                // UseMingle selects the ION path. Otherwise GetBuildingsList sends the request to
                // CommonFunctions.AMSIURL with the stored cookies.
                if (CommonFunctions.UseMingle(this))
                {
                    buildings = await GetBuildingsListIONAPI();
                }
                else
                {
                    buildings = await GetBuildingsList();
                }
                

                // A null list means the fetch already showed its own error or redirect, so the
                // busy view is left for those paths to hide, and Bldgs keeps the rows still shown.
                if (buildings != null)
                {
                    Bldgs = buildings;
                    // The list view is looked up on each successful load and given a new adapter
                    // over the new Bldgs.
                    var ListView = FindViewById(Resource.Id.list) as ListView;
                    BuildingListAdapter adapter = new BuildingListAdapter(this, Bldgs);
                    ListView.Adapter = adapter;
                    // Removed before it is added, so repeated OnStart calls keep one handler.
                    ListView.ItemClick -= HandleItemClick;
                    ListView.ItemClick += HandleItemClick;
                    llBusyView.Visibility = ViewStates.Gone;
                }
            }
            catch (Exception ex)
            {
                llBusyView.Visibility = ViewStates.Gone;
                Console.WriteLine(ex.Message);
            }
        }
        
        /// <summary>
        /// Retrieve the selected building
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // e.Position maps directly into Bldgs because the adapter shows the rows in list
            // order.
            var selectedBuilding = Bldgs[e.Position].BldgId;
            
            Intent intent = new Intent(this, typeof(UnitList));
            intent.PutExtra("propertyid", PropertyId);
            intent.PutExtra("bldgid", selectedBuilding.ToString());
            // Maps "manage" to "manage:building" and every other value to "inspect". UnitList
            // forwards this tag unchanged to WorkOrdersList.
            intent.PutExtra("CalledFrom", (CalledFrom == "manage") ? "manage:building" : "inspect");
            intent.AddFlags(ActivityFlags.ReorderToFront);
            StartActivity(intent);
        }


        /// <summary>
        /// Retrieves http web response from amsi api and converts it to list of buildings
        /// </summary>
        /// <returns>Task<List<Building>></returns>
        public async System.Threading.Tasks.Task<List<Model.Building>> GetBuildingsList()
        {
            try
            {
                // Sends a GET for the "Building" resource with the escaped property id as the
                // query. A null PropertyId makes EscapeDataString throw, which lands in the catch
                // below.
                HttpWebResponse response = (HttpWebResponse) await  XPlatCommon.PELDEVIOWebRequest("GET", "Building", "PropertyId="
                    + System.Uri.EscapeDataString(PropertyId), "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(this)).GetResponseAsync();

                // For an invalid session an alert is shown and the login redirect waits until the
                // user dismisses it. Returning null makes CreateListViewAdapter skip rebinding.
                if (CommonFunctions.SessionIsNotValid(response))
                {
                    var alert = CommonFunctions.ShowMessage("Invalid session.", this, false);
                    alert.DismissEvent += delegate {
                        CommonFunctions.RedirectToLogin(this, "");
                    };
                    return null;
                }

                // The whole body is read into a string before the response is closed, because the
                // parser takes text, not a stream.
                var ResponseMessage = new StreamReader(response.GetResponseStream()).ReadToEnd();
                response.Close();
                // Bldgs is emptied in place. It is the same object the current adapter holds, so
                // that adapter reports zero rows until a new one replaces it.
                if (Bldgs.Count > 0)
                {
                    Bldgs.RemoveAll(x => { return true; });
                }
                // The emptied Bldgs goes to the shared parser along with the JSON text. The
                // parser's return value is what CreateListViewAdapter stores.
                return new Shared.Building().GetBuildingsList(ResponseMessage, Bldgs);
            }
            catch (Exception ex)
            {
                // GetErrorMessage sets gotologin through ref when the error should end in a login
                // redirect. The redirect runs only after the alert is dismissed.
                bool gotologin = false;
                if (llBusyView != null)
                {
                    llBusyView.Visibility = ViewStates.Gone;

                }
                var alert = CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(ex, ref gotologin), this, false);
                alert.DismissEvent += delegate {
                    if (gotologin)
                        CommonFunctions.RedirectToLogin(this, "");
                };
                return null;
            }
        }

        /// <summary>
        /// HandleResponseIONAPI convert ion response from json to object
        /// </summary>
        /// <param name="responsemessage"></param>
        /// <returns>List<Building></returns>
        List<Model.Building> HandleResponseIONAPI(string responsemessage)
        {
            try
            {
                // The ION path reports an auth failure as the literal string "unauthorized" rather
                // than as an exception, so it is checked before any parsing.
                if (responsemessage == "unauthorized")
                {

                    var alert = CommonFunctions.ShowMessage("Invalid session.", this, false);
                    alert.DismissEvent += delegate {
                        CommonFunctions.RedirectToLogin(this, "");
                    };

                    return null;
                }


                // Clears Bldgs in place before parsing, as the direct path does, so the parser
                // starts from an empty list.
                if (Bldgs.Count > 0)
                {
                    Bldgs.RemoveAll(x => { return true; });
                }
                return new Shared.Building().GetBuildingsList(responsemessage, Bldgs);
            }
            catch (Exception ex)
            {
                bool gotologin = false;
                if (llBusyView != null)
                {
                    llBusyView.Visibility = ViewStates.Gone;

                }
                var alert = CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(ex, ref gotologin), this, false);
                alert.DismissEvent += delegate {
                    if (gotologin)
                        CommonFunctions.RedirectToLogin(this, "");
                };
                return null;
            }
        }




        /// <summary>
        /// Retrieves http web response from ion api and converts it to list of buildings
        /// </summary>
        /// <returns>Task<List<Building>></returns>
        public async System.Threading.Tasks.Task<List<Model.Building>> GetBuildingsListIONAPI()
        {
            try
            {
                // Same query as the direct request, but built as a relative path and sent through
                // XPlatCommon.GetAuthorizedData.
                string result = await XPlatCommon.GetAuthorizedData("/Building?" + "PropertyId="
                               + System.Uri.EscapeDataString(PropertyId));

                // A null result is passed back as null with no alert, so CreateListViewAdapter
                // leaves the current rows bound.
                if (result != null)
                {
                    return HandleResponseIONAPI(result);
                }
                else
                {
                    return null;
                }
                
            }
            catch (Exception ex)
            {
                bool gotologin = false;
                if (llBusyView != null)
                {
                    llBusyView.Visibility = ViewStates.Gone;

                }
                var alert = CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(ex, ref gotologin), this, false);
                alert.DismissEvent += delegate {
                    if (gotologin)
                        CommonFunctions.RedirectToLogin(this, "");
                };
                return null;
            }
        }



    }

    /// <summary>
    /// Binds a building list to rows. It keeps the caller's list reference rather than a copy, so
    /// changes to that list change what Count and the indexer return.
    /// </summary>
    public class BuildingListAdapter : BaseAdapter<Model.Building>
    {
        //a reference to the activity calling this adapter
        Activity context = null;
        public List<Model.Building> Buildinglist;
        public BuildingListAdapter(Activity context, List<Model.Building> allbuildings)
        {
            this.context = context;
            this.Buildinglist = allbuildings;
        }
        public override int Count
        {
            get { return Buildinglist.Count; }
        }
        
        /// <summary>
        /// The row id is simply the position, so ids do not identify a building across reloads.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override Model.Building this[int position]
        {
            get { return Buildinglist[position]; }
        }
        
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var building = Buildinglist[position];
            //reuse and or inflate the view
            View view = convertView;
            // convertView is reused only when it is a LinearLayout. Otherwise, including when it
            // is null, building_listview_items is inflated fresh without being attached to parent.
            if (view == null || !(view is LinearLayout))
                view = context.LayoutInflater.Inflate(Resource.Layout.building_listview_items, parent, false);

            //grab the controls and populate them
            var bldgdesc = view.FindViewById<TextView>(Resource.Id.bldgitemdesc);
            var bldgid = view.FindViewById(Resource.Id.bldgitemid) as TextView;
            // The description and the building id go into two separate text views of the row.
            bldgdesc.SetText(building.BldgDesc, TextView.BufferType.Normal);
            bldgid.SetText(building.BldgId, TextView.BufferType.Normal);

            //return the view to the calling party
            return view;
        }
    }
}

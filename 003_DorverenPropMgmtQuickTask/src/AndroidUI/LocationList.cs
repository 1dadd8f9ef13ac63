/*
 * Shows the locations of one property as a tappable list and hands the tapped location to the work
 * order screen. OnCreate reads the property id and the caller tag from the intent. OnStart shows
 * the busy view, sets up the action bar (with Building, Location and Work Orders segments when
 * opened as "manage") and starts the load. The load uses either the IONAPI helper or a direct
 * HttpWebRequest; both empty the shared Locations list and refill it through Shared.Location, and
 * the result is bound to LocationListAdapter. Load errors hide the busy view and show a message
 * whose dismissal may send the user to login.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Dorveren.PropMgmt.QuickTask.Shared;
using System.Threading.Tasks;
using System.IO;
using Newtonsoft.Json;

namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
    [Activity(Label = "")]
    public class LocationList : QuickTaskBaseActivity
    {
        /// <summary>
        /// Set from the "propertyid" extra in OnCreate; every request and every intent this screen
        /// starts carries it.
        /// </summary>
        private string PropertyId;
        /// <summary>
        /// Rows behind the list; HandleItemClick indexes it by the tapped position, so it has to
        /// hold the rows the adapter is showing.
        /// </summary>
        List<Model.Location> Locations = new List<Model.Location>();
        /// <summary>
        /// Caller tag from the intent; only the exact value "manage" adds the segment buttons, and
        /// a missing extra (null) falls to the default case of the switch.
        /// </summary>
        private string CalledFrom = ""; 
        private LinearLayout llBusyView;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            PropertyId = Intent.GetStringExtra("propertyid");

            CalledFrom = Intent.GetStringExtra("CalledFrom");
            SetContentView(Resource.Layout.LayoutListing);
            ActionBar.SetIcon(Android.Resource.Color.Transparent);
        }

        protected override void OnStart()
        {
            base.OnStart();
            llBusyView = null;
            // Looked up again on each start and made visible; CreateListViewAdapter or the fetch
            // methods' error handlers hide it again.
            llBusyView = FindViewById(Resource.Id.progressBar) as LinearLayout;
            llBusyView.Visibility = ViewStates.Visible;
           
            switch (CalledFrom)
            {
                case "manage":
                    // Only the "manage" caller gets the three-segment bar; the three buttons below
                    // come from that bar and each gets its click handler.
                    CommonFunctions.CustomizeActionBarWithSegments(this, "Building","Location", "Work Orders",false);

                    Button btnBuilding = FindViewById<Button>(Resource.Id.popup_Building);
                    Button btnLocation = FindViewById<Button>(Resource.Id.popup_Location);
                    Button btnWorkOrders = FindViewById<Button>(Resource.Id.popup_WorkOrders);

                    btnBuilding.Click += Btnb_Click;
                    btnLocation.Click += Btnl_Click;
                    btnWorkOrders.Click += Btnw_Click;
                    
                    btnBuilding.SetBackgroundResource(Resource.Drawable.SegmentBtnVerticalButtonShape);
                    // The Location segment gets the selected shape and the other two the vertical
                    // shape, which marks this screen as the current segment.
                    btnLocation.SetBackgroundResource(Resource.Drawable.SegmentBtnButtonShape);
                    btnWorkOrders.SetBackgroundResource(Resource.Drawable.SegmentBtnVerticalButtonShape);
                    break;

                default:
                    CommonFunctions.CustomizeActionBar(this, "Select Building", false);
                    break;
            }

            // Called on every start, so returning to this screen reloads the locations from the
            // server.
            CreateListViewAdapter();
        }

        /// <summary>
        /// Marks Work Orders as selected, then opens WorkOrdersList for the whole property: no
        /// location extras, and the "manage:property" tag instead of the "manage:location" tag that
        /// HandleItemClick sends.
        /// </summary>
        void Btnw_Click(object sender, System.EventArgs e)  //Work Orders
        {
            Button btnA = FindViewById<Button>(Resource.Id.popup_Building);
            Button btnB = FindViewById<Button>(Resource.Id.popup_Location);
            Button btnC = FindViewById<Button>(Resource.Id.popup_WorkOrders);
            btnA.SetBackgroundResource(Resource.Drawable.SegmentBtnVerticalButtonShape);
            btnB.SetBackgroundResource(Resource.Drawable.SegmentBtnVerticalButtonShape);
            btnC.SetBackgroundResource(Resource.Drawable.SegmentBtnButtonShape);

            Intent intent = null;
            intent = new Intent(this, typeof(WorkOrdersList));
            intent.PutExtra("propertyid", PropertyId.ToString());
            intent.PutExtra("CalledFrom", "manage:property");
            // ClearTop brings an existing WorkOrdersList in the task to the top and finishes the
            // activities above it, instead of stacking another copy.
            intent.AddFlags(ActivityFlags.ClearTop);
            this.StartActivity(intent);
        }

        /// <summary>
        /// Marks Building as selected and opens BuildingList for the same property id, tagged
        /// "manage", with ClearTop as for Work Orders.
        /// </summary>
        void Btnb_Click(object sender, System.EventArgs e) //Building
        {
            Button btnA = FindViewById<Button>(Resource.Id.popup_Building);
            Button btnB = FindViewById<Button>(Resource.Id.popup_Location);
            Button btnC = FindViewById<Button>(Resource.Id.popup_WorkOrders);
            btnA.SetBackgroundResource(Resource.Drawable.SegmentBtnButtonShape);
            btnB.SetBackgroundResource(Resource.Drawable.SegmentBtnVerticalButtonShape);
            btnC.SetBackgroundResource(Resource.Drawable.SegmentBtnVerticalButtonShape);
            Intent intent = null;
            intent = new Intent(this, typeof(BuildingList));
            intent.PutExtra("propertyid", PropertyId.ToString());
            intent.PutExtra("CalledFrom", "manage");
            intent.AddFlags(ActivityFlags.ClearTop);
            this.StartActivity(intent);
        }
        void Btnl_Click(object sender, System.EventArgs e)  
        {
            
        }



        /// <summary>
        /// async void, so OnStart does not wait: it returns while the request runs, and the list is
        /// bound when the awaited fetch completes.
        /// </summary>
        private async void CreateListViewAdapter()
        {
            try
            {
                List<Model.Location> locations;
                // UseMingle picks the transport; both fetch methods return the parsed list, or
                // null once they have already reported a problem.
                if (CommonFunctions.UseMingle(this))
                {
                    //uses IONAPI                    
                    locations = await GetLocationsListIONAPI();
                }
                else  
                {                    
                    locations = await GetLocationsList();
                }
                
                // A null list means the fetch already reported its error, so the adapter is not
                // set and Locations keeps the rows still shown; the busy view was hidden there.
                if (locations != null)
                {
                    Locations = locations;
                    ListView listviewLocations = FindViewById(Resource.Id.lv) as ListView;
                    listviewLocations.Adapter = new LocationListAdapter(this, Locations);
                    // Removed before it is added, so repeated starts keep one handler.
                    listviewLocations.ItemClick -= HandleItemClick;
                    listviewLocations.ItemClick += HandleItemClick;

                    llBusyView.Visibility = ViewStates.Gone;
                }
            }
            catch (Exception e)
            {
                // Exceptions that escape the fetch methods are only logged here; the user sees no
                // message.
                llBusyView.Visibility = ViewStates.Gone;
                Console.WriteLine(e.Message);
            }
        }

        void HandleItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // e.Position indexes Locations directly, so the tapped row and the list entry must
            // stay in step.
            String s = Locations[e.Position].LocationGUID;

            Intent intent = new Intent(this, typeof(WorkOrdersList));
            intent.PutExtra("propertyid", PropertyId);
            // The tapped row's GUID and description narrow WorkOrdersList to this one location,
            // tagged "manage:location".
            intent.PutExtra("locationguid", s.ToString());
            intent.PutExtra("locationdesc", Locations[e.Position].LocationDesc.ToString());
            intent.PutExtra("CalledFrom", "manage:location");
            intent.AddFlags(ActivityFlags.ClearTop);
            this.StartActivity(intent);
        }

        /// <summary>
        /// Turns an IONAPI reply into locations. The literal reply "unauthorized" shows "Invalid
        /// session." and redirects to login when the message is dismissed; any other text is
        /// parsed.
        /// </summary>
        private List<Model.Location> HandleResponseIONAPI(string responsemessage)
        {
            try
            {
                if (responsemessage == "unauthorized")
                {
                    var builder2 = CommonFunctions.ShowMessage("Invalid session.", this, false);
                    builder2.DismissEvent += delegate
                    {
                        CommonFunctions.RedirectToLogin(this, "");
                        return;
                    };

                    return null;
                }

            
                // Emptied in place rather than replaced, then handed to the parser together with
                // the reply text.
                if (Locations.Count > 0) Locations.RemoveAll(i => true);

                Shared.Location myLocation = new Shared.Location();

                return myLocation.GetLocationsList(responsemessage, Locations);
            }
            catch (Exception gwlex)
            {
                bool gotologin = false;

                if (llBusyView != null) { llBusyView.Visibility = ViewStates.Gone; }
                // GetErrorMessage turns the exception into text and sets gotologin through ref;
                // the dismiss handler reads that flag to decide on the login redirect.
                var builder = CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(gwlex, ref gotologin), this, false);
                builder.DismissEvent += delegate
                {
                    if (gotologin)
                    {
                        CommonFunctions.RedirectToLogin(this, "");
                    }
                    return;
                };

                return null;
            }
        }

        
        /// <summary>
        /// Direct transport: a GET to the "Location" resource with the property id as the query,
        /// sent with the stored cookies to the base URL from AMSIURL.
        /// </summary>
        public async Task<List<Model.Location>> GetLocationsList()
        {
            try
            {
                HttpWebRequest myHttpWebRequest;               

                // EscapeDataString percent-encodes the id, so "12 A" is sent as
                // "PropertyId=12%20A" and a space or "&" cannot break the query.
                myHttpWebRequest =
                    XPlatCommon.PELDEVIOWebRequest("GET", //GET or POST
                        "Location",
                        "PropertyId=" + Uri.EscapeDataString(this.PropertyId),
                        "application/json",
                        CommonFunctions.GetCookies(),
                        CommonFunctions.AMSIURL(this));

                // HttpWebRequest throws WebException for error status codes, which lands in the
                // catch below with the busy view hidden.
                HttpWebResponse httpRes = (HttpWebResponse)await myHttpWebRequest.GetResponseAsync();

                // Checked before the body is read: an invalid session shows a message, redirects
                // to login on dismissal, and returns null so the list is not rebound.
                if (CommonFunctions.SessionIsNotValid(httpRes))
                {
                    var builder2 = CommonFunctions.ShowMessage("Invalid session.", this, false);
                    builder2.DismissEvent += delegate
                    {
                        CommonFunctions.RedirectToLogin(this, "");
                        return;
                    };

                    return null;
                }
                
                // The body is read in full before Close releases the response stream.
                String strWebResp = new StreamReader(httpRes.GetResponseStream()).ReadToEnd();
                httpRes.Close();

                if (Locations.Count > 0) Locations.RemoveAll(i => true);

                Shared.Location myLocation = new Shared.Location();

                return myLocation.GetLocationsList(strWebResp, Locations);
            }
            catch (Exception gwlex)
            {
                bool gotologin = false;

                if (llBusyView != null) { llBusyView.Visibility = ViewStates.Gone; }
                var builder = CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(gwlex, ref gotologin), this, false);
                builder.DismissEvent += delegate
                {
                    if (gotologin)
                    {
                        CommonFunctions.RedirectToLogin(this, "");
                    }
                    return;
                };
                
                return null;
            }

        }

        /// <summary>
        /// IONAPI transport: the same query built as a relative path for GetAuthorizedData. A null
        /// reply returns null with no message; any other reply goes to HandleResponseIONAPI.
        /// </summary>
        public async Task<List<Model.Location>> GetLocationsListIONAPI()
        {
            try
            {
                string reqToken = "/Location?PropertyId=" + Uri.EscapeDataString(this.PropertyId);

                String strWebResp = await XPlatCommon.GetAuthorizedData(reqToken);

                if (strWebResp != null)
                {
                    return HandleResponseIONAPI(strWebResp);
                }
                else
                {
                    return null;
                }
            }
            catch (Exception gwlex1)
            {
                bool gotologin = false;

                if (llBusyView != null) { llBusyView.Visibility = ViewStates.Gone; }
                var builder = CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(gwlex1, ref gotologin), this, false);
                builder.DismissEvent += delegate
                {
                    if (gotologin)
                    {
                        CommonFunctions.RedirectToLogin(this, "");
                    }
                    return;
                };

                return null;
            }
        }
    }

    /// <summary>
    /// Feeds location rows to the ListView. It keeps the reference it was given, not a copy, so it
    /// shows whatever that list holds when a row is drawn.
    /// </summary>
    public class LocationListAdapter : BaseAdapter<Model.Location>
    {
        Activity context;
        public List<Model.Location> Locationlist;

        public LocationListAdapter(Activity context, List<Model.Location> allLocations)
        {
            this.context = context;
            this.Locationlist = allLocations;
        }

        public override int Count
        {
            get { return Locationlist.Count; }
        }

        /// <summary>
        /// The position doubles as the row id, so an id stays stable only while the list order
        /// does.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override Model.Location this[int position]
        {
            get { return Locationlist[position]; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            Model.Location loc = Locationlist[position];

            View view = convertView;
            // A recycled row is reused only if it is a LinearLayout; otherwise a new row is
            // inflated, using parent for layout parameters with attachToRoot false so that the
            // ListView adds the row itself.
            if (view == null || !(view is LinearLayout))
                view = context.LayoutInflater.Inflate(Resource.Layout.BldgLocWO_ListViewRow, parent, false);

            TextView txtLocationDesc = view.FindViewById<TextView>(Resource.Id.BldgLocWOlistDesc);
            TextView txtLocationGUID = view.FindViewById(Resource.Id.BldgLocWOlistGUID) as TextView;

            txtLocationDesc.SetText(loc.LocationDesc, TextView.BufferType.Normal);
            // The row also shows the GUID in its own TextView, next to the description.
            txtLocationGUID.SetText(loc.LocationGUID, TextView.BufferType.Normal);

            return view;
        }
    }
}

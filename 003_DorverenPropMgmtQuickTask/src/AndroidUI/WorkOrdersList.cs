/*
 * Loads the work orders for a property, building, unit or location, shows them in a list that can
 * be filtered by priority, and opens the work order screen to add a new one or edit an open one.
 * OnCreate reads the identifiers from the intent. OnStart shows the busy view, sets the header,
 * wires the priority spinner and starts an async fetch. The fetch goes through either the
 * authorized-data path or the direct web request path, depending on CommonFunctions.UseMingle.
 * Both paths replace the shared WOs list, while the spinner and item clicks work on FilteredWOs,
 * the list currently bound to the ListView. WorkOrdersListAdapter renders each row from that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Dorveren.PropMgmt.QuickTask.Model;
using Dorveren.PropMgmt.QuickTask.Shared;
using Android.Content.PM;
namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
    [Activity(Label = "")]
    public class WorkOrdersList : QuickTaskBaseActivity
    {
        /// <summary>
        /// WOs holds every fetched work order and FilteredWOs holds the subset on screen. After a
        /// fetch, or when "all" is chosen, both fields refer to the same list instance.
        /// </summary>
        List<WO> WOs = new List<WO>();
        List<WO> FilteredWOs = new List<WO>();
        /// <summary>
        /// Identifiers taken from the intent. When a location GUID is supplied, BId carries that
        /// GUID and UId is blank.
        /// </summary>
        string PId, BId, UId;
        string LocationGuid = "";
        string locationdesc = "";
        string CalledFrom = "";

        LinearLayout llBusyView = null;
        LinearLayout llfilterView = null;

        ListView woslistview = null;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            PId = Intent.GetStringExtra("propertyid");
            BId = Intent.GetStringExtra("bldgid");
            UId = Intent.GetStringExtra("unitid");
            LocationGuid = Intent.GetStringExtra("locationguid");
            locationdesc = Intent.GetStringExtra("locationdesc");
            CalledFrom = Intent.GetStringExtra("CalledFrom");

            // A non-empty location GUID takes the place of the building id and clears the unit, so
            // both fetch paths send the location as BldgId.
            if (LocationGuid != "" && LocationGuid != null)
            {
                BId = LocationGuid;
                UId = "";
            }

            SetContentView(Resource.Layout.WorkOrdersList);

            this.ActionBar.SetIcon(Android.Resource.Color.Transparent);
        }

       protected override void OnStart()
        {
            base.OnStart();
             // OnStart runs every time the activity becomes visible, so the list is fetched again
             // on each return from the work order screen. The busy view stays up until
             // PopulateList or an error handler hides it.
             llBusyView = null;
            llBusyView = FindViewById(Resource.Id.llBusyView) as LinearLayout;
            llBusyView.Visibility = ViewStates.Visible;
            string topHeader = "";
            // "manage:location" shows the location description, "manage:property" shows the
            // property id, and any other caller, including a null CalledFrom, shows the unit id.
            switch (CalledFrom)
            {
                case "manage:location":
                    topHeader = locationdesc;
                    break;
                case "manage:property":
                    topHeader = PId;
                    break;
                default:
                    topHeader = UId;
                    break;
            }

            CommonFunctions.CustomizeActionBar(this, topHeader);

            llfilterView = FindViewById(Resource.Id.llfilterlist) as LinearLayout;
            llfilterView.Visibility = ViewStates.Visible;
            var spinner = FindViewById<Spinner>(Resource.Id.spnSortPriority);

            ArrayAdapter spAdapter = ArrayAdapter.CreateFromResource(this, Resource.Array.sortpriority_array, Resource.Layout.simple_spinner_item);

            spAdapter.SetDropDownViewResource(Resource.Layout.simple_spinner_dropdown_item);
            spinner.Adapter = spAdapter;

            // Detaching before attaching keeps repeated OnStart calls from stacking several
            // handlers on the spinner.
            spinner.ItemSelected -= Spinner_ItemSelected;
            spinner.ItemSelected += Spinner_ItemSelected;
            // CreateListViewAdapter is async void, so OnStart returns before any data arrives.
            CreateListViewAdapter();
        }
        /// <summary>
        /// Filter by work order priority
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Spinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            // The selected label is matched case-insensitively against the priority names. Each
            // name maps to a one-letter Priority code: E, H, M or L.
            Spinner spinner = (Spinner)sender;
            var selectedSort = spinner.SelectedItem.ToString();

            // Nothing is filtered while WOs is empty, for example before the fetch finishes. Once
            // data arrives, CreateListViewAdapter shows the full list whatever the spinner shows.
            if (WOs != null && WOs.Count > 0)
            {
                // A label that matches no case leaves FilteredWOs as it was, but the list is still
                // rebuilt from it.
                switch (selectedSort.ToLower())
                {
                    case "all":
                        FilteredWOs = WOs;
                        break;
                    case "emergency":
                        FilteredWOs = WOs.Where(h => h.Priority == "E").ToList();
                        break;
                    case "high":
                        FilteredWOs = WOs.Where(h => h.Priority == "H").ToList();
                        break;
                    case "medium":
                        FilteredWOs = WOs.Where(h => h.Priority == "M").ToList();
                        break;
                    case "low":
                        FilteredWOs = WOs.Where(h => h.Priority == "L").ToList();
                        break;
                }
                PopulateList(FilteredWOs);
            }
        }
        /// <summary>
        /// Hide or display the bottom line.
        /// </summary>
        /// <param name="bHide">To display the bottom line pass false</param>
        void HideUnHideBottomLine(bool bHide)
        {
            // Passing true collapses the line (Gone). Passing false shows it.
            FindViewById(Resource.Id.llBottomLine).Visibility = bHide ? ViewStates.Gone : ViewStates.Visible;
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);

            // The existing refresh menu item is repurposed as an Add button with its own icon and
            // title.
            var filterRetMenu = menu.FindItem(Resource.Id.menuActionRefresh);
            filterRetMenu.SetVisible(true);

            filterRetMenu.SetIcon(Resource.Drawable.ic_action_add);
            filterRetMenu.SetTitle("Add");
            return true;
        }

        public override void QTRightItemClicked()
        {
            // Called with no GUID, so the work order screen gets neither WOHeaderGUID nor
            // AddEditView and opens for a new work order.
            ShowWorkOrderActivity();
        }

        void ShowWorkOrderActivity(string WOHeaderGUID = "")
        {
            var activity2 = new Intent(this, typeof(WorkOrderActivity));            
            activity2.PutExtra("PID", PId);
            activity2.PutExtra("BID", BId);
            activity2.PutExtra("UID", UId);
            activity2.PutExtra("LocationGUID", LocationGuid);
            activity2.PutExtra("LocationDesc", locationdesc);
            // A non-empty GUID adds the header GUID together with the "E" flag. An empty GUID adds
            // neither extra.
            if (WOHeaderGUID != "") { activity2.PutExtra("WOHeaderGUID", WOHeaderGUID); activity2.PutExtra("AddEditView", "E"); }
            activity2.PutExtra("CalledFrom", CalledFrom);
            // ClearTop reuses an existing WorkOrderActivity in the back stack instead of stacking
            // another copy.
            activity2.AddFlags(ActivityFlags.ClearTop);

            StartActivity(activity2);
        }

        void PopulateList(List<WO> thislist)
        {
            // The bottom line is hidden only when the list to show is empty.
            HideUnHideBottomLine(thislist.Count == 0);
            
            woslistview = null;
            woslistview = FindViewById(Resource.Id.woslistview) as ListView;


            // A new adapter wraps the given list on every call, so the ListView always matches the
            // list just passed in.
            woslistview.Adapter = new WorkOrdersListAdapter(this, thislist);
            // Removing the handler first keeps each click from being handled more than once after
            // repeated calls.
            woslistview.ItemClick -= HandleItemClick;
            woslistview.ItemClick += HandleItemClick;
        
            llBusyView.Visibility = ViewStates.Gone;
        }

        async void CreateListViewAdapter()
        {
            try
            {
                List<WO> wos;
                // UseMingle picks the data source. Both methods return null after they have
                // already reported a problem.
                if (CommonFunctions.UseMingle(this))
                {
                    wos = await GetWorkOrdersListIONAPI();
                }
                else
                    wos = await GetWorkOrdersList();

                // A null result leaves the current lists and screen as the fetch method left them.
                if (wos != null)
                {
                    WOs = wos;
                    FilteredWOs = WOs;
                    PopulateList(FilteredWOs);
                }
            }
            catch (Exception ex)
            {
                // Hides the busy view and only logs the message, so exceptions raised here are not
                // shown to the user.
                llBusyView.Visibility = ViewStates.Gone;
                System.Console.WriteLine(ex.Message);
            }
        }
        void HandleItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Only status "O" (open) opens for editing. The index refers to FilteredWOs because
            // that is the list bound to the ListView.
            if (FilteredWOs[e.Position].Status == "O")
            {
                ShowWorkOrderActivity(FilteredWOs[e.Position].KeyGUID);
            }
            else
            {
                CommonFunctions.ShowMessage("Use eService to view/edit this work order.",this);
            }
        }

        #region IONAPI
        List<WO> HandleResponseIONAPI(string responsemessage)
        {
            // The strings "unauthorized" and "internalservererror" are handled as error responses.
            // Any other string is parsed as the work order JSON.
            switch (responsemessage)
            {
                case "unauthorized":
                    {
                           // The login redirect runs only after the user dismisses the message.
                           CommonFunctions.ShowMessage("Invalid session.", this).DismissEvent += (sender, e) =>
                        {
                            CommonFunctions.RedirectToLogin(this, "");
                        };
                        return null;
                    }
                case "internalservererror":
                    {
                        CommonFunctions.ShowMessage("Server IPM API Suite error", this).DismissEvent += (sender, e) =>
                        {
                            if (llBusyView != null)
                                llBusyView.Visibility = ViewStates.Gone;
                        };
                        return null;
                    }
            }

            try
            {
                // Clearing WOs empties any list that shares this instance, including FilteredWOs
                // after an "all" selection, until CreateListViewAdapter reassigns it.
                if (WOs.Count > 0)
                    WOs.RemoveAll(i => true);//so that we don't have any ghost wos

                WOs = new WorkOrders().GetWorkOrdersList(responsemessage, WOs);//to use a common json converter

                return WOs;
            }
            catch (Exception ex)
            {
                // GetErrorMessage sets gotologin through ref before the dialog is shown. The
                // dismiss lambda captures this local and reads the final value.
                bool gotologin = false;
                if (llBusyView != null)
                    llBusyView.Visibility = ViewStates.Gone;

                CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(ex, ref gotologin), this).DismissEvent += (sender, e) =>
                {
                    if (gotologin)
                    {
                        CommonFunctions.RedirectToLogin(this, "");
                    }
                };
                return null;
            }
        }

        public async Task<List<WO>> GetWorkOrdersListIONAPI()
        {

            try
            {

                // Each id is escaped, so characters like '&' or spaces in them keep to their value.
                string url = "/WO?PropertyId=" + Uri.EscapeDataString(PId) + //Uri.EscapeDataString() is added for supporting special characters
                                                                                                        "&BldgId=" + Uri.EscapeDataString(BId ?? "") +
                                                                                                        "&UnitId=" + Uri.EscapeDataString(UId ?? "");

                string responsemessage = await Dorveren.PropMgmt.QuickTask.Shared.XPlatCommon.GetAuthorizedData(url);


                // A null response returns null without showing any message.
                if (responsemessage != null)
                {
                    return HandleResponseIONAPI(responsemessage);
                }

                return null;
            }
            catch (Exception ex)
            {
                bool gotologin = false;

                if (llBusyView != null)
                    llBusyView.Visibility = ViewStates.Gone;

                CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(ex, ref gotologin), this).DismissEvent += (sender, e) =>
                {
                    if (gotologin)
                    {
                        CommonFunctions.RedirectToLogin(this, "");
                    }
                };
                return null;
            }

        }

        #endregion

        public async Task<List<WO>> GetWorkOrdersList()
        {
            try
            {
                // Sends a GET with the same escaped query as the authorized-data path, using the
                // stored cookies and the base URL from AMSIURL.
                var myHttpWebResponse = (HttpWebResponse)await XPlatCommon.PELDEVIOWebRequest("GET", "WO", "PropertyId=" + Uri.EscapeDataString(PId) + "&BldgId=" + Uri.EscapeDataString(BId ?? "") + "&UnitId=" + Uri.EscapeDataString(UId ?? ""), "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(this)).GetResponseAsync();

                // The session is checked before the body is read, so an expired session redirects
                // to login instead of parsing the body.
                if (CommonFunctions.SessionIsNotValid(myHttpWebResponse))
                {
                    CommonFunctions.ShowMessage("Invalid session.", this).DismissEvent += (sender, e) =>
                    {
                        CommonFunctions.RedirectToLogin(this, "");
                    };
                    return null;
                }

                // Reads the whole body as one string for the shared JSON converter.
                string responsemessage = new StreamReader(myHttpWebResponse.GetResponseStream()).ReadToEnd();

                myHttpWebResponse.Close();

                // Same clearing and shared converter as HandleResponseIONAPI, so both paths fill
                // WOs the same way.
                if (WOs.Count > 0)
                    WOs.RemoveAll(i => true);//so that we don't have any ghost wos

                WOs = new WorkOrders().GetWorkOrdersList(responsemessage, WOs);//to use a common json converter

                return WOs;
            }
            catch (Exception ex)
            {
                bool gotologin = false;

                if (llBusyView != null)
                    llBusyView.Visibility = ViewStates.Gone;

                CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(ex, ref gotologin), this).DismissEvent += (sender, e) =>
                {
                    if (gotologin)
                    {
                        CommonFunctions.RedirectToLogin(this, "");                        
                    }
                };
                return null;
            }
        }
    }

     /// <summary>
     /// Binds a list of work orders to the ListView. It keeps a reference to the list it is given
     /// rather than a copy.
     /// </summary>
     public class WorkOrdersListAdapter : BaseAdapter<WO>
    {
        Activity context = null;

        public List<WO> WorkOrderslist;
        public WorkOrdersListAdapter(Activity context, List<WO> allwos) : base()
        {

            this.context = context;
            this.WorkOrderslist = allwos;

        }

        public override int Count
        {
            get
            {
                return WorkOrderslist.Count;
            }
        }

        public override long GetItemId(int position)
        {
            // The row id is simply the position, so ids are not stable across rebuilds.
            return position;
        }

       

        public override WO this[int position]
        {
            get { return WorkOrderslist[position]; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var woitem = WorkOrderslist[position];
            View view = convertView; // re-use an existing view, if one is available
            // A recycled view is reused only when it is a LinearLayout. Otherwise a new row is
            // inflated without attaching it to the parent.
            if (view == null || !(view is LinearLayout)) // otherwise create a new one
                view = context.LayoutInflater.Inflate(Resource.Layout.WorkOrdersListItem, parent, false);

             var txtDue = view.FindViewById<TextView>(Resource.Id.txtDue);
             var txtDesc = (view.FindViewById(Resource.Id.txtDesc) as TextView);


            // SubmittedOn is parsed with DateTime.Parse under the current culture, so a value it
            // cannot parse throws here. Status "C" shows Closed and every other value shows Open.
            txtDue.SetText("Submitted: " + string.Format("{0:ddd, MMM dd, yyyy hh:mm tt}", DateTime.Parse(woitem.SubmittedOn)) + 
                "\nStatus:" +
                (woitem.Status == "C" ? " Closed" : " Open")
                , TextView.BufferType.Normal);
            // Each row reads "number - title".
            txtDesc.SetText(woitem.WONumber + " - " + woitem.WOTitle, TextView.BufferType.Normal);

            return view;
        }
    }

    
}

/*
 * Lists the units of one building, lets the user filter them by unit id from a search box, and
 * opens the work orders of the tapped unit. OnCreate stores the property, building and caller tag
 * from the intent. OnStart shows the busy view and runs CreateListViewAdapter, which loads through
 * either GetUnitsListIONAPI with HandleResponseIONAPI or the direct GetUnitsList. Each successful
 * parse sets both Units and CachedUnits to the returned list, and only then is unitslistview found
 * and bound. Typing in the search box rebuilds Units as a subset of CachedUnits and swaps in a new
 * adapter, so row taps index the list currently shown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Dorveren.PropMgmt.QuickTask.Model;
using Dorveren.PropMgmt.QuickTask.Shared;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;

namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
    [Activity(Label = "")]
    public class UnitList : QuickTaskBaseActivity, SearchView.IOnQueryTextListener
    {
        /// <summary>
        /// The list the current adapter shows, either the full result or a filtered subset.
        /// HandleItemClick indexes it by row position.
        /// </summary>
        List<Unit> Units = new List<Unit>();
        /// <summary>
        /// Ids and caller tag from the launching intent. CalledFrom is forwarded unchanged to
        /// WorkOrdersList.
        /// </summary>
        string PropertyId, BldgId, CalledFrom;
        LinearLayout llBusyView;
        /// <summary>
        /// Stays null until the first successful load, and OnQueryTextChange relies on that to do
        /// nothing before then.
        /// </summary>
        ListView unitslistview;

        /// <summary>
        /// Full result of the last successful fetch. Filtering always starts from it, so clearing
        /// the search box restores every unit.
        /// </summary>
        List<Unit> CachedUnits;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            PropertyId = Intent.GetStringExtra("propertyid");
            BldgId = Intent.GetStringExtra("bldgid");
            CalledFrom = Intent.GetStringExtra("CalledFrom");

            // Reuses the building screen's layout, which provides the list and busy view ids used
            // below.
            SetContentView(Resource.Layout.bldgslayout);

            //support icon  
            ActionBar.SetIcon(Android.Resource.Color.Transparent);

            

        }

        /// <summary>
        /// The search item must already be in the menu after the base call, since FindItem is used
        /// without a null check. Returning true lets the menu be shown.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);

            menu.FindItem(Resource.Id.search).SetVisible(true);
            Android.App.SearchManager manager = (Android.App.SearchManager)GetSystemService(Context.SearchService);
            Android.Widget.SearchView searchView = (Android.Widget.SearchView)menu.FindItem(Resource.Id.search).ActionView;
            // Searchable info comes from this activity's component, and this activity is the
            // listener, so typed text reaches OnQueryTextChange.
            searchView.SetSearchableInfo(manager.GetSearchableInfo(ComponentName));
            searchView.SubmitButtonEnabled = true;
            searchView.SetOnQueryTextListener(this);

            return true;

        }



        public bool OnQueryTextChange(string newText)
        {
            // unitslistview and CachedUnits are set only after a fetch succeeds, so typing before
            // that filters nothing.
            if (unitslistview == null)
                return true;
            if (Android.Text.TextUtils.IsEmpty(newText))
            {
                unitslistview.ClearTextFilter();
                // Units becomes the cached list object itself, not a copy.
                Units = CachedUnits;
            }
            else
            {
                unitslistview.SetFilterText(newText);
                // FindAll builds a new list of units whose UnitId contains the text anywhere, with
                // case-sensitive matching. For example, "10" keeps "101" and "210" but not "1-0".
                Units = CachedUnits.FindAll(x => x.UnitId.Contains(newText));
            }

            //Refresh list view
            unitslistview.Adapter = null;
            // A new adapter over the new Units replaces the old one, so the rows redraw from the
            // filtered or restored list.
            unitslistview.Adapter = new UnitListAdapter(this, Units);
            return true;
        }


        /// <summary>
        /// Returning false leaves submit to the SearchView's default action, because filtering
        /// already happens as the text changes.
        /// </summary>
        public bool OnQueryTextSubmit(string query)
        {
            return false;
        }

        /// <summary>
        /// Runs on each return to this screen, so the units are fetched again every time.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();

            llBusyView = null;
            llBusyView = FindViewById(Resource.Id.llBusyView) as LinearLayout;
            llBusyView.Visibility = ViewStates.Visible;

            //change the actionbar 
            CommonFunctions.CustomizeActionBar(this, "Select Unit", false);
            CreateListViewAdapter();


        }

        
        /// <summary>
        /// Create a list adapter and attach it to the view, also, retrieves property units from amsi
        /// </summary>
        private async void CreateListViewAdapter()
        {
            // Because this is async void, its errors are caught here: the busy view is hidden and
            // the message is only written to the console.
            try
            {
                List<Unit> units;
                // UseMingle chooses between the ION path and the direct request, in the same way
                // as the building screen.
                if (CommonFunctions.UseMingle(this))
                {
                    units = await GetUnitsListIONAPI();
                }
                else
                {
                    units = await GetUnitsList();
                }

                // A failed fetch returns null and leaves Units as it was.
                if (units != null)
                {
                    Units = units;
                    // The list view is stored only here. Until this line runs, OnQueryTextChange
                    // treats the screen as not yet loaded.
                    unitslistview = FindViewById(Resource.Id.list) as ListView;
                    UnitListAdapter adapter = new UnitListAdapter(this, Units);
                    unitslistview.Adapter = adapter;
                    // Removed before it is added, so returns to this screen keep one handler.
                    unitslistview.ItemClick -= HandleItemClick;
                    unitslistview.ItemClick += HandleItemClick;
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
        /// Handles what happens when a row is clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Units is the list the current adapter was built from, so the tap position matches
            // even while a filter is active.
            var selectedUnit = Units[e.Position].UnitId;

            Intent intent = new Intent(this, typeof(WorkOrdersList));
            intent.PutExtra("propertyid", PropertyId);
            intent.PutExtra("bldgid", BldgId);
            intent.PutExtra("unitid", selectedUnit.ToString());
            // The tag passes through as received, for example "manage:building" or "inspect" from
            // BuildingList.
            intent.PutExtra("CalledFrom", CalledFrom);
            intent.AddFlags(ActivityFlags.ReorderToFront);
            StartActivity(intent);
        }



        /// <summary>
        /// HandleResponseIONAPI convert ion response from json to object
        /// </summary>
        /// <param name="responsemessage"></param>
        /// <returns>List<Unit></returns>
        List<Unit> HandleResponseIONAPI(string responsemessage)
        {
            try
            {
                // The ION path reports an auth failure as the literal string "unauthorized", so it
                // is checked before parsing.
                if (responsemessage == "unauthorized")
                {

                    var alert = CommonFunctions.ShowMessage("Invalid session.", this, false);
                    alert.DismissEvent += delegate {
                        CommonFunctions.RedirectToLogin(this, "");
                    };

                    return null;
                }


                // Emptying Units in place also empties CachedUnits and the current adapter's list
                // whenever they share this object.
                if (Units.Count > 0)
                {
                    Units.RemoveAll(x => { return true; });
                }
                // Parsed with the shared Units helper for the configured web API version. The
                // emptied list and false are passed along with the JSON.
                Units =  new Shared.Units(GlobalDataStorage.PeldevioWebAPIVersion).GetUnitsList(responsemessage, Units, false);
                // CachedUnits and Units now refer to the same list, which becomes the unfiltered
                // starting point for search.
                CachedUnits = Units;
                return Units;
            }
            catch (Exception ex)
            {
                bool gotologin = false;
                if (llBusyView != null)
                {
                    llBusyView.Visibility = ViewStates.Gone;

                }
                // GetErrorMessage sets gotologin through ref, and the login redirect happens only
                // after the alert is dismissed.
                var alert = CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(ex, ref gotologin), this, false);
                alert.DismissEvent += delegate {
                    if (gotologin)
                        CommonFunctions.RedirectToLogin(this, "");
                };
                return null;
            }
        }

        /// <summary>
        /// Retrieves http web response from amsi ws and converts it to list of units
        /// </summary>
        /// <returns>Task<List<Unit>></returns>
        public async System.Threading.Tasks.Task<List<Unit>> GetUnitsList()
        {
            try
            {
                // BldgId is escaped into the query like PropertyId.
                HttpWebResponse response = (HttpWebResponse) await XPlatCommon.PELDEVIOWebRequest("GET", "Unit", "PropertyId="
                    + System.Uri.EscapeDataString(PropertyId)
                    + "&BldgId=" + System.Uri.EscapeDataString(BldgId), "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(this)).GetResponseAsync();

                // For an invalid session an alert is shown and the login redirect is deferred to
                // its dismissal. Null leaves the bound rows alone.
                if (CommonFunctions.SessionIsNotValid(response))
                {
                    var alert = CommonFunctions.ShowMessage("Invalid session.", this, false);
                    alert.DismissEvent += delegate {
                        CommonFunctions.RedirectToLogin(this, "");
                    };
                    return null;
                }

                // The body is read fully into a string before the response is closed, because the
                // parser takes text.
                var ResponseMessage = new StreamReader(response.GetResponseStream()).ReadToEnd();
                response.Close();
                if (Units.Count > 0)
                {
                    Units.RemoveAll(x => { return true; });
                }
                Units = new Shared.Units(GlobalDataStorage.PeldevioWebAPIVersion).GetUnitsList(ResponseMessage, Units, false);
                CachedUnits = Units;
                return Units;
            }
            catch (Exception ex)
            {
                bool gotologin = false;
                if (llBusyView != null)
                {
                    llBusyView.Visibility = ViewStates.Gone;

                }
                // Same error handling as the ION path: hide the busy view, show the message, and
                // redirect to login on dismissal only if GetErrorMessage asked for it.
                var alert = CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(ex, ref gotologin), this, false);
                alert.DismissEvent += delegate {
                    if (gotologin)
                        CommonFunctions.RedirectToLogin(this, "");
                };
                return null;
            }
        }


        /// <summary>
        /// Retrieves http web response from ion api and converts it to list of units
        /// </summary>
        /// <returns>Task<List<Unit>></returns>
        public async System.Threading.Tasks.Task<List<Unit>> GetUnitsListIONAPI()
        {
            try
            {
                // Same property and building query as the direct request, sent as a relative path
                // through XPlatCommon.GetAuthorizedData. A null id throws inside EscapeDataString
                // and reaches the catch below.
                string result = await XPlatCommon.GetAuthorizedData("/Unit?" + "PropertyId="
                               + System.Uri.EscapeDataString(PropertyId)
                               + "&BldgId=" + System.Uri.EscapeDataString(BldgId));

                // A null result is returned as null with no alert, so the screen keeps what it
                // already shows.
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
    /// Binds a unit list to rows. It keeps the caller's list reference, so OnQueryTextChange builds
    /// a new adapter whenever Units is replaced.
    /// </summary>
    public class UnitListAdapter : BaseAdapter<Unit>
    {
        //a reference to the activity calling this adapter
        Activity context = null;
        public List<Unit> Unitlist;
        public UnitListAdapter(Activity context, List<Unit> allunits)
        {
            this.context = context;
            this.Unitlist = allunits;
        }
        public override int Count
        {
            get { return Unitlist.Count; }
        }
        
        public override long GetItemId(int position)
        {
            // The row id is the position within the list shown, so it changes when a filter is
            // applied.
            return position;
        }

        public override Unit this[int position]
        {
            get { return Unitlist[position]; }
        }
        
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var unit = Unitlist[position];
            //reuse and or inflate the view
            View view = convertView;
            // convertView is reused only when it is a LinearLayout. Otherwise unit_listview_items
            // is inflated fresh without being attached to parent.
            if (view == null || !(view is LinearLayout))
                view = context.LayoutInflater.Inflate(Resource.Layout.unit_listview_items, parent, false);

            //grab the controls and populate them
            var unitaddress = view.FindViewById<TextView>(Resource.Id.unititemaddress);
            var unitid = view.FindViewById(Resource.Id.unititemid) as TextView;
            // The first text view shows two lines: "Type: " followed by the unit type, then the
            // address. The second text view shows the unit id.
            unitaddress.SetText("Type: " + unit.UnitType + "\n" + unit.UnitAddress, TextView.BufferType.Normal);
            unitid.SetText(unit.UnitId, TextView.BufferType.Normal);

            //return the view to the calling party
            return view;
        }
    }
}

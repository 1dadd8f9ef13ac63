/*
 * Shows the available units of one property on Android and lets the user narrow the list by unit
 * type, bedrooms, vacant or notice status and, when amenities are tracked, by amenity. OnCreate
 * fills availabilityparams from the intent extras, then SetupScreen draws the filter controls and
 * starts the first load. Every filter change writes the new value into availabilityparams and
 * reloads, through LoadUnitsIONAPI when CommonFunctions.UseMingle is true and through LoadUnits
 * otherwise. Both paths replace AvailableUnits, rebuild the amenity filters and bind FilteredUnits
 * to AvailableUnitListAdapter. Tapping a row opens UnitDetailActivity for that unit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Dorveren.IPM.QuickTask.DataAccess;
using System.Net;
using System.IO;
using Dorveren.PropMgmt.QuickTask.Model;
using Dorveren.PropMgmt.QuickTask.Shared;

namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
    /// <summary>
    /// The label is empty because OnStart sets the action bar title from the unit name.
    /// </summary>
    [Activity(Label = "")]
    public class AvailabilityActivity : QuickTaskBaseActivity
    {
        /// <summary>
        /// Holds the current filter and display state: property, unit type and subtype, bedrooms,
        /// VA/NA flags, sort order, unit name and amenity tracking. The query builders, the labels,
        /// the adapter and the detail intent all read from it.
        /// </summary>
        public Dorveren.PropMgmt.QuickTask.Model.Availabilty availabilityparams = new Dorveren.PropMgmt.QuickTask.Model.Availabilty();
        /// <summary>
        /// Holds the full result of the latest load. Each response replaces it with a new list.
        /// </summary>
        public List<Unit> AvailableUnits = new List<Unit>();
        /// <summary>
        /// Holds the units actually shown. The adapter and HandleItemClick both index this list, so
        /// a list view position maps directly to an entry here.
        /// </summary>
        public List<Unit> FilteredUnits = new List<Unit>();
        public InquireAvailability InquireService = new InquireAvailability();
        /// <summary>
        /// Amenity codes to preselect. AdjustAmenityFilters marks the matching filters and then
        /// empties this list, so the codes apply to one load only.
        /// </summary>
        public List<string> FilteredAmenityList = new List<string>();

        /// <summary>
        /// These request codes tell OnActivityResult which lookup is returning. Each must be
        /// distinct.
        /// </summary>
        const int UNITTYPE_LOOKUP_REQUEST = 1; //should be a non-zero value
        const int BEDROOMS_LOOKUP_REQUEST = 2; //should be a non-zero value
        const int SORTBY_LOOKUP_REQUEST = 3; //should be a non-zero value

        /// <summary>
        /// llBusyView is the loading indicator. iascreen is the main content, made visible once
        /// units have been bound.
        /// </summary>
        LinearLayout llBusyView;
        LinearLayout iascreen;
        ListView unitslistview;
        public bool bRepopulateTableOnFilterChange;
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // The layout must be set before any FindViewById call below.
            SetContentView(Resource.Layout.AvailabilityList);
            ActionBar.SetIcon(Android.Resource.Color.Transparent);
            llBusyView = null;
            llBusyView = FindViewById(Resource.Id.loadbusy) as LinearLayout;
            iascreen = FindViewById<LinearLayout>(Resource.Id.iascreen);

            // Fills availabilityparams from the extras. The two flag extras count as true only
            // when they are exactly "Y". This must run before SetupScreen, which reads
            // PropertyName and UnitLongName from the parameters.
            InquireService.InitializeAvailability(Intent.GetStringExtra("propertyid"), Intent.GetStringExtra("propertyname"), Intent.GetStringExtra("usebldgnumber") == "Y",
                Intent.GetStringExtra("policyunitname"), Intent.GetStringExtra("trackamenities") == "Y", availabilityparams);

            SetupScreen();

            SetupScreenControls();
        }

        /// <summary>
        /// Styles the three lookup rows as rounded frames and makes each one open LookUpActivity
        /// with its own request code.
        /// </summary>
        private void SetupScreenControls()
        {
            View UnitTypeLookupBtn = FindViewById<LinearLayout>(Resource.Id.unittypelookupbtn);
            UnitTypeLookupBtn.SetBackgroundResource(Resource.Drawable.formframerounded);
            UnitTypeLookupBtn.Click += new EventHandler(UnitTypeLookUp);

            View BedroomsLookupBtn = FindViewById<LinearLayout>(Resource.Id.bedroomslookupbtn);
            BedroomsLookupBtn.SetBackgroundResource(Resource.Drawable.formframerounded);
            BedroomsLookupBtn.Click += new EventHandler(BedroomsLookUp);

            View SortOrderLookupBtn = FindViewById<LinearLayout>(Resource.Id.sortorderlookupbtn);
            SortOrderLookupBtn.SetBackgroundResource(Resource.Drawable.formframerounded);
            SortOrderLookupBtn.Click += new EventHandler(SortOrderLookUp);
        }
        void UnitTypeLookUp(object sender, EventArgs e)
        {
            // The current type and subtype are joined with '|'. For example, type "2BR" and
            // subtype "X" give "2BR|X". OnActivityResult splits the returned id on the same
            // character.
            CallLookup("availabilityunittype", "", availabilityparams.UnitType + "|" + availabilityparams.UnitSubType, availabilityparams.UnitType, UNITTYPE_LOOKUP_REQUEST);
        }
        void BedroomsLookUp(object sender, EventArgs e)
        {
            CallLookup("availabilitybedrooms", "", availabilityparams.Bedrooms, availabilityparams.Bedrooms, BEDROOMS_LOOKUP_REQUEST);
        }
        void SortOrderLookUp(object sender, EventArgs e)
        {
            // Converts the sort order into the lookup's code, "1" to "5". An unmapped order sends
            // an empty code. The same codes appear in OnActivityResult and in the SortOrder query
            // parameter, so all three mappings must stay aligned.
            string ss = "";
            switch (availabilityparams.SortOrder)
            {
                case UnitListSortOrder.TypePlusDaysVacant:
                    ss = "1";
                    break;
                case UnitListSortOrder.TypePlusExpectReadyDate:
                    ss = "2";
                    break;
                case UnitListSortOrder.TypePlusMarketRent:
                    ss = "3";
                    break;
                case UnitListSortOrder.TypePlusID:
                    ss = "4";
                    break;
                case UnitListSortOrder.ID:
                    ss = "5";
                    break;
                default:
                    break;
            }
            CallLookup("availabilitysortorder", "", ss, ss, SORTBY_LOOKUP_REQUEST);
        }
 
        /// <summary>
        /// Starts LookUpActivity with the lookup kind, the current id and value for preselection,
        /// and the property id. The chosen item comes back to OnActivityResult under requestcode.
        /// </summary>
        private void CallLookup(string lookupcode, string callerscreen, string incomingid, string incomingvalue, int requestcode)
        {
            var activity2 = new Intent(this, typeof(LookUpActivity));

            activity2.PutExtra("LookupCode", lookupcode);
            activity2.PutExtra("CallerScreen", callerscreen);
            activity2.PutExtra("incomingid", incomingid);
            activity2.PutExtra("incomingvalue", incomingvalue);
            activity2.PutExtra("propertyid", availabilityparams.PropertyId);
            activity2.AddFlags(ActivityFlags.ClearTop);
            StartActivityForResult(activity2, requestcode);

        }
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            // Any result other than Ok, such as the user backing out, leaves the filters and the
            // list unchanged.
            if (resultCode == Result.Ok)
            {
                string newid = "";
                if (data != null)
                {
                    // The lookup returns its selection in the "id" extra. newid keeps its empty
                    // default when no data intent comes back.
                    newid = data.GetStringExtra("id");
                    string newvalue = data.GetStringExtra("value");

                }

                switch (requestCode)
                {
                    case UNITTYPE_LOOKUP_REQUEST:
                        // The id is expected as "type|subtype". The first part becomes UnitType
                        // and the second becomes UnitSubType, and only the type is shown in the
                        // label.
                        string[] sstype = newid.Split('|');
                        availabilityparams.UnitType = sstype[0];
                        availabilityparams.UnitSubType = sstype[1];

                        CommonFunctions.SetFieldValue(this, Resource.Id.unittypetxt, availabilityparams.UnitType ?? "", "textview");
                        if (CommonFunctions.UseMingle(this))
                        {
                            LoadUnitsIONAPI();
                        }
                        else
                        {
                            LoadUnits();
                        }
                        break;
                    case BEDROOMS_LOOKUP_REQUEST:
                        // The bedrooms id is stored as it is and sent unchanged as the bedrooms
                        // query parameter.
                        availabilityparams.Bedrooms = newid;
                        CommonFunctions.SetFieldValue(this, Resource.Id.bedroomstxt, availabilityparams.Bedrooms, "textview");
                        if (CommonFunctions.UseMingle(this))
                        {
                            LoadUnitsIONAPI();
                        }
                        else
                        {
                            LoadUnits();
                        }

                         break;
                    case SORTBY_LOOKUP_REQUEST:

                        // Maps the lookup code back to the enum. An unknown code keeps the
                        // previous sort order, but the label is still refreshed and the units are
                        // still reloaded.
                        switch (newid)
                        {
                            case "1":
                                availabilityparams.SortOrder = UnitListSortOrder.TypePlusDaysVacant;
                                break;
                            case "2":
                                availabilityparams.SortOrder = UnitListSortOrder.TypePlusExpectReadyDate;
                                break;
                            case "3":
                                availabilityparams.SortOrder = UnitListSortOrder.TypePlusMarketRent;
                                break;
                            case "4":
                                availabilityparams.SortOrder = UnitListSortOrder.TypePlusID;
                                break;
                            case "5":
                                availabilityparams.SortOrder = UnitListSortOrder.ID;
                                break;
                            default:
                                break;
                        }
                        CommonFunctions.SetFieldValue(this, Resource.Id.sortordertxt, GetSortOrderDisplayValue(), "textview");

                        if (CommonFunctions.UseMingle(this))
                        {
                            LoadUnitsIONAPI();
                        }
                        else
                        {
                            LoadUnits();
                        }
                        break;
                }
             }
        }
        protected override void OnStart()
        {
            base.OnStart();
            // The title is built from the policy unit name. For example, "Unit" gives "Unit
            // Availability".
            CommonFunctions.CustomizeActionBar(this, availabilityparams.UnitLongName + " Availability", true);
        }
  
        /// <summary>
        /// Builds the label shown beside the sort button from the unit name. For example, with
        /// UnitLongName "Unit" the TypePlusMarketRent order shows "Unit Type + Market Rent". An unmapped order
        /// shows an empty label.
        /// </summary>
        private string GetSortOrderDisplayValue()
        {
            string returnstring = "";
            switch (availabilityparams.SortOrder)
            {
                case UnitListSortOrder.TypePlusDaysVacant:
                    returnstring = availabilityparams.UnitLongName + " Type + Days Vacant";
                    break;
                case UnitListSortOrder.TypePlusExpectReadyDate:
                    returnstring = availabilityparams.UnitLongName + " Type + Expect Make Ready";
                    break;
                case UnitListSortOrder.TypePlusMarketRent:
                    returnstring = availabilityparams.UnitLongName + " Type + Market Rent";
                    break;
                case UnitListSortOrder.TypePlusID:
                    returnstring = availabilityparams.UnitLongName + " Type " + availabilityparams.UnitLongName + " ID";
                    break;
                case UnitListSortOrder.ID:
                    returnstring = availabilityparams.UnitLongName + " ID";
                    break;
                default:
                    break;
            }
            return returnstring;
        }

        /// <summary>
        /// Registers long-press menus on the unit type and bedrooms rows, which offer the clear
        /// actions in OnContextItemSelected. It then fills every label and switch from
        /// availabilityparams.
        /// </summary>
        private void SetUpFilters()
        {
            RegisterForContextMenu(FindViewById<LinearLayout>(Resource.Id.unittypelookupbtn));
            RegisterForContextMenu(FindViewById<LinearLayout>(Resource.Id.bedroomslookupbtn));

            CommonFunctions.SetFieldValue(this, Resource.Id.unittypelabel, availabilityparams.UnitLongName + " Type:", "textview");
            CommonFunctions.SetFieldValue(this, Resource.Id.unittypetxt, availabilityparams.UnitType ?? "", "textview");
            CommonFunctions.SetFieldValue(this, Resource.Id.bedroomstxt, availabilityparams.Bedrooms, "textview");
            CommonFunctions.SetFieldValue(this, Resource.Id.sortordertxt, GetSortOrderDisplayValue(), "textview");

            CommonFunctions.SetFieldValue(this, Resource.Id.estateNameTextView, "PROPERTY: " + availabilityparams.PropertyName.ToUpper(), "textview");
            // The switches get their starting values before the CheckedChange handlers are
            // attached below, so setting those values cannot trigger a reload.
            CommonFunctions.SetFieldValue(this, Resource.Id.vacantAvailableUnitsSwitch, availabilityparams.IncludeVA ? "Y" : "N", "switch");
            CommonFunctions.SetFieldValue(this, Resource.Id.noticeAvailableUnitsSwitch, availabilityparams.IncludeNA ? "Y" : "N", "switch");
            CommonFunctions.SetFieldValue(this, Resource.Id.availableunitslabel, "AVAILABLE " + availabilityparams.UnitLongName.ToUpper(), "textview");

            
            var VAToggle = FindViewById<Switch>(Resource.Id.vacantAvailableUnitsSwitch);
            VAToggle.CheckedChange += HandleToggleVA;

            var NAToggle = FindViewById<Switch>(Resource.Id.noticeAvailableUnitsSwitch);
            NAToggle.CheckedChange += HandleToggleNA;

            // The amenity header, separator lines and filter scroller are made visible only when
            // the property tracks amenities. Otherwise they stay as the layout declares them.
            if (availabilityparams.TrackAmenities)
            {
                FindViewById<LinearLayout>(Resource.Id.availabilityamenitylabellayout).Visibility = ViewStates.Visible;
                FindViewById(Resource.Id.available_unit_amenity_line).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.availableamenityfilterscroller).Visibility = ViewStates.Visible;
                FindViewById(Resource.Id.available_unit_amenity_filter_line).Visibility = ViewStates.Visible;
                FindViewById<HorizontalScrollView>(Resource.Id.amenityfilterscroller).Visibility = ViewStates.Visible;
            }

        }

        /// <summary>
        /// Copies the switch state into IncludeVA and reloads. The new value is sent as the VA=Y or
        /// VA=N query parameter.
        /// </summary>
        void HandleToggleVA(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            availabilityparams.IncludeVA = ((Switch)sender).Checked;
            if (CommonFunctions.UseMingle(this))
            {
                LoadUnitsIONAPI();
            }
            else
            {
                LoadUnits();
            }
        }
        /// <summary>
        /// Copies the switch state into IncludeNA and reloads. The new value is sent as the NA=Y or
        /// NA=N query parameter.
        /// </summary>
        void HandleToggleNA(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            availabilityparams.IncludeNA = ((Switch)sender).Checked;
            if (CommonFunctions.UseMingle(this))
            {
                LoadUnitsIONAPI();
            }
            else
            {
                LoadUnits();
            }
        }

        /// <summary>
        /// Processes the body returned by the ION API path. The literal text "unauthorized" is
        /// treated as an expired session: the user sees a message and is sent to login when it is
        /// dismissed. Any other body is parsed exactly as LoadUnits parses its response. A parse
        /// failure shows the error together with the raw response. The busy view is hidden at the
        /// end whichever path runs.
        /// </summary>
        void HandleResponseIONAPI(string responsemessage)
        {
            try
            {
                if (responsemessage != "unauthorized")
                {
                    // A new list replaces the previous result, so units from an earlier filter
                    // cannot carry over.
                    AvailableUnits = null;
                    AvailableUnits = new List<Unit>();

                    Units units = new Units(GlobalDataStorage.PeldevioWebAPIVersion);

                    AvailableUnits = units.GetUnitsList(responsemessage, AvailableUnits, true);

                    // The amenity filters must be rebuilt from the new units before the list is
                    // bound, because binding filters by them. The scroller is then rebuilt from
                    // the same filters.
                    if (availabilityparams.TrackAmenities)
                    {
                        AdjustAmenityFilters();
                    }

                    SetupAvailableUnitsListView();

                    LoadAmenitiesScroller();

                    iascreen.Visibility = ViewStates.Visible;
                }
                else
                {
                    llBusyView.Visibility = ViewStates.Gone;
                    CommonFunctions.ShowMessage("Invalid session.", this, false).DismissEvent += (sender, e) => {
                        CommonFunctions.RedirectToLogin(this, "");
                    };
                }
            }
            catch (System.Exception e)
            {
                llBusyView.Visibility = ViewStates.Gone;
                CommonFunctions.ShowMessage("Error! " + e.Message + "\n\nWeb request responded with: " + responsemessage, this, false);
            }
            llBusyView.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Loads units with a direct GET to the "Unit" endpoint, using the session cookies and the
        /// site URL. The query string is built from availabilityparams. For example, PropertyId "P
        /// 1", bedrooms "2", no type, VA on, NA off and TypePlusID give
        /// "PropertyId=P%201&amp;BldgId=&amp;caller=availability&amp;bedrooms=2&amp;unittype=&amp;unitsubtype=&amp;VA=Y&amp;NA=N&amp;SortOrder=4".
        /// A null or empty value simply leaves its parameter empty.
        /// </summary>
        async void LoadUnits()
        {
            try
            {
                var jsonstring = "";
                jsonstring = "PropertyId=" + System.Uri.EscapeDataString(availabilityparams.PropertyId) + "&BldgId=&caller=availability";
                jsonstring = jsonstring + "&bedrooms=" + availabilityparams.Bedrooms;
                jsonstring = jsonstring + "&unittype=" + availabilityparams.UnitType;
                jsonstring = jsonstring + "&unitsubtype=" + availabilityparams.UnitSubType;
                jsonstring = jsonstring + "&VA=" + (availabilityparams.IncludeVA ? "Y" : "N");
                jsonstring = jsonstring + "&NA=" + (availabilityparams.IncludeNA ? "Y" : "N");

                // Sends the same "1" to "5" codes that the sort order lookup uses. An unmapped
                // order sends no SortOrder parameter at all.
                switch (availabilityparams.SortOrder)
                {
                    case UnitListSortOrder.TypePlusDaysVacant:
                        jsonstring += "&SortOrder=1";
                        break;
                    case UnitListSortOrder.TypePlusExpectReadyDate:                        
                        jsonstring += "&SortOrder=2";
                        break;
                    case UnitListSortOrder.TypePlusMarketRent:
                        jsonstring += "&SortOrder=3";
                        break;
                    case UnitListSortOrder.TypePlusID:
                        jsonstring += "&SortOrder=4";
                        break;
                    case UnitListSortOrder.ID:
                        jsonstring += "&SortOrder=5";
                        break;
                    default:
                        break;
                }
                var request = XPlatCommon.PELDEVIOWebRequest("GET", "Unit", jsonstring, "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(this));

                var response = (HttpWebResponse)await request.GetResponseAsync();

                // The session is checked before the body is read. An invalid session stops the
                // load and sends the user to login once the message is dismissed.
                if (CommonFunctions.SessionIsNotValid(response))
                {
                    CommonFunctions.ShowMessage("Invalid session.", this, false).DismissEvent += (sender, e) => {
                        CommonFunctions.RedirectToLogin(this, "");
                    };
                    return;
                }


                // The whole body is read into a string before the response is closed, because
                // parsing needs the full text.
                var text = new StreamReader(response.GetResponseStream()).ReadToEnd();
                response.Close();

                AvailableUnits = null;
                AvailableUnits = new List<Unit>();

                Units units = new Units(GlobalDataStorage.PeldevioWebAPIVersion);

                AvailableUnits = units.GetUnitsList(text, AvailableUnits,true);

                if (availabilityparams.TrackAmenities)
                {
                    AdjustAmenityFilters();
                }

                SetupAvailableUnitsListView();

                LoadAmenitiesScroller();

                iascreen.Visibility = ViewStates.Visible;
             }
            catch (System.Exception e)
            {
                llBusyView.Visibility = ViewStates.Gone;
                bool gotologin = false;
                CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(e, ref gotologin), this, false).DismissEvent += (sender, e2) => {
                    if(gotologin)
                        CommonFunctions.RedirectToLogin(this, "");
                };
            }
        }

        /// <summary>
        /// Builds the same query string as LoadUnits and fetches it through
        /// XPlatCommon.GetAuthorizedData as "/Unit?" plus the query. A non-null body goes to
        /// HandleResponseIONAPI for parsing and binding. A null body ends the load without changing
        /// the list.
        /// </summary>
        async void LoadUnitsIONAPI()
        {
            try
            {
                var jsonstring = "";
                jsonstring = "PropertyId=" + System.Uri.EscapeDataString(availabilityparams.PropertyId) + "&BldgId=&caller=availability";
                jsonstring = jsonstring + "&bedrooms=" + availabilityparams.Bedrooms;
                jsonstring = jsonstring + "&unittype=" + availabilityparams.UnitType;
                jsonstring = jsonstring + "&unitsubtype=" + availabilityparams.UnitSubType;
                jsonstring = jsonstring + "&VA=" + (availabilityparams.IncludeVA ? "Y" : "N");
                jsonstring = jsonstring + "&NA=" + (availabilityparams.IncludeNA ? "Y" : "N");

                switch (availabilityparams.SortOrder)
                {
                    case UnitListSortOrder.TypePlusDaysVacant:
                        jsonstring += "&SortOrder=1";
                        break;
                    case UnitListSortOrder.TypePlusExpectReadyDate:                        
                        jsonstring += "&SortOrder=2";
                        break;
                    case UnitListSortOrder.TypePlusMarketRent:
                        jsonstring += "&SortOrder=3";
                        break;
                    case UnitListSortOrder.TypePlusID:
                        jsonstring += "&SortOrder=4";
                        break;
                    case UnitListSortOrder.ID:
                        jsonstring += "&SortOrder=5";
                        break;
                    default:
                        break;
                }
                var response = await XPlatCommon.GetAuthorizedData("/Unit?" + jsonstring);
                if (response != null)
                {
                    HandleResponseIONAPI(response);
                }
            }
            catch (System.Exception e)
            {
                llBusyView.Visibility = ViewStates.Gone;
                bool gotologin = false;
                CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(e, ref gotologin), this, false).DismissEvent += (sender, e2) => {
                    if (gotologin)
                        CommonFunctions.RedirectToLogin(this, "");
                };
            }
        }

        /// <summary>
        /// The button's Tag holds its index in AmenityCodeFilters, set in LoadAmenitiesScroller.
        /// The click flips that filter, recolors the button and rebinds the list, which reapplies
        /// every selected amenity.
        /// </summary>
        void SelectAmenity(object sender, EventArgs e)
        {
            int i = -1;
            var btn = (Button)sender;
            i = (int)btn.Tag;
            AmenityCodeFilters[i].CodeFilter = !AmenityCodeFilters[i].CodeFilter;
            SetButtonColor(btn, i);
            SetupAvailableUnitsListView();
        }

        /// <summary>
        /// A selected filter gets the tab-on background and an unselected one gets the tab-off
        /// background.
        /// </summary>
        void SetButtonColor(Button btn,int btntag)
        {
            if (AmenityCodeFilters[btntag].CodeFilter)
            {
                btn.SetBackgroundResource(Resource.Drawable.formframetabon);
            }
            else
            {
                btn.SetBackgroundResource(Resource.Drawable.formframetaboff);
            }
        }
        /// <summary>
        /// Rebuilds the amenity buttons from AmenityCodeFilters. The row is cleared first, so
        /// repeated loads do not pile up buttons. When amenities are not tracked, or no filters
        /// exist, the row stays empty.
        /// </summary>
        void LoadAmenitiesScroller()
        {
            LinearLayout tablayout = FindViewById<LinearLayout>(Resource.Id.availableamenityfilterscroller);
            tablayout.RemoveAllViews();

            int tabcount = 0;
            if (availabilityparams.TrackAmenities)
            {
                if (AmenityCodeFilters != null)
                {
                    tabcount = AmenityCodeFilters.Count;
                }
                int firsttab = -1;
                if (tabcount > 0)
                {
                    for (int i = 0; i < tabcount; i++)
                    {
                        Button nextbutton = new Button(this);

                        // SetWidth, SetHeight and SetMinimumWidth take pixels, while the text size
                        // is given in dip. Buttons are 80 pixels tall on devices of 7 inches or
                        // more and 100 pixels tall otherwise.
                        nextbutton.SetWidth(350);
                        nextbutton.SetMinHeight(0);
                        nextbutton.SetMinimumHeight(0);
                        if (CommonFunctions.DeviceIs7InchPlus(this))
                        {
                            nextbutton.SetHeight(80);
                        }
                        else
                        {
                            nextbutton.SetHeight(100);
                        }
                        nextbutton.SetTextSize(Android.Util.ComplexUnitType.Dip, 14);
                        nextbutton.SetTextColor(this.Resources.GetColorStateList(Resource.Color.white));
                        nextbutton.SetText(AmenityCodeFilters[i].AmenityDesc, TextView.BufferType.Normal);
                        nextbutton.SetBackgroundResource(Resource.Drawable.formframetaboff);
                        // The index stored here is what SelectAmenity reads back to find the
                        // filter behind the button.
                        nextbutton.Tag = i;
                        nextbutton.Click += SelectAmenity;
                        if (AmenityCodeFilters[i].CodeFilter && firsttab < 0)
                        {
                            firsttab = i;
                        }

                        tablayout.AddView(nextbutton);

                        // Each button is followed by a spacer view with a minimum width of 20
                        // pixels.
                        View filler = new View(this);
                        filler.SetMinimumWidth(20);
                        tablayout.AddView(filler);

                    }
                }
            }
        }
        /// <summary>
        /// Shows the busy view, fills the filter controls and starts the first load. The load
        /// methods are async void and catch their own exceptions, so this catch handles failures
        /// from SetUpFilters and from the synchronous start of a load.
        /// </summary>
        void SetupScreen()
        {
            llBusyView.Visibility = ViewStates.Visible;
            try
            {
                SetUpFilters();

                if (CommonFunctions.UseMingle(this))
                {
                    LoadUnitsIONAPI();
                }
                else
                {
                    LoadUnits();
                }

                llBusyView.Visibility = ViewStates.Gone;
            }
            catch (System.Exception e)
            {
                llBusyView.Visibility = ViewStates.Gone;
                bool gotologin = false;
                CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(e, ref gotologin), this, false).DismissEvent += (sender, e2) => {
                    if (gotologin)
                        CommonFunctions.RedirectToLogin(this, "");
                };
            }
        }
        /// <summary>
        /// The distinct amenities of the loaded units, each with a CodeFilter flag for whether it
        /// is selected. It is null when the last load returned no units.
        /// </summary>
        private List<UnitAmenityList> AmenityCodeFilters;
        /// <summary>
        /// Rebuilds AmenityCodeFilters from the new units, so earlier selections are not kept,
        /// except for codes waiting in FilteredAmenityList, which are marked once and then cleared.
        /// A null AvailableUnits leaves the filters as they were.
        /// </summary>
        private void AdjustAmenityFilters()
        {
            if (AvailableUnits != null)
            {
                if (AvailableUnits.Count > 0)
                {
                    AmenityCodeFilters = new Units(GlobalDataStorage.PeldevioWebAPIVersion).GetUniqueAmenitiesList(AvailableUnits);
                    if (AmenityCodeFilters != null && FilteredAmenityList.Count > 0)
                    {
                        foreach (var filt in FilteredAmenityList)
                        {
                            foreach (var filt2 in AmenityCodeFilters)
                            {
                                if (filt2.AmenityCode == filt)
                                    filt2.CodeFilter = true;

                            }
                        }

                        FilterUnitListBasedOnAmenity();

                        FilteredAmenityList.RemoveRange(0, FilteredAmenityList.Count);
                    }
                }
                else
                {
                    AmenityCodeFilters = null;
                }
            }
          }
        void FilterUnitListBasedOnAmenity()
        {
            // Starts from all loaded units and narrows them once per selected amenity code, so a
            // unit must have every selected amenity. For example, with "A" and "B" selected, a
            // unit with only A is dropped and a unit with both is kept. With nothing selected,
            // FilteredUnits is the AvailableUnits list itself.
            FilteredUnits = AvailableUnits;
            if (AmenityCodeFilters != null)
            {
                List<string> filtercodelist = AmenityCodeFilters.Where(f => f.CodeFilter == true).Select(s => s.AmenityCode).ToList();
                if (filtercodelist.Count > 0)
                {
                    foreach (var thiscode in filtercodelist)
                    {
                        FilteredUnits = FilteredUnits.Where(g => (g.AmenityList.Any(t => t.AmenityCode == thiscode))).ToList();
                    }
                }
            }

        }

        private void SetupAvailableUnitsListView()
        {
            CreateListViewAdapter();
        }
        /// <summary>
        /// Applies the amenity filter, updates the total label and binds FilteredUnits to a new
        /// adapter. This runs on every reload and on every amenity click. Nothing happens when
        /// AvailableUnits is null. Errors are written to the console, and the busy view is hidden.
        /// </summary>
        private void CreateListViewAdapter()
        {
            try
            {
                if (AvailableUnits != null)
                {
                    FilteredUnits = AvailableUnits;
                    if (availabilityparams.TrackAmenities)
                    {
                        FilterUnitListBasedOnAmenity();
                    }
                    // The count shown is the filtered count. For example, "AVAILABLE UNIT (TOTAL:
                    // 12)".
                    CommonFunctions.SetFieldValue(this, Resource.Id.availableunitslabel, "AVAILABLE " + availabilityparams.UnitLongName.ToUpper() + " (TOTAL: " + FilteredUnits.Count.ToString() + ")", "textview");
                    unitslistview = FindViewById(Resource.Id.availunitslistview) as ListView;
                    LinearLayout.LayoutParams layoutParams = (LinearLayout.LayoutParams)unitslistview.LayoutParameters;

                    // Sizes the list view to hold every row at 58 dip each, converted to pixels.
                    // For example, 10 units give 580 dip.
                    int listviewheight = CommonFunctions.DIPs_in_IntValue(FilteredUnits.Count * 58, this);

                    layoutParams.Height = listviewheight;
                    unitslistview.Adapter = new AvailableUnitListAdapter(this, FilteredUnits, availabilityparams);
                    // The handler is removed before it is added, so repeated binds leave exactly
                    // one ItemClick subscription.
                    unitslistview.ItemClick -= HandleItemClick;
                    unitslistview.ItemClick += HandleItemClick;

                    llBusyView.Visibility = ViewStates.Gone;
                }
            }
            catch (System.Exception e)
            {
                llBusyView.Visibility = ViewStates.Gone;
                System.Console.WriteLine(e.Message);
            }


        }

        /// <summary>
        /// Opens the unit detail screen with the property context and the tapped unit's building
        /// and unit ids. The flag extras are sent as "Y" or "N", matching how OnCreate reads its
        /// own extras.
        /// </summary>
        void HandleItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            var activity2 = new Intent(this, typeof(UnitDetailActivity));

            activity2.PutExtra("propertyid", availabilityparams.PropertyId);
            activity2.PutExtra("propertyname", availabilityparams.PropertyName);
            activity2.PutExtra("usebldgnumber", availabilityparams.UseBldgNumber ? "Y" : "N");
            activity2.PutExtra("policyunitname", availabilityparams.UnitLongName);
            // e.Position indexes FilteredUnits, which is the list the current adapter was built
            // from.
            activity2.PutExtra("bldgid", FilteredUnits[e.Position].BldgId);
            activity2.PutExtra("unitid", FilteredUnits[e.Position].UnitId);
            activity2.PutExtra("trackamenities", availabilityparams.TrackAmenities ? "Y" : "N");

            activity2.AddFlags(ActivityFlags.ClearTop);
            this.StartActivity(activity2);
        }
        protected override void OnResume()
        {
            base.OnResume();
        }
        /// <summary>
        /// Inflates the clear menu that matches the row that was long-pressed. Views registered in
        /// SetUpFilters are the only ones handled here.
        /// </summary>
        public override void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
        {
            base.OnCreateContextMenu(menu, v, menuInfo);
            MenuInflater inflater = new MenuInflater(this);
            switch (v.Id)
            {
                case Resource.Id.bedroomslookupbtn:
                    inflater.Inflate(Resource.Menu.bedroomslongmenu, menu);
                    break;
                case Resource.Id.unittypelookupbtn:
                    inflater.Inflate(Resource.Menu.unittypelongmenu, menu);
                    break;
            }
        }
        /// <summary>
        /// Clears the bedrooms filter, or the unit type and subtype together, and then reloads.
        /// Nothing is reloaded when the value is already empty. Both clear actions report the item
        /// as handled, and other items go to the base class.
        /// </summary>
        public override bool OnContextItemSelected(IMenuItem item)
        {
            AdapterView.AdapterContextMenuInfo info = (AdapterView.AdapterContextMenuInfo)item.MenuInfo;
            switch (item.ItemId)
            {
                case Resource.Id.MenuClearBedrooms:
                    if (availabilityparams.Bedrooms != "")
                    {
                        availabilityparams.Bedrooms = "";
                        CommonFunctions.SetFieldValue(this, Resource.Id.bedroomstxt, availabilityparams.Bedrooms ?? "", "textview");

                        if (CommonFunctions.UseMingle(this))
                        {
                            LoadUnitsIONAPI();
                        }
                        else
                        {
                            LoadUnits();
                        }
                    }
                    return true;
                case Resource.Id.MenuClearUnitType:
                    if (availabilityparams.UnitType != "")
                    {
                        availabilityparams.UnitType = "";
                        availabilityparams.UnitSubType = "";
                        CommonFunctions.SetFieldValue(this, Resource.Id.unittypetxt, availabilityparams.UnitType ?? "", "textview");

                        if (CommonFunctions.UseMingle(this))
                        {
                            LoadUnitsIONAPI();
                        }
                        else
                        {
                            LoadUnits();
                        }
                    }

                    return true;
  
            }

            return base.OnContextItemSelected(item);
        }


    }
    /// <summary>
    /// Adapter that shows Unit rows for the availability list. A row's position doubles as its item
    /// id.
    /// </summary>
    public class AvailableUnitListAdapter : BaseAdapter<Unit>
    {
        Activity context;

        public List<Unit> Unitlist;
        private Availabilty availabilityParams;

        /// <summary>
        /// Keeps the given list and parameters by reference. The activity builds a new adapter
        /// whenever its filtered list changes.
        /// </summary>
        public AvailableUnitListAdapter(Activity context, List<Unit> allunits, Availabilty availabilityparams)
        {
            this.context = context;
            Unitlist = allunits;
            this.availabilityParams = availabilityparams;
        }

        public override int Count
        {
            get { return Unitlist.Count; }
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override Unit this[int position]
        {
            get { return Unitlist[position]; }
        }
        /// <summary>
        /// Reuses convertView when it is a LinearLayout and otherwise inflates a new row. The
        /// status code is matched case-insensitively: "va" shows as Vacant Available, "na" as
        /// Notice Available, and any other code leaves the second line blank.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            Unit item = Unitlist[position];
            View view = convertView;
            if (view == null || !(view is LinearLayout))
            {
                view = context.LayoutInflater.Inflate(Resource.Layout.AvailableUnitListItem, parent, false);
            }
            TextView tvUnitType = view.FindViewById<TextView>(Resource.Id.availableunittype);
            TextView tvUnitId = view.FindViewById(Resource.Id.availableunitid) as TextView;
            string effstatus = "";
            switch (item.UnitOccuStatus.ToLower())
            {
                case "va":
                    effstatus = "Vacant Available";
                    break;
                case "na":
                    effstatus = "Notice Available";
                    break;
                default:
                    break;
            }
            tvUnitType.SetText("Type: " + item.UnitType + "\n" + effstatus, TextView.BufferType.Normal);
            // When building numbers are used, the unit id is prefixed with its building. For
            // example, building "10" and unit "204" show "10 - 204".
            tvUnitId.SetText((availabilityParams.UseBldgNumber ? item.BldgId + " - " : "") + item.UnitId, TextView.BufferType.Normal);

            return view;
        }

    }
}

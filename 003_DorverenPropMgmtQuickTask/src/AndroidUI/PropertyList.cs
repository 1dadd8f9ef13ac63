/*
 * Lists properties for one of several flows and opens the next screen for the property tapped. The
 * "CalledFrom" extra picks the flow, which sets the title, the fetch query and the screen opened
 * on a tap. OnStart shows the busy panel and calls CreateListViewAdapter, which fetches through
 * GetPropertiesListIONAPI or GetPropertiesList, depending on CommonFunctions.UseMingle. Both paths
 * parse with Shared.Property.GetPropertiesList and return null after an alert on failure. The
 * screen reuses the POsList layout, so it depends on the same fastscrollalist and llBusyView ids.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Dorveren.PropMgmt.QuickTask.Model;
using Dorveren.PropMgmt.QuickTask.Shared;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
    [Activity(Label = "")]
    public class PropertyList : QuickTaskBaseActivity
    {
        /// <summary>
        /// Starts empty; CreateListViewAdapter replaces it with the fetched list, and keeps it on
        /// failure.
        /// </summary>
        List<WOProperty> WOProperties = new List<WOProperty>();
        /// <summary>
        /// Flow selector read in OnCreate. The code matches "prospect", "availability" and
        /// "manage"; any other value, including a missing extra, falls to the default branches.
        /// </summary>
        String CalledFrom = "";
        LinearLayout llBusyView;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            CalledFrom = Intent.GetStringExtra("CalledFrom");
            SetContentView(Resource.Layout.POsList);
            ActionBar.SetIcon(Android.Resource.Color.Transparent);
        }

        protected override void OnStart()
        {
            base.OnStart();
            llBusyView = null;
            llBusyView = FindViewById(Resource.Id.llBusyView) as LinearLayout;
            llBusyView.Visibility = Android.Views.ViewStates.Visible;
            var pagetitle = "Property";
            // Only "prospect" changes the title. "manage" and "availability" keep Property, and
            // every other value, null included, shows Inspect.
            switch (CalledFrom)
            {
                case "prospect":
                    pagetitle = "Prospect";
                    break;
                case "manage":
                    pagetitle = "Property";
                    break;
                case "availability":
                    pagetitle = "Property";
                    break;
                default:
                    pagetitle = "Inspect";
                    break;
            }
            CommonFunctions.CustomizeActionBar(this, pagetitle, false);

            CreateListViewAdapter();
        }

        /// <summary>
        /// Authorized path: "prospect" and "availability" both request the caller=prospect variant,
        /// and every other flow gets the unfiltered list. A non-null body goes on to
        /// HandleResponse.
        /// </summary>
        public async Task<List<WOProperty>> GetPropertiesListIONAPI()
        {
            try
            {
                string uri = null;
                switch (CalledFrom)
                {
                    case "prospect":
                    case "availability":
                        uri = "/WOProperty?caller=prospect";
                        break;
                    default:
                        uri = "/WOProperty";
                        break;
                }

                if (uri != null)
                {
                    var sResponse = await XPlatCommon.GetAuthorizedData(uri);
                    if (sResponse != null)
                    {
                        return HandleResponse(sResponse);
                    }
                    return null;
                }
                return null;
            }
            catch (Exception ex)
            {
                var gotologin = false;
                if (llBusyView != null)
                {
                    llBusyView.Visibility = Android.Views.ViewStates.Gone;
                }
                var alert = CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(ex, ref gotologin), this, false);

                alert.DismissEvent += (sender, e) =>
                {
                    if (gotologin)
                    {
                        CommonFunctions.RedirectToLogin(this);
                    }
                };
                return null;
            }
        }

        /// <summary>
        /// Direct path, with the same flow-to-query mapping as the authorized path, using session
        /// cookies and the base URL from CommonFunctions. It returns null after an alert when the
        /// session is invalid or any step throws.
        /// </summary>
        public async Task<List<WOProperty>> GetPropertiesList()
        {
            try
            {
                HttpWebRequest webReq = null;
                switch (CalledFrom)
                {
                    case "prospect":
                    case "availability":
                        webReq = XPlatCommon.PELDEVIOWebRequest("GET", "WOProperty",
                            "caller=prospect",
                            "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(this));
                        break;

                    default:
                        webReq = XPlatCommon.PELDEVIOWebRequest("GET", "WOProperty",
                            "", "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(this));
                        break;
                }
                var webResponse = (HttpWebResponse)await webReq.GetResponseAsync();
                // Checked before the body is read, so a rejected session never reaches the parser.
                if (CommonFunctions.SessionIsNotValid(webResponse))
                {
                    var alert = CommonFunctions.ShowMessage("Invalid session.", this, false);
                    alert.DismissEvent += (sender, e) =>
                    {
                        CommonFunctions.RedirectToLogin(this, "");
                    };
                    return null;
                }

                var responseReader = new StreamReader(webResponse.GetResponseStream());
                string sResponse = responseReader.ReadToEnd();
                webResponse.Close();

                // RemoveAll(i => true) empties the existing list in place before it goes to the
                // parser as the list to fill. The count check only skips the call when the list is
                // already empty.
                if (WOProperties.Count > 0)
                {
                    WOProperties.RemoveAll(i => true);
                }

                // The parser is built with the API version stored in GlobalDataStorage, then given
                // both the body and the target list.
                var amsiproperty = new Shared.Property(GlobalDataStorage.PeldevioWebAPIVersion);
                return amsiproperty.GetPropertiesList(sResponse, WOProperties);
            }
            catch (Exception ex)
            {
                var gotologin = false;
                if (llBusyView != null)
                {
                    llBusyView.Visibility = Android.Views.ViewStates.Gone;
                }
                var alert = CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(ex, ref gotologin), this, false);

                alert.DismissEvent += (sender, e) =>
                {
                    if (gotologin)
                    {
                        CommonFunctions.RedirectToLogin(this);
                    }
                };
                return null;
            }
        }

        /// <summary>
        /// String-body form of the session check: the exact text "unauthorized" shows the
        /// invalid-session alert and yields null. Any other body is parsed just as in
        /// GetPropertiesList, including emptying WOProperties first.
        /// </summary>
        private List<WOProperty> HandleResponse(string responsemessage)
        {
            try
            {
                if (responsemessage != null)
                {
                    if (responsemessage == "unauthorized")
                    {
                        var alert = CommonFunctions.ShowMessage("Invalid session.", this, false);
                        alert.DismissEvent += (sender, e) =>
                        {
                            CommonFunctions.RedirectToLogin(this, "");
                        };
                        return null;
                    }
                }

                if (WOProperties.Count > 0)
                {
                    WOProperties.RemoveAll(i => true);
                }
                
                var amsiproperty = new Shared.Property(GlobalDataStorage.PeldevioWebAPIVersion);
                return amsiproperty.GetPropertiesList(responsemessage, WOProperties);
            }
            catch (Exception ex)
            {
                var gotologin = false;
                if (llBusyView != null)
                {
                    llBusyView.Visibility = Android.Views.ViewStates.Gone;
                }
                var alert = CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(ex, ref gotologin), this, false);

                alert.DismissEvent += (sender, e) =>
                {
                    if (gotologin)
                    {
                        CommonFunctions.RedirectToLogin(this);
                    }
                };
                return null;
            }
        }

        /// <summary>
        /// A failed fetch leaves WOProperties as it was, so the rows still shown and HandleItemClick
        /// keep indexing the list that the adapter holds.
        /// </summary>
        private async void CreateListViewAdapter()
        {
            try
            {
                List<WOProperty> properties;
                // UseMingle selects the authorized path; otherwise the direct web request is used.
                if (CommonFunctions.UseMingle(this))
                {
                    properties = await GetPropertiesListIONAPI();
                }
                else
                {
                    properties = await GetPropertiesList();
                }

                if (properties != null)
                {
                    WOProperties = properties;
                    var lvProperties = FindViewById(Resource.Id.fastscrollalist) as ListView;
                    lvProperties.Adapter = new PropertyListAdapter(this, WOProperties);
                    lvProperties.FastScrollEnabled = true;
                    // OnStart reruns this on each start against the same ListView, so the handler
                    // is detached before being attached, keeping one call per tap.
                    lvProperties.ItemClick -= HandleItemClick;
                    lvProperties.ItemClick += HandleItemClick;
                    llBusyView.Visibility = Android.Views.ViewStates.Gone;
                    // More than 15 rows keeps the fast-scroll thumb always shown. For example, 16
                    // properties turn it on, while 15 leave the default behaviour.
                    if (WOProperties.Count > 15)
                    {
                        lvProperties.FastScrollAlwaysVisible = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached only by failures outside the fetch methods, which catch their own; these
                // are only logged, with no alert.
                llBusyView.Visibility = Android.Views.ViewStates.Gone;
                System.Console.WriteLine(ex.Message); 
            }
        }

        /// <summary>
        /// Reads the tapped row from WOProperties by position, so WOProperties must be the list
        /// held by the current adapter. Every branch adds ClearTop, which finishes activities above
        /// an existing instance of the target instead of stacking another copy.
        /// </summary>
        private void HandleItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            string PropertyId = WOProperties[e.Position].PropertyId;
            Intent pageToShow = null;
            switch (CalledFrom)
            {
                // Prospect flow opens the guest cards for the property, passing its unit long name
                // as "policyunitname".
                case "prospect":
                    pageToShow = new Intent(this, typeof(GuestCardsList));
                    pageToShow.PutExtra("propertyid", PropertyId.ToString());
                    pageToShow.PutExtra("policyunitname", WOProperties[e.Position].UnitLongName);
                    pageToShow.AddFlags(ActivityFlags.ClearTop);
                    StartActivity(pageToShow);
                    break;
                case "availability":
                    // Availability flow passes the property name, the building-number and amenity
                    // flags and the unit long name along with the id.
                    pageToShow = new Intent(this, typeof(AvailabilityActivity));
                    pageToShow.PutExtra("propertyid", PropertyId.ToString());
                    pageToShow.PutExtra("propertyname", WOProperties[e.Position].PropertyName);
                    pageToShow.PutExtra("usebldgnumber", WOProperties[e.Position].UseBldgNumber);
                    pageToShow.PutExtra("trackamenities", WOProperties[e.Position].TrackAmenities);
                    pageToShow.PutExtra("policyunitname", WOProperties[e.Position].UnitLongName);
                    pageToShow.AddFlags(ActivityFlags.ClearTop);
                    StartActivity(pageToShow);
                    break;
                // Any other flow, "manage" included, opens the building list and forwards
                // CalledFrom so the flow carries on to the next screen.
                default:
                    pageToShow = new Intent(this, typeof(BuildingList));
                    pageToShow.PutExtra("propertyid", PropertyId.ToString());
                    pageToShow.PutExtra("CalledFrom", CalledFrom);
                    pageToShow.AddFlags(ActivityFlags.ClearTop);
                    StartActivity(pageToShow);
                    break;
            }
        }
    }
}

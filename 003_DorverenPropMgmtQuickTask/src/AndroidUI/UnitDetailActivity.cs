/*
 * Shows the details of one unit identified by the property, building and unit ids passed in the
 * intent extras. SetupScreen starts a fire-and-forget load by the direct or the authorized route.
 * Both routes parse the reply with Units.GetUnitsList and keep only its first entry. That entry
 * replaces thisUnitDetail, SetupUnitFields copies it into labels, and an amenity list is bound
 * when tracking is on. The detail layout stays hidden until a load succeeds. Errors show a message
 * and can redirect to login. AmenityListAdapter supplies one text row per amenity.
 */
using System;
using System.Collections.Generic;
using System.Json;
using System.IO;
using System.Net;
using Android.App;
using Android.OS;
using Android.Widget;
using Android.Content.PM;
using Java.IO;
using Android.Content;
using Android.Hardware;
using Android.Views;
using Xamarin.Auth;
using Newtonsoft.Json;
using System.Globalization;
using Android.Telephony;
using Dorveren.PropMgmt.QuickTask.Model;
using Dorveren.PropMgmt.QuickTask.Shared;

namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
    [Activity(Label = "")]
    public class UnitDetailActivity : QuickTaskBaseActivity
    {

        /// <summary>
        /// Starts out holding only the ids from the extras, which build the request. A successful
        /// load replaces the whole object with the parsed unit.
        /// </summary>
        public Unit thisUnitDetail = new Unit();
        /// <summary>
        /// Display word for a unit, taken from the extras and reused in the title, the subtitle and
        /// several labels.
        /// </summary>
        public string sUnitLongName = "";
        public string sPropertyName = "";
        public Availabilty availabilityparams = new Availabilty();

        private LinearLayout llBusyView;
        private ListView amenitieslistview;
        private LinearLayout iaudscreen;
        public bool bRepopulateTableOnFilterChange = false;
        /// <summary>
        /// When true, the unit is shown with its building id in front of it.
        /// </summary>
        public bool bUseBldgNumber = false;
        /// <summary>
        /// Controls whether the amenity list is filled or its section hidden.
        /// </summary>
        public bool TrackAmenities = false;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Create your application here
            SetContentView(Resource.Layout.unitdetailscreen);
            ActionBar.SetIcon(Android.Resource.Color.Transparent);

            // ProgressBar is displayed when communicating with the server
            llBusyView = null;
            this.llBusyView = FindViewById(Resource.Id.llboxviewbusy) as LinearLayout;

            this.iaudscreen = FindViewById<LinearLayout>(Resource.Id.unitdtlvwll);

            // Only the exact string "Y" turns tracking on; a missing extra or any other value
            // leaves it off.
            TrackAmenities = this.Intent.GetStringExtra("trackamenities") == "Y" ? true : false;

            sPropertyName = this.Intent.GetStringExtra("propertyname");
            this.thisUnitDetail.PropertyId = this.Intent.GetStringExtra("propertyid");
            this.thisUnitDetail.BldgId = this.Intent.GetStringExtra("bldgid");
            this.thisUnitDetail.UnitId = this.Intent.GetStringExtra("unitid");
            bUseBldgNumber = this.Intent.GetStringExtra("usebldgnumber") == "Y" ? true : false;
            sUnitLongName = this.Intent.GetStringExtra("policyunitname");
            thisUnitDetail.UnitOccuStatus = "";
            SetupScreen();

        }

        protected override void OnStart()
        {
            base.OnStart();
            CommonFunctions.CustomizeActionBar(this, sUnitLongName + " Details", true);
        }


        /// <summary>
        /// Chooses the load route. The load methods are async void and return at their first await,
        /// so this try only catches synchronous failures, such as a null sUnitLongName in ToUpper.
        /// </summary>
        private void SetupScreen()
        {
            llBusyView.Visibility = ViewStates.Visible;
            try
            {
                CommonFunctions.SetFieldValue(this, Resource.Id.unitdtlsubtitletxt, sUnitLongName.ToUpper() + " DETAILS:", "textview");

                if (CommonFunctions.UseMingle(this))
                {
                    this.LoadUnitIONAPI();
                }
                else
                {
                    this.LoadUnit();
                }

                // Hides the busy overlay as soon as the load is started, not when the data
                // arrives.
                llBusyView.Visibility = ViewStates.Gone;
            }
            catch (System.Exception ex)
            {
                llBusyView.Visibility = ViewStates.Gone;
                bool gotologin = false;
                var message = CommonFunctions.GetErrorMessage(ex, ref gotologin);
                var alert = CommonFunctions.ShowMessage(message, this, false);
                alert.DismissEvent += (object sender, System.EventArgs e) =>
                {
                    if (gotologin)
                    {
                        CommonFunctions.RedirectToLogin(this, "");
                    }
                };
            }
        }

        /// <summary>
        /// Applies an authorized-route body. "unauthorized" shows a message and redirects to login
        /// on dismiss; otherwise the body is parsed and the screen filled.
        /// </summary>
        private void HandleResponseIONAPI(string responsemessage)
        {
            try
            {
                if (responsemessage != null)
                {
                    if (responsemessage == "unauthorized")
                    {
                        var alert = CommonFunctions.ShowMessage("Invalid session.", this, false);
                        alert.DismissEvent += (object sender, System.EventArgs e) =>
                        {
                            CommonFunctions.RedirectToLogin(this, "");
                        };
                        return;
                    }
                }
                List<Unit> Unitslist = new List<Unit>();
                // Only the first parsed unit is used. If the list is empty, indexing throws and
                // the catch below shows the error, leaving the layout hidden.
                thisUnitDetail = new Units(GlobalDataStorage.PeldevioWebAPIVersion).GetUnitsList(responsemessage, Unitslist, true)[0];
                SetupUnitFields();

                if (TrackAmenities)
                {
                    SetupAmenitiesListView();
                }
                else
                {
                    this.FindViewById<LinearLayout>(Resource.Id.unitamenitiesexpandedview1).Visibility = ViewStates.Gone;
                    this.FindViewById(Resource.Id.amenityexpandedview2).Visibility = ViewStates.Gone;
                    this.FindViewById<ListView>(Resource.Id.amenitylist).Visibility = ViewStates.Gone;
                }

                // The detail layout becomes visible only after every field is set, so a failed
                // load leaves it hidden.
                iaudscreen.Visibility = ViewStates.Visible;
            }
            catch (System.Exception ex)
            {
                bool gotologin = false;
                if (this.llBusyView != null)
                {
                    llBusyView.Visibility = ViewStates.Gone;
                }

                var message = CommonFunctions.GetErrorMessage(ex, ref gotologin);
                var alert = CommonFunctions.ShowMessage(message, this, false);
                alert.DismissEvent += (object sender, System.EventArgs e) =>
                {
                    if (gotologin)
                    {
                        CommonFunctions.RedirectToLogin(this, "");
                    }
                };
            }
        }

        /// <summary>
        /// Direct-route load. It is async void and reports its own errors, because nothing awaits
        /// it.
        /// </summary>
        private async void LoadUnit()
        {
            try
            {
                string sParams = "";
                // Only PropertyId is escaped. For example, PropertyId "a b", building "2" and unit
                // "105" give PropertyId=a%20b&BldgId=2&caller=availability&unitid=105.
                sParams = "PropertyId=" + Uri.EscapeDataString(thisUnitDetail.PropertyId) +
                        "&BldgId=" + thisUnitDetail.BldgId + "&caller=availability";
                sParams = sParams + "&unitid=" + thisUnitDetail.UnitId;
                var request = XPlatCommon.PELDEVIOWebRequest("GET", "Unit", sParams, "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(this));

                HttpWebResponse response = (HttpWebResponse)await request.GetResponseAsync();

                // An invalid session ends the load with a message and a redirect to login; the
                // layout stays hidden.
                if (CommonFunctions.SessionIsNotValid(response))
                {
                    var alert = CommonFunctions.ShowMessage("Invalid session.", this, false);
                    alert.DismissEvent += (object sender, System.EventArgs e) =>
                    {
                        CommonFunctions.RedirectToLogin(this, "");
                    };
                    return;
                }

                string responseText = new StreamReader(response.GetResponseStream()).ReadToEnd();

                response.Close();
                List<Unit> Unitslist = new List<Unit>();
                thisUnitDetail = new Units(GlobalDataStorage.PeldevioWebAPIVersion).GetUnitsList(responseText, Unitslist, true)[0];
                SetupUnitFields();

                if (TrackAmenities)
                {
                    SetupAmenitiesListView();
                }
                else
                {
                    this.FindViewById<LinearLayout>(Resource.Id.unitamenitiesexpandedview1).Visibility = ViewStates.Gone;
                    this.FindViewById(Resource.Id.amenityexpandedview2).Visibility = ViewStates.Gone;
                    this.FindViewById<ListView>(Resource.Id.amenitylist).Visibility = ViewStates.Gone;
                }

                iaudscreen.Visibility = ViewStates.Visible;
            }
            catch (System.Exception ex)
            {
                llBusyView.Visibility = ViewStates.Gone;
                bool gotologin = false;
                var message = CommonFunctions.GetErrorMessage(ex, ref gotologin);
                var alert = CommonFunctions.ShowMessage(message, this, false);
                alert.DismissEvent += (object sender, System.EventArgs e) =>
                {
                    if (gotologin)
                    {
                        CommonFunctions.RedirectToLogin(this, "");
                    }
                };
            }
        }

        /// <summary>
        /// Authorized-route load with the same query string. A null body does nothing further, so
        /// the layout stays hidden.
        /// </summary>
        private async void LoadUnitIONAPI()
        {
            try
            {
                string sParams = "";
                sParams = "PropertyId=" + Uri.EscapeDataString(thisUnitDetail.PropertyId) +
                        "&BldgId=" + thisUnitDetail.BldgId + "&caller=availability";
                sParams = sParams + "&unitid=" + thisUnitDetail.UnitId;

                var resText = await XPlatCommon.GetAuthorizedData("/Unit?" + sParams);
                if (resText != null)
                    HandleResponseIONAPI(resText);

            }
            catch (System.Exception ex)
            {
                llBusyView.Visibility = ViewStates.Gone;
                bool gotologin = false;
                var message = CommonFunctions.GetErrorMessage(ex, ref gotologin);
                var alert = CommonFunctions.ShowMessage(message, this, false);
                alert.DismissEvent += (object sender, System.EventArgs e) =>
                {
                    if (gotologin)
                    {
                        CommonFunctions.RedirectToLogin(this, "");
                    }
                };
            }
        }

        /// <summary>
        /// Copies the loaded unit into the labels. Each date is turned to text, re-parsed with
        /// DateTime.Parse under the current culture, and written as MM/dd/yyyy; a null date gives
        /// an empty label.
        /// </summary>
        private void SetupUnitFields()
        {
            CommonFunctions.SetFieldValue(this, Resource.Id.lblVacDate, thisUnitDetail.VacateDate != null ? DateTime.Parse(thisUnitDetail.VacateDate.ToString()).ToString("MM/dd/yyyy") : "", "textview");
            CommonFunctions.SetFieldValue(this, Resource.Id.lblExpMoveOutDate, thisUnitDetail.ExpectedMoveOutDate != null ? DateTime.Parse(thisUnitDetail.ExpectedMoveOutDate.ToString()).ToString("MM/dd/yyyy") : "", "textview");
            CommonFunctions.SetFieldValue(this, Resource.Id.lblExpTransferDate, thisUnitDetail.ExpectedTransferDate != null ? DateTime.Parse(thisUnitDetail.ExpectedTransferDate.ToString()).ToString("MM/dd/yyyy") : "", "textview");
            CommonFunctions.SetFieldValue(this, Resource.Id.lblExpectedReadyDate, thisUnitDetail.ExpectedMakeReadyDate != null ? DateTime.Parse(thisUnitDetail.ExpectedMakeReadyDate.ToString()).ToString("MM/dd/yyyy") : "", "textview");
            CommonFunctions.SetFieldValue(this, Resource.Id.lblContainerText, sPropertyName, "textview");

            // With building ids on, building "2" and unit "105" are shown as "2 - 105"; otherwise
            // just "105".
            var sUnit = thisUnitDetail.UnitId;
            if (bUseBldgNumber)
                sUnit = thisUnitDetail.BldgId + " - " + thisUnitDetail.UnitId;

            CommonFunctions.SetFieldValue(this, Resource.Id.lblUnit, sUnit, "textview");
            CommonFunctions.SetFieldValue(this, Resource.Id.lblUnitID, sUnitLongName + " ID:", "textview");
            CommonFunctions.SetFieldValue(this, Resource.Id.lblUnitType, sUnitLongName + " Type:", "textview");

            // Type "Apartment" with subtype "Corner" becomes "Apartment - Corner"; an empty or
            // null subtype leaves just the type.
            var sSubType = thisUnitDetail.UnitType ?? "";
            if ((thisUnitDetail.UnitSubType ?? "") != "")
                sSubType += " - " + thisUnitDetail.UnitSubType;
            CommonFunctions.SetFieldValue(this, Resource.Id.lblUnitTypeValue, sSubType, "textview");
            CommonFunctions.SetFieldValue(this, Resource.Id.lblBedRooms, thisUnitDetail.Bedrooms, "textview");
            CommonFunctions.SetFieldValue(this, Resource.Id.lblBathRooms, thisUnitDetail.Bathrooms, "textview");

            var sUnitOccuStatus = "";
            // Only the codes VA and NA have text; any other code leaves the label blank. A null
            // code throws here, and that is caught by the load method that called this.
            switch (thisUnitDetail.UnitOccuStatus.ToUpper())
            {
                case "VA":
                    sUnitOccuStatus = "Vacant Available";
                    break;
                case "NA":
                    sUnitOccuStatus = "Notice Available";
                    break;
            }
            CommonFunctions.SetFieldValue(this, Resource.Id.lblUnitOccuStatus, sUnitOccuStatus, "textview");

            // Currency format for the device culture; for example, 1250 under en-US is shown as
            // $1,250.00.
            CommonFunctions.SetFieldValue(this, Resource.Id.lblMarketRent, thisUnitDetail.MarketRent.ToString("C", CultureInfo.CurrentCulture), "textview");
            CommonFunctions.SetFieldValue(this, Resource.Id.lblAddress, thisUnitDetail.UnitAddress == null ? "" : thisUnitDetail.UnitAddress, "textview");
            CommonFunctions.SetFieldValue(this, Resource.Id.lblCityValue, thisUnitDetail.City == null ? "" : thisUnitDetail.City, "textview");
            CommonFunctions.SetFieldValue(this, Resource.Id.lblStateValue, thisUnitDetail.State == null ? "" : thisUnitDetail.State, "textview");
            CommonFunctions.SetFieldValue(this, Resource.Id.lblZipCodeValue, thisUnitDetail.Zip == null ? "" : thisUnitDetail.Zip, "textview");
            CommonFunctions.SetFieldValue(this, Resource.Id.lblUnitStatus, sUnitLongName + " Status:", "textview");

            var sUnitStatus = "";
            // The match ignores case because of ToUpper; any code outside the seven listed shows
            // "Unknown".
            switch (thisUnitDetail.UnitStatus.ToUpper())
            {
                case "E":
                    sUnitStatus = "Employee";
                    break;
                case "N":
                    sUnitStatus = "Normal";
                    break;
                case "M":
                    sUnitStatus = "Model";
                    break;
                case "O":
                    sUnitStatus = "Other";
                    break;
                case "C":
                    sUnitStatus = "Construction";
                    break;
                case "D":
                    sUnitStatus = "Down";
                    break;
                case "W":
                    sUnitStatus = "Wait List";
                    break;
                default:
                    sUnitStatus = "Unknown";
                    break;
            }
            CommonFunctions.SetFieldValue(this, Resource.Id.lblUnitStatusValue, sUnitStatus, "textview");
        }

        private void SetupAmenitiesListView()
        {
            CreateListViewAdapter();
        }

        /// <summary>
        /// Binds the amenities and sizes the list to show every row at 58 dp each. For example, 3
        /// amenities give 174 dp, converted to pixels. A null list leaves the view untouched, and
        /// errors are only written to the console.
        /// </summary>
        private void CreateListViewAdapter()
        {
            try
            {
                if (thisUnitDetail.AmenityList != null)
                {

                    amenitieslistview = FindViewById(Resource.Id.amenitylist) as ListView;

                    LinearLayout.LayoutParams listViewParams =
                        (LinearLayout.LayoutParams)amenitieslistview.LayoutParameters;

                    var height = CommonFunctions.DIPs_in_IntValue((thisUnitDetail.AmenityList.Count * 58), this);

                    // The layout parameters object is changed in place; it is not assigned back to
                    // the view.
                    listViewParams.Height = height;
                    amenitieslistview.Adapter = new AmenityListAdapter(this, thisUnitDetail.AmenityList);
                    llBusyView.Visibility = ViewStates.Gone;
                }
            }
            catch (System.Exception e)
            {
                llBusyView.Visibility = ViewStates.Gone;
                System.Console.WriteLine(e.Message);
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
        }
    }

    /// <summary>
    /// Adapter exposing the amenity list given at construction; the list is shared, not copied.
    /// </summary>
    public class AmenityListAdapter : BaseAdapter<UnitAmenityList>
    {
        Activity context;
        public List<UnitAmenityList> Amenitieslist;

        public AmenityListAdapter(Activity context, List<UnitAmenityList> amenities)
        {
            this.context = context;
            this.Amenitieslist = amenities;
        }

        public override int Count
        {
            get { return Amenitieslist.Count; }
        }

        /// <summary>
        /// Positions serve as ids, so ids are only unique within the current list.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override UnitAmenityList this[int position]
        {
            get { return Amenitieslist[position]; }
        }

        /// <summary>
        /// Reuses convertView when it is a LinearLayout, the row layout's root type, and otherwise
        /// inflates a fresh row; either way it writes the amenity description into the row's text
        /// view.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = Amenitieslist[position];
            View view = convertView;
            if (convertView == null || !(convertView is LinearLayout))
                view = context.LayoutInflater.Inflate(Resource.Layout.unitamenitydisplayitem, parent, false);
            view.FindViewById<TextView>(Resource.Id.textAmenity).SetText(item.AmenityDesc, TextView.BufferType.Normal);

            return view;
        }
    }
}

/*
 * Shows a selectable list of lookup values for the lookup code in the host activity's intent,
 * either as a dialog or as inline content, and reports the chosen entry back to that activity.
 * OnAttach copies the intent extras into fields. OnResume then starts an asynchronous load that
 * uses one of two loaders, each mapping the lookup code to a server request or to a static list.
 * The result flows from LookupTableData into the filtered and cached lists that back the ListView
 * adapter. Search text and, for assigned-to lookups, a filter spinner narrow the cached list, and
 * item clicks index the list currently shown. OnAttach must run before any load, because both
 * loaders read the fields it sets.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Widget;
using Dorveren.PropMgmt.QuickTask.Shared;
using System.IO;
using System.Net;
using Android.Text;
using System.Net.Http;
using Dorveren.PropMgmt.QuickTask.Model;
using System.Threading.Tasks;
using static Dorveren.PropMgmt.QuickTask.Shared.XPlatCommon;
using System.Linq;
using Android.Graphics;

namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
	/// <summary>
	/// UpdateLookupList is the public entry point for search text. The same fragment works as a
	/// dialog when OnCreateDialog runs and as plain content otherwise.
	/// </summary>
	public class LookUpFragment : DialogFragment, LookUpActivity.OnSearchChanged
	{
		/// <summary>
		/// Host activity, cast in OnAttach; it receives the chosen id and value.
		/// </summary>
		OnLookupItemSelectedListener parentActivity;
		/// <summary>
		/// Full result of the last load. A successful load replaces it, and the loaders clear it in
		/// place before parsing.
		/// </summary>
		private List<LookupData> LookupTableData = new List<LookupData>();
		/// <summary>
		/// Base list that search text filters. For assigned-to lookups it holds only the group
		/// chosen by the spinner or the initial employee filter.
		/// </summary>
		private List<LookupData> CachedLookupData = new List<LookupData>();
		/// <summary>
		/// List the adapter shows. HandleItemClick indexes it by position, so it must always be the
		/// list last passed to PopulateList.
		/// </summary>
		private List<LookupData> FilteredLLD = new List<LookupData>();
		private string LookupCode = "";
		private string CodeKey = "";
		private string IncomingId = "";
		private string IncomingValue = "";
		/// <summary>
		/// Set only by OnCreateDialog. It decides the layout path in OnCreateView, where the list
		/// view is looked up, and whether OnResume resizes the dialog window.
		/// </summary>
		bool DIALOG_MODE = false;
		/// <summary>
		/// Dialog built by OnCreateDialog; used to find the list view inside it and to size its
		/// window.
		/// </summary>
		Dialog ld;
		string PID = string.Empty;
		string BID = string.Empty;
		string UID = string.Empty;
		/// <summary>
		/// Busy indicator; every use checks for null because the layout may not contain it.
		/// </summary>
		LinearLayout llBusyView;
		string CallerScreen;
		int PromptSeqNo = 0;
		string TypeGUID = string.Empty;
		string ItemGUID = string.Empty;
		string MemoTypeNeeded = string.Empty;
		string UnitType = string.Empty;
		/// <summary>
		/// Extra request values per lookup code, filled in OnAttach and read by key in both
		/// loaders. A loader case that reads a key not added here throws KeyNotFoundException, and
		/// the loader's catch turns that into an error message.
		/// </summary>
		Dictionary<string, string> LookupParameters = new Dictionary<string, string>();

		public interface OnLookupItemSelectedListener
		{
			/// <summary>
			/// For some codes lookupid carries extra data joined with "|_|"; see HandleItemClick.
			/// </summary>
			void OnLookupItemSelected(string lookupid, string lookupvalue);
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			// CreateListViewAdapter reassigns this after each load, and UpdateLookupList looks it
			// up again if it is null.
			lookuplistview = Activity.FindViewById<ListView>(Resource.Id.LookUpView);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// DIALOG_MODE is true only after OnCreateDialog has run. In dialog mode the layout is
			// already set on the dialog, so the base implementation is used instead of inflating a
			// second copy.
			if (!DIALOG_MODE)
			{
				return inflater.Inflate(Resource.Layout.LookUp, null, false);                
			}

			return base.OnCreateView(inflater, container, savedInstanceState);
		}

		private LinearLayout llfilterView;
		/// <summary>
		/// Shows the employee/vendor filter row for assigned-to lookups; the spinner entries come
		/// from the OrganizedBy array resource.
		/// </summary>
		private void ShowFilterSpinner()
		{
			llfilterView = Activity.FindViewById<LinearLayout>(Resource.Id.llFilterView);
			llfilterView.Visibility = ViewStates.Visible;
			Spinner spinner = Activity.FindViewById<Spinner>(Resource.Id.sFilter);
			var adapter = ArrayAdapter.CreateFromResource(Activity, Resource.Array.OrganizedBy, Resource.Layout.FilterListItem_Spinner);
			adapter.SetDropDownViewResource(Resource.Layout.FilterListItem_SpinnerDropdown);
			spinner.Adapter = adapter;
			// Detaching before attaching leaves exactly one handler across repeated resumes.
			spinner.ItemSelected -= Spinner_ItemSelected;
			spinner.ItemSelected += Spinner_ItemSelected;
		}

		void Spinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
		{
			var selectedFilter = ((Spinner)sender).SelectedItem.ToString();
			// Does nothing until a load has produced data, since OnResume shows the spinner before
			// the asynchronous load finishes.
			if (LookupTableData != null && LookupTableData.Count > 0)
			{
				// Ids carry a group suffix, "|E" for employees and "|V" for vendors; for example
				// "1042|E" stays under Employee. Any other selection keeps the previous
				// FilteredLLD.
				switch (selectedFilter.ToLower())
				{
					case "employee":
						FilteredLLD = LookupTableData.FindAll(x => x.Id.EndsWith("|E"));
						break;
					case "vendor":
						FilteredLLD = LookupTableData.FindAll(x => x.Id.EndsWith("|V"));
						break;
				}
				// Caching the chosen group makes later search text filter only within that group.
				CachedLookupData = FilteredLLD;
				PopulateList(lookuplistview, FilteredLLD);
			}


		}

		public override void OnResume()
		{
			base.OnResume();
			// Looked up again on every resume, so it matches the activity's current layout before
			// the busy view is shown.
			llBusyView = null;
			llBusyView = Activity.FindViewById<LinearLayout>(Resource.Id.llbusy);
			if (llBusyView != null)
				llBusyView.Visibility = ViewStates.Visible;
			// The call is fire-and-forget through async void, so OnResume returns before the data
			// arrives. Each resume reloads the list; the ItemClick handler is attached only once.
			CreateListViewAdapter();

			if (DIALOG_MODE)
			{
				// The dialog takes 90% of the screen width, or 50% on 7-inch-plus devices, and 67%
				// of the height. For example, a 1080x1920 phone gets 972x1286.
				double width = 0.9;
				if (CommonFunctions.DeviceIs7InchPlus(Activity))
					width = 0.5;
				ld.Window.SetLayout((int)(width * CommonFunctions.ScreenWidthInIntegers(Activity)), (int)(0.67 * CommonFunctions.ScreenHeightInIntegers(Activity)));
			}
			else
			{
				// Compares LookupCode case-sensitively, so only the exact code "assignedto" shows
				// the spinner.
				switch (LookupCode)
				{
					case "assignedto":
						ShowFilterSpinner();
						break;
				}
			}
		}

		public override Dialog OnCreateDialog(Bundle savedInstanceState)
		{
			DIALOG_MODE = true;
			View view = Activity.LayoutInflater.Inflate(Resource.Layout.LookUp, null, false);
			AlertDialog.Builder builder = new AlertDialog.Builder(Activity);
			string lutitle = string.Empty;
			Lookup tMapping = new Lookup();
			// A missing LookupCode extra falls back to an empty code when the title is resolved.
			lutitle = tMapping.LookupTitle(Activity.Intent.GetStringExtra("LookupCode") ?? "", "");
			builder.SetTitle("Select " + lutitle);
			builder.SetView(view);
			// Kept in ld so later steps can find the list view inside the dialog and resize its
			// window.
			ld = builder.Create();
			return ld;
		}

		public override void OnAttach(Activity activity)
		{
			base.OnAttach(activity);
			// GetStringExtra returns null for an absent extra, so any of these fields can be null;
			// PromptSeqNo defaults to 0.
			LookupCode = activity.Intent.GetStringExtra("LookupCode");
			CallerScreen = activity.Intent.GetStringExtra("CallerScreen");
			CodeKey = activity.Intent.GetStringExtra("CodeKey");
			IncomingId = activity.Intent.GetStringExtra("incomingid");
			IncomingValue = activity.Intent.GetStringExtra("incomingvalue");
			PID = activity.Intent.GetStringExtra("propertyid");
			BID = activity.Intent.GetStringExtra("bldgid");
			UID = activity.Intent.GetStringExtra("unitid");
			TypeGUID = activity.Intent.GetStringExtra("typeguid");
			ItemGUID = activity.Intent.GetStringExtra("itemguid");
			MemoTypeNeeded = activity.Intent.GetStringExtra("memotypeneeded");
			UnitType = activity.Intent.GetStringExtra("unittype");
			PromptSeqNo = activity.Intent.GetIntExtra("promptseqno", 0);

			// Adds the extra request values each code's loader case reads; the first group of
			// codes needs none. Matching here ignores case, whereas the loaders match LookupCode
			// exactly.
			switch (LookupCode.ToLower())
			{
				case "wh":
				case "availabilityunittype":
				case "availabilitybedrooms":
				case "availabilitysortorder":
					break;
				case "whitem":
					LookupParameters.Add("warehouseid", activity.Intent.GetStringExtra("warehouseid"));
					break;
				case "jobforir":
					LookupParameters.Add("jobforirpropid", activity.Intent.GetStringExtra("jobforirpropid"));
					break;
				case "costtypeforir":
					LookupParameters.Add("costtypeforirpropid", activity.Intent.GetStringExtra("costtypeforirpropid"));
					LookupParameters.Add("costtypeforirjobid", activity.Intent.GetStringExtra("costtypeforirjobid"));
					break;
				case "ecforir":
					LookupParameters.Add("ecforirpropid", activity.Intent.GetStringExtra("ecforirpropid"));
					LookupParameters.Add("ecforirjobid", activity.Intent.GetStringExtra("ecforirjobid"));
					LookupParameters.Add("ecforircosttype", activity.Intent.GetStringExtra("ecforircosttype"));
					break;
				case "ecforia":
					LookupParameters.Add("ecforiapropid", activity.Intent.GetStringExtra("ecforiapropid"));
					break;
				case "uomforir":
					LookupParameters.Add("uomforirwhitemkey", activity.Intent.GetStringExtra("uomforirwhitemkey"));
					break;
				case "taxcodeforir":
					LookupParameters.Add("taxcodeforirpropid", activity.Intent.GetStringExtra("taxcodeforirpropid"));
					break;
			}
			// The host activity must implement OnLookupItemSelectedListener, or this cast throws
			// InvalidCastException.
			parentActivity = (OnLookupItemSelectedListener)activity;
		}

		ListView lookuplistview;

		private void PopulateList(ListView lv, List<LookupData> lld)
		{
			// A new adapter is built on every call and carries the incoming id, the incoming value
			// and the lookup code along with the list.
			lv.Adapter = new LookupDataListAdapter(Activity, lld, IncomingId, IncomingValue, LookupCode);
		}

		/// <summary>
		/// Loads the data, then rebuilds the displayed and cached lists and the adapter. Because
		/// the method is async void, exceptions are caught here instead of reaching OnResume.
		/// </summary>
		private async void CreateListViewAdapter()
		{
			try
			{
				List<LookupData> lld;
				// UseMingle chooses between the endpoint-string loader and the HttpWebRequest
				// loader; both map lookup codes the same way.
				if (CommonFunctions.UseMingle(Activity))
					lld = await GetLookupDataListIONAPI();
				else
					lld = await GetLookupDataList();
				// A null result means the loader already reported the error, so the busy view
				// stays as the loader left it, and the list is kept for the next load.
				if (lld != null)
				{
					LookupTableData = lld;
					// In dialog mode the list lives inside the dialog's view, not in the
					// activity's.
					if (DIALOG_MODE)
						lookuplistview = ld.FindViewById<ListView>(Resource.Id.LookUpView);
					else
						lookuplistview = Activity.FindViewById<ListView>(Resource.Id.LookUpView);

					// For most codes FilteredLLD and CachedLookupData end up as the same list
					// object as LookupTableData.
					FilteredLLD = LookupTableData;
					// Assigned-to lookups start with employees only, that is, ids ending in "|E".
					if (LookupCode == "assignedto")
						FilteredLLD = LookupTableData.FindAll(x => x.Id.EndsWith("|E"));
					CachedLookupData = FilteredLLD;
					PopulateList(lookuplistview, FilteredLLD);
					// Detaching first keeps a single click handler even though every resume
					// reloads.
					lookuplistview.ItemClick -= HandleItemClick;
					lookuplistview.ItemClick += HandleItemClick;
					if (llBusyView != null)
						llBusyView.Visibility = ViewStates.Gone;
				}
			}
			catch (Exception ex)
			{
				if (llBusyView != null)
					llBusyView.Visibility = ViewStates.Gone;
				Console.WriteLine(ex.Message);
			}
		}

		/// <summary>
		/// Builds a relative path and query for LookupCode and fetches it with GetAuthorizedData.
		/// It returns null when the response is null, or after showing a message on any failure.
		/// </summary>
		public async Task<List<LookupData>> GetLookupDataListIONAPI()
		{
			bool gotologin = false;
			try
			{
				string endpoint = "";
				// Codes are matched exactly, and unlisted codes fall through to the UserTable
				// default. These cases must stay in step with GetLookupDataList.
				switch (LookupCode)
				{
					case "resident":
						// Only PID is percent-escaped; the other values are appended as they are.
						endpoint = "/Lease?PropertyId=" + Uri.EscapeDataString(PID) +
							"&BldgId=" + BID.ToString() + "&UnitId=" + UID.ToString();
						break;
					case "type":
						endpoint = "/TIP";
						break;
					case "item":
						endpoint = "/TIP?TypeGUID=" + TypeGUID.ToString();
						break;
					case "problem":
						endpoint = "/TIP?ItemGUID=" + ItemGUID + "&TIPCode=P";
						break;
					case "contactactiontaken":
						endpoint = "/GuestContactAction?contacttype=" + CodeKey;
						break;
					case "leasingagent":
						if (CallerScreen == "GC")
							endpoint = "/LeasingAgents?propertyid=" + Uri.EscapeDataString(PID) + "&typeofagents=1";
						else
							endpoint = "/LeasingAgents?propertyid=" + Uri.EscapeDataString(PID) + "&typeofagents=1";
						break;
					case "propertyefin":
						endpoint = "/Property";
						break;
					case "guestactiontaken":
						endpoint = "/GuestAction?propertyid=" + Uri.EscapeDataString(PID);
						break;
					case "movingreason":
						endpoint = "/MovingReason";
						break;
					case "pricerange":
						endpoint = "/PriceRange";
						break;
					case "community":
						endpoint = "/Community";
						break;
					case "class":
						endpoint = "/UserTable?propertyid=" + Uri.EscapeDataString(PID) + "&usercode=cla&usercodedesc=class";
						break;
					case "guestunittype":
						endpoint = "/UnitType?propertyid=" + Uri.EscapeDataString(PID);
						break;
					case "guestunitsubtype":
						endpoint = "/UnitType?propertyid=" + Uri.EscapeDataString(PID) + "&unittype=" + UnitType;
						break;
					case "guestmktgsourcecode":
						endpoint = "/MarketingSource?propertyid=" + Uri.EscapeDataString(PID);
						break;
					case "unit":
						// For example, code "unit" with PID "A 1" and BID "02" gives
						// "/Unit?PropertyId=A%201&BldgId=02".
						endpoint = "/Unit?PropertyId=" + Uri.EscapeDataString(PID.ToString()) +
							 "&BldgId=" + BID.ToString();
						break;
					case "building":
						endpoint = "/Building?PropertyId=" + Uri.EscapeDataString(PID.ToString());
						break;
					case "location":
						endpoint = "/Location?PropertyId=" + Uri.EscapeDataString(PID.ToString());
						break;
					case "assignedto":
						endpoint = "/EmployeeVendor?PropertyId=" + Uri.EscapeDataString(PID);
						break;
					case "guestmemos":
						if ((MemoTypeNeeded ?? "") != "")
							endpoint = "/Memos?propertyid=" + Uri.EscapeDataString(PID) + "&filtercode=" + MemoTypeNeeded;
						else
							endpoint = "/Memos?propertyid=" + Uri.EscapeDataString(PID);
						break;
					case "invvendor":
					case "invauthvendor":
						endpoint = "/Vendor";
						break;
					case "batch":
						endpoint = "/BatchApi?appFeature=" + CodeKey;
						break;
					case "wh":
						endpoint = "/Warehouse";
						break;
					case "whitem":
						endpoint = "/WHItem?WarehouseID=" + LookupParameters["warehouseid"];
						break;
					case "jobforir":
						endpoint = "/JobApi?propertyID=" + LookupParameters["jobforirpropid"];
						break;
					case "costtypeforir":
						endpoint = "/JEApi?propertyID=" + LookupParameters["costtypeforirpropid"] + "&jobid=" + LookupParameters["costtypeforirjobid"];
						break;
					case "ecforir":
						endpoint = "/ExpenseCodeApi?propertyID=" + LookupParameters["ecforirpropid"]
							+ "&job=" + LookupParameters["ecforirjobid"] + "&costType=" + LookupParameters["ecforircosttype"];
						break;
					case "ecforia":
						endpoint = "/ExpenseCodeApi?propertyID=" + LookupParameters["ecforiapropid"]
							+ "&job=&costType=&caller=ia";
						break;
					case "taxcodeforir":
						endpoint = "/TaxCodeApi?propertyID=" + LookupParameters["taxcodeforirpropid"];
						break;
					case "uomforir":
						endpoint = "/UOMApi?whitemKeyguid=" + LookupParameters["uomforirwhitemkey"];
						break;
					case "availabilityunittype":
						endpoint = "/UnitType?propertyid=" + Uri.EscapeDataString(PID);
						break;
					case "availabilitybedrooms":
						endpoint = "/UnitType?propertyid=" + Uri.EscapeDataString(PID);
						break;
					case "availabilitysortorder":
					case "preferredcontact":
					case "priority":
					case "typeofcontact":
						// Static lists skip the network. The shared list is cleared in place and
						// then filled from Lookup's built-in values for this code.
						if (LookupTableData.Count > 0)
							LookupTableData.RemoveAll(i => true);
						LookupTableData = new Lookup().GetStaticLookupDataList(LookupTableData, LookupCode);
						return LookupTableData;

					default:
						// An unlisted code is sent as the usercode of the UserTable endpoint; for
						// example, code "reason" produces "...&usercode=reason".
						endpoint = "/UserTable?propertyid=" + Uri.EscapeDataString(PID) + "&usercode=" + LookupCode;
						break;

				}
				if (endpoint != null)
				{
					// A null result is passed up as null. The "unauthorized" text and parse errors
					// are handled in HandleResponse.
					string result = await GetAuthorizedData(endpoint);
					if (result != null)
					{
						return HandleResponse(result);
					}
					else
					{
						return null;
					}
				}
				else
				{
					return null;
				}
			}
			catch (Exception ex)
			{
				gotologin = false;

				if (llBusyView != null)
					llBusyView.Visibility = ViewStates.Gone;
				// GetErrorMessage can set gotologin through ref. The dismiss handler reads the
				// captured variable, so it sees that value and sends the user to login once the
				// message closes.
				CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(ex, ref gotologin), Activity, false).DismissEvent += (sender, e) =>
				{
					if (gotologin)
						CommonFunctions.RedirectToLogin(Activity, "");
				};
				return null;
			}
		}

		/// <summary>
		/// Uses the same code-to-resource mapping as GetLookupDataListIONAPI. Each case builds an
		/// HttpWebRequest from the resource name, the query, a JSON content type, the session
		/// cookies and the base URL from CommonFunctions.
		/// </summary>
		public async Task<List<LookupData>> GetLookupDataList()
		{
			try
			{
				HttpWebRequest request = null;
				switch (LookupCode)
				{
					case "resident":
						request = XPlatCommon.PELDEVIOWebRequest("GET", "Lease", "PropertyId=" + Uri.EscapeDataString(PID) +
							"&BldgId=" + BID.ToString() + "&UnitId=" + UID.ToString(), "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(Activity));
						break;
					case "type":
						request = XPlatCommon.PELDEVIOWebRequest("GET", "TIP", "", "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(Activity));
						break;
					case "item":
						request = XPlatCommon.PELDEVIOWebRequest("GET", "TIP", "TypeGUID=" + TypeGUID.ToString(), "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(Activity));
						break;
					case "problem":
						request = XPlatCommon.PELDEVIOWebRequest("GET", "TIP", "ItemGUID=" + ItemGUID + "&TIPCode=P", "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(Activity));
						break;
					case "contactactiontaken":
						request = XPlatCommon.PELDEVIOWebRequest("GET", "GuestContactAction", "contacttype=" + CodeKey, "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(Activity));
						break;
					case "leasingagent":
						if (CallerScreen == "GC")
							request = XPlatCommon.PELDEVIOWebRequest("GET", "LeasingAgents", "propertyid=" + Uri.EscapeDataString(PID) + "&typeofagents=1", "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(Activity));
						else
							request = XPlatCommon.PELDEVIOWebRequest("GET", "LeasingAgents", "propertyid=" + Uri.EscapeDataString(PID) + "&typeofagents=1", "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(Activity));
						break;
					case "propertyefin":
						request = XPlatCommon.PELDEVIOWebRequest("GET", "Property", "", "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(Activity));
						break;
					case "guestactiontaken":
						request = XPlatCommon.PELDEVIOWebRequest("GET", "GuestAction", "propertyid=" + Uri.EscapeDataString(PID), "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(Activity));
						break;
					case "movingreason":
						request = XPlatCommon.PELDEVIOWebRequest("GET", "MovingReason", "", "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(Activity));
						break;
					case "pricerange":
						request = XPlatCommon.PELDEVIOWebRequest("GET", "PriceRange", "", "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(Activity));
						break;
					case "community":
						request = XPlatCommon.PELDEVIOWebRequest("GET", "Community", "", "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(Activity));
						break;
					case "class":
						request = XPlatCommon.PELDEVIOWebRequest("GET", "UserTable", "propertyid=" + Uri.EscapeDataString(PID) + "&usercode=cla&usercodedesc=class", "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(Activity));
						break;
					case "guestunittype":
						request = XPlatCommon.PELDEVIOWebRequest("GET", "UnitType", "propertyid=" + Uri.EscapeDataString(PID), "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(Activity));
						break;
					case "guestunitsubtype":
						request = XPlatCommon.PELDEVIOWebRequest("GET", "UnitType", "propertyid=" + Uri.EscapeDataString(PID)
							+ "&unittype=" + UnitType, "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(Activity));
						break;
					case "guestmktgsourcecode":
						request = XPlatCommon.PELDEVIOWebRequest("GET", "MarketingSource", "propertyid=" + Uri.EscapeDataString(PID), "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(Activity));
						break;
					case "unit":
						request = XPlatCommon.PELDEVIOWebRequest("GET", "Unit", "PropertyId=" + Uri.EscapeDataString(PID.ToString()) +
							"&BldgId=" + BID.ToString(), "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(Activity));
						break;
					case "building":
						request = XPlatCommon.PELDEVIOWebRequest("GET", "Building", "PropertyId=" + Uri.EscapeDataString(PID.ToString()), "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(Activity));
						break;
					case "location":
						request = XPlatCommon.PELDEVIOWebRequest("GET", "Location", "PropertyId=" + Uri.EscapeDataString(PID.ToString()), "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(Activity));
						break;
					case "assignedto":
						request = XPlatCommon.PELDEVIOWebRequest("GET", "EmployeeVendor", "PropertyId=" + Uri.EscapeDataString(PID), "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(Activity));
						break;
					case "guestmemos":
						if ((MemoTypeNeeded ?? "") != "")
							request = XPlatCommon.PELDEVIOWebRequest("GET", "Memos", "propertyid=" + Uri.EscapeDataString(PID) + "&filtercode=" + MemoTypeNeeded, "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(Activity));
						else
							request = XPlatCommon.PELDEVIOWebRequest("GET", "Memos", "propertyid=" + Uri.EscapeDataString(PID), "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(Activity));
						break;
					case "invvendor":
					case "invauthvendor":
						request = XPlatCommon.PELDEVIOWebRequest("GET", "Vendor", "", "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(Activity));
						break;
					case "batch":
						request = XPlatCommon.PELDEVIOWebRequest("GET", "BatchApi", "appFeature=" + CodeKey, "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(Activity));
						break;
					case "wh":
						request = XPlatCommon.PELDEVIOWebRequest("GET", "Warehouse", "", "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(Activity));
						break;
					case "whitem":
						request = XPlatCommon.PELDEVIOWebRequest("GET", "WHItem", "WarehouseID=" + LookupParameters["warehouseid"], "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(Activity));
						break;
					case "jobforir":
						request = XPlatCommon.PELDEVIOWebRequest("GET", "JobApi", "propertyID=" + LookupParameters["jobforirpropid"], "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(Activity));
						break;
					case "costtypeforir":
						request = XPlatCommon.PELDEVIOWebRequest("GET", "JEApi", "propertyID=" + LookupParameters["costtypeforirpropid"] + "&jobid=" + LookupParameters["costtypeforirjobid"], "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(Activity));
						break;
					case "ecforir":
						request = XPlatCommon.PELDEVIOWebRequest("GET", "ExpenseCodeApi", "propertyID=" + LookupParameters["ecforirpropid"]
							+ "&job=" + LookupParameters["ecforirjobid"] + "&costType=" + LookupParameters["ecforircosttype"]
							, "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(Activity));
						break;
					case "ecforia":
						request = XPlatCommon.PELDEVIOWebRequest("GET", "ExpenseCodeApi", "propertyID=" + LookupParameters["ecforiapropid"]
							+ "&job=&costType=&caller=ia"
							, "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(Activity));
						break;
					case "taxcodeforir":
						request = XPlatCommon.PELDEVIOWebRequest("GET", "TaxCodeApi", "propertyID=" + LookupParameters["taxcodeforirpropid"], "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(Activity));
						break;
					case "uomforir":
						request = XPlatCommon.PELDEVIOWebRequest("GET", "UOMApi", "whitemKeyguid=" + LookupParameters["uomforirwhitemkey"], "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(Activity));
						break;
					case "availabilityunittype":
						request = XPlatCommon.PELDEVIOWebRequest("GET", "UnitType", "propertyid=" + Uri.EscapeDataString(PID), "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(Activity));
						break;
					case "availabilitybedrooms":
						request = XPlatCommon.PELDEVIOWebRequest("GET", "UnitType", "propertyid=" + Uri.EscapeDataString(PID), "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(Activity));
						break;
					case "availabilitysortorder":
					case "preferredcontact":
					case "priority":
					case "typeofcontact":
						if (LookupTableData.Count > 0)
							LookupTableData.RemoveAll(i => true);
						LookupTableData = new Lookup().GetStaticLookupDataList(LookupTableData, LookupCode);
						return LookupTableData;

					default:
						request = XPlatCommon.PELDEVIOWebRequest("GET", "UserTable", "propertyid=" + Uri.EscapeDataString(PID) +
							"&usercode=" + LookupCode, "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(Activity));
						break;
				}//end switch
				if (request != null)
				{
					// Waits for the response. An invalid session shows a message, redirects to
					// login when the message is dismissed, and returns null.
					HttpWebResponse response = (HttpWebResponse)await request.GetResponseAsync();
					if (CommonFunctions.SessionIsNotValid(response))
					{
						CommonFunctions.ShowMessage("Invalid session.", Activity, false).DismissEvent += (sender, e) => { CommonFunctions.RedirectToLogin(Activity, ""); };
						return null;
					}
					else
					{
						// The whole body is read as text before the response is closed.
						string responsemessage = new StreamReader(response.GetResponseStream()).ReadToEnd(); response.Close();
						// Clearing in place also empties FilteredLLD and CachedLookupData while
						// they refer to this same list, until CreateListViewAdapter reassigns
						// them.
						if (LookupTableData.Count > 0)
							LookupTableData.RemoveAll(i => true);
						LookupTableData = new Lookup().GetLookupDataList(@responsemessage, LookupTableData, LookupCode);
						return LookupTableData;
					}
				}
				else
					return null;
			}
			catch (Exception ex)
			{
				// Network, parse and missing-parameter errors all land here. The busy view is
				// hidden, and login follows dismissal when GetErrorMessage sets the flag.
				bool gotologin = false;
				if (llBusyView != null)
					llBusyView.Visibility = ViewStates.Gone;
				CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(ex, ref gotologin), Activity, false).DismissEvent += (sender, e) =>
				{
					if (gotologin)
						CommonFunctions.RedirectToLogin(Activity, "");
				};
				return null;
			}
		}

		/// <summary>
		/// Turns the text from GetAuthorizedData into lookup entries and treats the literal
		/// "unauthorized" as an expired session.
		/// </summary>
		List<LookupData> HandleResponse(string responsemessage)
		{
			try
			{
				if (responsemessage == "unauthorized")
				{
					CommonFunctions.ShowMessage("Invalid session.", Activity, false).DismissEvent += (sender, e) => { CommonFunctions.RedirectToLogin(Activity, ""); };
					return null;
				}
				else
				{
					// Same in-place clear and parse as in the HttpWebRequest loader.
					if (LookupTableData.Count > 0)
						LookupTableData.RemoveAll(i => true);
					LookupTableData = new Lookup().GetLookupDataList(@responsemessage, LookupTableData, LookupCode);
					return LookupTableData;
				}
			}
			catch (Exception ex)
			{
				// A parse failure shows the exception text followed by the raw response and
				// returns null, with no login redirect.
				CommonFunctions.ShowMessage("Error! " + ex.Message + "\n\nWeb request responded with: " + responsemessage, Activity, false);
				return null;
			}
		}

		/// <summary>
		/// e.Position indexes FilteredLLD, which lines up with the rows because PopulateList is
		/// always given FilteredLLD.
		/// </summary>
		void HandleItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			switch (LookupCode)
			{
				// These codes append MoreInfo after a "|_|" separator; for example, Id "J100" with
				// MoreInfo "Main" gives "J100|_|Main". Every other code, including ecforia, sends
				// the Id alone.
				case "whitem":
				case "jobforir":
				case "costtypeforir":
				case "ecforir":
                case "uomforir":
                case "taxcodeforir":
					parentActivity.OnLookupItemSelected(FilteredLLD[e.Position].Id + "|_|" + FilteredLLD[e.Position].MoreInfo, FilteredLLD[e.Position].Value);
					break;
				default:
					parentActivity.OnLookupItemSelected(FilteredLLD[e.Position].Id, FilteredLLD[e.Position].Value);
					break;
			}
		}

		/// <summary>
		/// Applies search text to CachedLookupData, so the result stays inside any spinner group;
		/// empty text restores the cached list.
		/// </summary>
		public void UpdateLookupList(string newText)
		{
			if (lookuplistview == null)
				lookuplistview = Activity.FindViewById<ListView>(Resource.Id.LookUpView);

			if (TextUtils.IsEmpty(newText))
			{
				lookuplistview.ClearTextFilter();
				FilteredLLD = CachedLookupData;
			}
			else
			{
				// Sets the ListView's own text filter in addition to filtering FilteredLLD below.
				lookuplistview.SetFilterText(newText);
				switch (LookupCode.ToLower())
				{
					case "invvendor":
						// For invvendor the text is matched, ignoring case, against the part of
						// the Id after the first "|", then " - ", then Value. For example, Id
						// "V|AC01" with Value "Acme" forms "ac01 - acme", so "ac01" matches. An Id
						// without "|" gives IndexOf -1, and the whole Id is used.
						FilteredLLD = CachedLookupData.FindAll(x => 
						((x.Id.Substring(x.Id.IndexOf("|") + 1, x.Id.Length - 1 - x.Id.IndexOf("|")) 
						+ " - " 
						+ x.Value)
						.ToLower().Contains(newText.ToLower())));
						break;
					default:
						// Other codes match on Value only, ignoring case.
						FilteredLLD = CachedLookupData.FindAll(x => x.Value.ToLower().Contains(newText.ToLower()));
						break;
				}
			}
			// The adapter is dropped and rebuilt so click positions match the new FilteredLLD.
			lookuplistview.Adapter = null;
			PopulateList(lookuplistview, FilteredLLD);
		}
	}
}

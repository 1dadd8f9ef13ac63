/*
 * Lists invoices still waiting for authorization and lets the user narrow them by property (or
 * company), expense code and vendor, select some by long-press, and authorize the selection. The
 * filter state lives in invoiceauthParams. Lookups run through LookUpActivity and come back in
 * OnActivityResult, which writes the chosen ids into that state and reloads. Every load and every
 * authorize call picks one of two server paths with CommonFunctions.UseMingle: the XPlatCommon
 * Get/PostAuthorizedData helpers, or a raw HttpWebRequest built by PELDEVIOWebRequest with the
 * session cookies. The parsed InvoicesToAuthorize list backs the adapter, the header total and the
 * row positions used by the click handlers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Dorveren.PropMgmt.QuickTask.Model;
using Dorveren.PropMgmt.QuickTask.Shared;

namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
    /// <summary>
    /// The label is left empty because OnStart sets the visible title through CustomizeActionBar on
    /// every start.
    /// </summary>
    [Activity(Label = "")]
    public class InvoiceAuthActivity : QuickTaskBaseActivity, PopupMenu.IOnMenuItemClickListener
    {
        /// <summary>
        /// Holds the last error text or the server's reply to an authorize call. resetscreen shows
        /// it when an authorize attempt returns false.
        /// </summary>
        string sMessage = "";
        /// <summary>
        /// Shared filter state, read by the lookups, both load paths, the list adapter and the
        /// context-menu clear actions. PropertyID and the other codes may be null or empty, and the
        /// code treats both as unset.
        /// </summary>
        public InvoiceAuth invoiceauthParams = new InvoiceAuth();
        /// <summary>
        /// Replaced as a whole on each successful load. Its indexes must match the list rows,
        /// because HandleItemClick and the long-click handler index it by e.Position.
        /// </summary>
        public List<InvoiceToAuth> InvoicesToAuthorize = new List<InvoiceToAuth>();
        public InvoiceService InvoiceService = new InvoiceService();
        /// <summary>
        /// Request codes passed to StartActivityForResult, so OnActivityResult can tell which
        /// lookup returned.
        /// </summary>
        const int PROPERTY_LOOKUP_REQUEST = 1;
        const int EXPENSECODE_LOOKUP_REQUEST = 2;
        const int VENDOR_LOOKUP_REQUEST = 3;

        /// <summary>
        /// The progress dialog for an authorize run. It is created in ActAfterConfirmation and
        /// dismissed by ProcessResponse, ProcessResponseIONAPI or resetscreen, whichever runs
        /// first.
        /// </summary>
        ProgressDialog pb;
        IMenuItem mnuMORE;
        View menuanchor;
        /// <summary>
        /// Built only once, on the first QTRightItemClicked, and reused after that.
        /// </summary>
        PopupMenu ActionsOnActivityMenu;
        LinearLayout llBusyView;
        LinearLayout invauthscreen;
        LinearLayout llBusyViewFULLSCREEN;
        ListView invoiceslistview;
        /// <summary>
        /// Set from the "simplesetup" intent extra. It switches the labels, the lookup's
        /// CallerScreen and CodeKey, and the wording of messages from property to company.
        /// </summary>
        bool bSimplifiedSetup;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.InvoiceAuth);

            // Passing a transparent color resource as the icon leaves no visible icon beside the
            // title.
            ActionBar.SetIcon(global::Android.Resource.Color.Transparent);

            invauthscreen = FindViewById<LinearLayout>(Resource.Id.invauthgeneral);

            llBusyViewFULLSCREEN = FindViewById<LinearLayout>(Resource.Id.busyindicatorFullScreen);

            // The default shows invoices for every property until one is picked. SetUpFilters
            // later copies this value into the switch.
            invoiceauthParams.IncludeAllProperties = true;
            llBusyView = null;
            llBusyView = FindViewById(Resource.Id.busyindicator) as LinearLayout;
            llBusyView.Visibility = ViewStates.Visible; /*Show*/

            // The starting intent must carry a "simplesetup" extra. Only "y", in either case,
            // turns simplified mode on, so "Y" and "y" both do and "n" does not.
            bSimplifiedSetup = Intent.GetStringExtra("simplesetup").ToLower() == "y";

            // SetupScreenControls runs first, so the list view is there when the first load
            // ends. SetupScreenAsync then registers the context menus, fills the filter fields and
            // starts that load, which is fire-and-forget.
            SetupScreenControls();
            SetupScreenAsync();
        }

        /// <summary>
        /// Gives the three filter rows a selectable background and a click handler that opens their
        /// lookup. It also wires tap and long-press on the invoice list.
        /// </summary>
        void SetupScreenControls()
        {
            var vwPropID = FindViewById<LinearLayout>(Resource.Id.llInvAuthProp);
            vwPropID.SetBackgroundResource(Resource.Drawable.listselectbackground);
            vwPropID.Click += PropertyLookUp;

            var vwExpenseCode = FindViewById<LinearLayout>(Resource.Id.llInvAuthExpenseCode);
            vwExpenseCode.SetBackgroundResource(Resource.Drawable.listselectbackground);
            vwExpenseCode.Click += ExpenseCodeLookUp;

            var vwVendor = FindViewById<LinearLayout>(Resource.Id.llInvAuthVendor);
            vwVendor.SetBackgroundResource(Resource.Drawable.listselectbackground);
            vwVendor.Click += VendorLookUp;

            invoiceslistview = FindViewById(Resource.Id.lvInvoices) as ListView;
            // Clears any earlier listener before the ItemClick event installs its own handler. The
            // long-click listener gets the same treatment below.
            invoiceslistview.OnItemClickListener = null;
            invoiceslistview.ItemClick += HandleItemClick;
            invoiceslistview.OnItemLongClickListener = null;
            invoiceslistview.ItemLongClick += Invoiceslistview_ItemLongClick;

            // Only the labels change with the mode. The fields they describe still bind to
            // PropertyID and IncludeAllProperties.
            if (bSimplifiedSetup)
            {
                FindViewById<TextView>(Resource.Id.invauthpropidlabel).Text = "Company ID:";
                FindViewById<TextView>(Resource.Id.invauthincludeallpropslabel).Text = "Include All Companies:";
            }
            else
            {
                FindViewById<TextView>(Resource.Id.invauthpropidlabel).Text = "Property ID:";
                FindViewById<TextView>(Resource.Id.invauthincludeallpropslabel).Text = "Include All Properties:";
            }
        }

        /// <summary>
        /// Sends the current value as "GUID|ID", the same pipe format OnActivityResult splits on
        /// return. Before any pick both parts are null, which concatenates to "|".
        /// </summary>
        void PropertyLookUp(object sender, EventArgs e)
        {
            CallLookup("propertyefin", bSimplifiedSetup ? "Company" : "", invoiceauthParams.PropertyGUID + "|" + invoiceauthParams.PropertyID, invoiceauthParams.PropertyID, PROPERTY_LOOKUP_REQUEST);             
        }

        /// <summary>
        /// An expense code lookup needs a chosen property, because CallLookup passes PropertyID to
        /// the lookup as ecforiapropid.
        /// </summary>
        void ExpenseCodeLookUp(object sender, EventArgs e)
        {
            // A null PropertyID and an empty one both count as no property chosen.
            if ((invoiceauthParams.PropertyID ?? "") != "")
            {
                CallLookup("ecforia", "", invoiceauthParams.ExpenseGUID ?? "", invoiceauthParams.ExpenseCode, EXPENSECODE_LOOKUP_REQUEST);
            }
            else
            {
                var sScreenDesc = "property";
                if (bSimplifiedSetup)
                {
                    sScreenDesc = "company";
                }

                CommonFunctions.ShowMessage("Please select a " + sScreenDesc + " first.", this, false);
            }
        }

        /// <summary>
        /// Uses the same "GUID|code" format as the property lookup, which the vendor branch of
        /// OnActivityResult splits.
        /// </summary>
        void VendorLookUp(object sender, EventArgs e)
        {
            CallLookup("invauthvendor", "", invoiceauthParams.VendorGUID + "|" + invoiceauthParams.VendorCode, invoiceauthParams.VendorCode, VENDOR_LOOKUP_REQUEST);
        }

        /// <summary>
        /// Packs the lookup kind, the caller screen and the current id and value into the intent.
        /// CodeKey "Company" is added only in simplified mode, and ecforiapropid is always added,
        /// even when null. The request code comes back unchanged in OnActivityResult.
        /// </summary>
        void CallLookup(string lookupcode, string callerscreen, string incomingid, string incomingvalue,int requestcode)
        {
            Intent intent = new Intent(this, typeof(LookUpActivity));

            intent.PutExtra("LookupCode", lookupcode);
            intent.PutExtra("CallerScreen", callerscreen);
            intent.PutExtra("incomingid", incomingid);
            intent.PutExtra("incomingvalue", incomingvalue);
            if (bSimplifiedSetup)
            {
                intent.PutExtra("CodeKey", "Company");
            }
            intent.PutExtra("ecforiapropid", invoiceauthParams.PropertyID);
            intent.AddFlags(ActivityFlags.SingleTop);
            StartActivityForResult(intent, requestcode);
        }

        /// <summary>
        /// Acts only on Result.Ok, so a cancelled lookup leaves the filters as they were. When data
        /// is null, sCode and sText stay "".
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (resultCode == Result.Ok)
            {
                string sCode = "";
                string sText = "";
                if (data != null)
                {
                    sCode = data.GetStringExtra("id");
                    sText = data.GetStringExtra("value");
                }

                switch (requestCode)
                {
                    case PROPERTY_LOOKUP_REQUEST:
                        {
                            // Splits the returned id on '|'. For example, "g1|100" gives
                            // PropertyGUID "g1" and PropertyID "100". Choosing a single property
                            // also turns IncludeAllProperties off, so the switch is updated to "N"
                            // before the reload.
                            string[] arrCode = sCode.Split('|');
                            invoiceauthParams.PropertyGUID = arrCode[0];
                            invoiceauthParams.PropertyName = sText;
                            invoiceauthParams.IncludeAllProperties = false;

                            invoiceauthParams.PropertyID = arrCode[1];
                            CommonFunctions.SetFieldValue(this, Resource.Id.invauthpropid, invoiceauthParams.PropertyID ?? "", "textview");
                            CommonFunctions.SetFieldValue(this, Resource.Id.invauthincludeallprops, invoiceauthParams.IncludeAllProperties ? "Y" : "N", "switch");
                            ReloadInvoices();
                        }
                        break;
                    case EXPENSECODE_LOOKUP_REQUEST:
                        {
                            // Only the part before the first '|' is kept. For example, "E10|x"
                            // gives "E10", and an id with no pipe is kept whole.
                            string[] arrCode = sCode.Split('|');
                            invoiceauthParams.ExpenseCode = arrCode[0];
                            CommonFunctions.SetFieldValue(this, Resource.Id.invauthexpensecode, invoiceauthParams.ExpenseCode, "textview");                            
                            ReloadInvoices();
                        }
                        break;
                    case VENDOR_LOOKUP_REQUEST:
                        {
                            string[] arrCode = sCode.Split('|');
                            // The display text is split on '-', and the second piece, with its
                            // leading spaces trimmed, becomes VendorName. For example, "V01 -
                            // North Supply" gives "North Supply", while "A - B - C" gives "B "
                            // because only the start is trimmed.
                            string[] arrName = sText.Split('-');
                            invoiceauthParams.VendorGUID = arrCode[0];
                            invoiceauthParams.VendorName = arrName[1].TrimStart();
                            invoiceauthParams.VendorCode = arrCode[1];
                            CommonFunctions.SetFieldValue(this, Resource.Id.invauthvendor, invoiceauthParams.VendorCode, "textview");
                            ReloadInvoices();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Runs on every start, so the title and the action-bar setup are reapplied after returning
        /// from a lookup or the detail screen.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            CommonFunctions.CustomizeActionBar(this, "Authorize Invoice", true);
        }
        
        /// <summary>
        /// Registers the three filter rows for context menus and shows the current filter values.
        /// The switch handler is attached only after its initial value is set, so filling the
        /// screen does not reach HandleToggleAllProp and start a second load.
        /// </summary>
        void SetUpFilters()
        {
            RegisterForContextMenu(FindViewById<LinearLayout>(Resource.Id.llInvAuthProp));
            RegisterForContextMenu(FindViewById<LinearLayout>(Resource.Id.llInvAuthExpenseCode));
            RegisterForContextMenu(FindViewById<LinearLayout>(Resource.Id.llInvAuthVendor));

            CommonFunctions.SetFieldValue(this, Resource.Id.invauthpropid, invoiceauthParams.PropertyID ?? "", "textview");
            CommonFunctions.SetFieldValue(this, Resource.Id.invauthexpensecode, invoiceauthParams.ExpenseCode ?? "", "textview");
            CommonFunctions.SetFieldValue(this, Resource.Id.invauthvendor, invoiceauthParams.VendorCode ?? "", "textview");
            CommonFunctions.SetFieldValue(this, Resource.Id.invauthincludeallprops, invoiceauthParams.IncludeAllProperties ? "Y" : "N", "switch");

            var swtchIncludeAllProp = FindViewById<Switch>(Resource.Id.invauthincludeallprops);
            swtchIncludeAllProp.CheckedChange += HandleToggleAllProp;
        }

        /// <summary>
        /// Copies the switch state into the filter and reloads. PropertyID is kept, so turning the
        /// switch back off returns to the chosen property.
        /// </summary>
        void HandleToggleAllProp(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            invoiceauthParams.IncludeAllProperties = ((Switch)sender).Checked;

            if (CommonFunctions.UseMingle(this))
            {
                LoadInvoicesIONAPI();
            }
            else
            {
                LoadInvoices();
            }
        }

        /// <summary>
        /// Reloads after a filter is chosen or cleared, through the path UseMingle selects.
        /// </summary>
        void ReloadInvoices()
        {
            if (CommonFunctions.UseMingle(this))
            {
                LoadInvoicesIONAPI();
            }
            else
            {
                LoadInvoices();
            }
        }

        /// <summary>
        /// Handles a reply from GetAuthorizedData. The literal reply "unauthorized" means the
        /// session is gone, and dismissing the message goes to login. Any other reply is parsed
        /// into the list, bound to the adapter, and then the busy views are hidden and the main
        /// screen is shown.
        /// </summary>
        private void HandleResponseIONAPI(string responsemessage)
        {

            try
            {
                if (responsemessage == "unauthorized")
                {
                    var dlg = CommonFunctions.ShowMessage("Invalid session.", this,false);
                    dlg.DismissEvent += (object sender, EventArgs e) =>
                    {
                        CommonFunctions.RedirectToLogin(this,"");
                    };
                }
                else
                {
                    // GetInvoiceList gets an empty list and its return value is the list kept. Its
                    // result replaces the old list, so the previous selections are dropped.
                    this.InvoicesToAuthorize = null;
                    this.InvoicesToAuthorize = new List<InvoiceToAuth>();
                    this.InvoicesToAuthorize = this.InvoiceService.GetInvoiceList(responsemessage, this.InvoicesToAuthorize);

                    SetupInvoicesListView();

                    llBusyView.Visibility = ViewStates.Gone;/* Hide*/
                    llBusyViewFULLSCREEN.Visibility = ViewStates.Gone;
                    invauthscreen.Visibility = ViewStates.Visible;
                }
            }
            catch (Exception ex)
            {
                // GetErrorMessage sets gotologin through its ref argument. The dismiss handler
                // reads that value later, when the user closes the dialog.
                bool gotologin = false;
                if (llBusyView != null)
                {
                    llBusyView.Visibility = ViewStates.Gone;/* Hide*/
                }
                sMessage = CommonFunctions.GetErrorMessage(ex, ref gotologin);
                var dlg = CommonFunctions.ShowMessage(sMessage, this, false);
                dlg.DismissEvent += (object sender, EventArgs e) =>
                {
                    if (gotologin == true)
                    {
                        CommonFunctions.RedirectToLogin(this, "");
                    }
                };
                llBusyView.Visibility = ViewStates.Gone;/* Hide*/
                llBusyViewFULLSCREEN.Visibility = ViewStates.Gone;
            }

        }

        /// <summary>
        /// Loads through the XPlatCommon path. An empty GUID is sent as Guid.Empty, and a null
        /// ExpenseCode concatenates to nothing. With no filters and all properties on, the URL is
        /// "/InvoiceApi?propertyGuid=00000000-0000-0000-0000-000000000000&amp;expenseCode=&amp;vendorKey=00000000-0000-0000-0000-000000000000&amp;allProperties=Y&amp;onlyUnauthorized=Y".
        /// As an async void method, callers do not wait for it, so its failures are handled here.
        /// </summary>
        private async void LoadInvoicesIONAPI()
        {
            llBusyView.Visibility = ViewStates.Visible;/* Show*/
            bool gotologin;
            sMessage = "";

            try
            {

                string responsemessage =
                    await XPlatCommon.GetAuthorizedData("/InvoiceApi?propertyGuid="
                    + ((invoiceauthParams.PropertyGUID ?? "") == "" ? Guid.Empty.ToString() : invoiceauthParams.PropertyGUID)
                    + "&expenseCode=" + invoiceauthParams.ExpenseCode
                    + "&vendorKey=" + ((invoiceauthParams.VendorGUID ?? "") == "" ? Guid.Empty.ToString() : invoiceauthParams.VendorGUID)
                    + "&allProperties=" + (invoiceauthParams.IncludeAllProperties ? "Y" : "N")
                    + "&onlyUnauthorized=Y");

                // A null reply skips handling, so the list keeps its previous contents.
                if (responsemessage != null)
                {
                    HandleResponseIONAPI(responsemessage);
                }


            }
            catch (Exception ex)
            {
                llBusyView.Visibility = ViewStates.Gone;/* Hide*/

                gotologin = false;
                sMessage = CommonFunctions.GetErrorMessage(ex, ref gotologin);
                var dlg = CommonFunctions.ShowMessage(sMessage, this, false);
                dlg.DismissEvent += (object sender, EventArgs e) =>
                {
                    if (gotologin == true)
                    {
                        CommonFunctions.RedirectToLogin(this, "");
                    }
                };
            }
        }

        /// <summary>
        /// Despite its name, this runs synchronously. Because the load is an async void call that
        /// is not awaited, this catch only sees exceptions thrown before the load's first await.
        /// Later failures are reported inside LoadInvoices or LoadInvoicesIONAPI.
        /// </summary>
        private void SetupScreenAsync()
        {
            bool gotologin;

            {
                llBusyView.Visibility = ViewStates.Visible;/* Show*/

                try
                {
                    SetUpFilters();


                    if (CommonFunctions.UseMingle(this))
                    {
                        LoadInvoicesIONAPI();
                    }
                    else
                    {
                        LoadInvoices();
                    }

                    llBusyView.Visibility = ViewStates.Gone;/* Hide*/
                }
                catch (Exception ex)
                {
                    llBusyView.Visibility = ViewStates.Gone;/* Hide*/

                    gotologin = false;
                    var dlg = CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(ex, ref gotologin), this, false);
                    dlg.DismissEvent += (object sender, EventArgs e) =>
                    {
                        if (gotologin == true)
                        {
                            CommonFunctions.RedirectToLogin(this, "");
                        }
                    };
                }

            }

        }

        /// <summary>
        /// Rebuilds the adapter from the current list, then recomputes the header total from the
        /// same list, so both reflect one load.
        /// </summary>
        void SetupInvoicesListView()
        {
            CreateListViewAdapter();

            FindViewById<TextView>(Resource.Id.invauthlisttotalamount).Text =
                SetInvoiceTotalAmount();
        }

        /// <summary>
        /// A null list skips the rebind, so the previous adapter stays in place. An adapter error
        /// is only written to the console.
        /// </summary>
        void CreateListViewAdapter()
        {
            try
            {

                if (InvoicesToAuthorize != null)
                {
                    invoiceslistview.Adapter = new InvoiceListAdapter(this, InvoicesToAuthorize, invoiceauthParams);
                    llBusyView.Visibility = ViewStates.Gone;/* Hide*/

                }
            }
            catch (Exception ex)
            {
                llBusyView.Visibility = ViewStates.Gone;/* Hide*/

                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Opens the detail screen for the tapped row and passes only its InvoiceGUID. The position
        /// indexes InvoicesToAuthorize, which the adapter was built from.
        /// </summary>
        void HandleItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            Intent intent = new Intent(this, typeof(InvoiceAuthDetailActivity));

            intent.PutExtra("InvoiceGUID", this.InvoicesToAuthorize[e.Position].InvoiceGUID);

            intent.AddFlags(ActivityFlags.SingleTop);
            this.StartActivity(intent);
        }

        /// <summary>
        /// A long-press toggles one invoice's selection and its checkmark in place, without
        /// rebuilding the adapter. The header total is then recomputed.
        /// </summary>
        void Invoiceslistview_ItemLongClick(object sender, AdapterView.ItemLongClickEventArgs e)
        {
            View relSelected = e.View;
            ImageView ivSelected = (ImageView)(relSelected).FindViewById(Resource.Id.imgSelected);
            Space spSelected = (Space)(relSelected).FindViewById(Resource.Id.selectedspace);

            // The checkmark's visibility in this row is treated as the current selection state,
            // and the Selected flag is flipped to match. These are the views InvoiceListAdapter
            // draws from Selected, so the two stay in step.
            if (ivSelected.Visibility == ViewStates.Visible)
            {
                InvoicesToAuthorize[e.Position].Selected = false;
                spSelected.Visibility = ViewStates.Gone;
                ivSelected.Visibility = ViewStates.Gone;
            }
            else
            {
                InvoicesToAuthorize[e.Position].Selected = true;
                spSelected.Visibility = ViewStates.Visible;
                ivSelected.Visibility = ViewStates.Visible;
            }
            ivSelected = null;

            UpdateInvoicesListHeader();
        }

        void UpdateInvoicesListHeader()
        {
           FindViewById<TextView>(Resource.Id.invauthlisttotalamount).Text =
                SetInvoiceTotalAmount();
        }

        /// <summary>
        /// Sums InvoiceAmount over the selected invoices only and formats the result as currency in
        /// the current culture. For example, selecting 120.50 and 79.50 shows "INVOICE(S) - Total
        /// Amount: $200.00" under en-US, and no selection shows a total of $0.00.
        /// </summary>
        string SetInvoiceTotalAmount()
        {
            decimal alltotal = 0;
            for (int i = 0; i <= this.InvoicesToAuthorize.Count - 1; i++)
            {
                if (InvoicesToAuthorize[i].Selected) { alltotal += (decimal)InvoicesToAuthorize[i].InvoiceAmount; }
            }
            return "INVOICE(S) - Total Amount: " + string.Format("{0:C}", alltotal);
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        /// <summary>
        /// The property row gets the show/hide-and-clear menu, while the expense code and vendor
        /// rows get clear only. Other views add no items.
        /// </summary>
        public override void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
        {
            base.OnCreateContextMenu(menu, v, menuInfo);
            MenuInflater inflater = new MenuInflater(this);
            switch (v.Id)
            {
                case Resource.Id.llInvAuthProp:
                    inflater.Inflate(Resource.Menu.context_showhide_cleardata, menu);
                    break;
                case Resource.Id.llInvAuthExpenseCode:
                    inflater.Inflate(Resource.Menu.context_clear_only, menu);
                    break;
                case Resource.Id.llInvAuthVendor:
                    inflater.Inflate(Resource.Menu.context_clear_only, menu);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Each clear action acts only when its filter is set: it empties the filter's fields,
        /// blanks its text view and reloads. Every handled item returns true, even when nothing was
        /// cleared.
        /// </summary>
        public override bool OnContextItemSelected(IMenuItem item)
        {
            IContextMenuContextMenuInfo info = item.MenuInfo;
            AdapterView.AdapterContextMenuInfo aInfo = (AdapterView.AdapterContextMenuInfo)info;
            switch (item.ItemId)
            {
                case Resource.Id.menu_clearppm:
                    if ((invoiceauthParams.PropertyID ?? "") != "")
                    {
                        // Clearing the property leaves IncludeAllProperties as it was, and the
                        // next query sends Guid.Empty as propertyGuid.
                        invoiceauthParams.PropertyID = "";
                        invoiceauthParams.PropertyGUID = "";
                        invoiceauthParams.PropertyName = "";

                        CommonFunctions.SetFieldValue(this, Resource.Id.invauthpropid, invoiceauthParams.PropertyID ?? "", "textview");

                        ReloadInvoices();
                    }
                    return true;

                case Resource.Id.menu_clearallei:
                    if ((invoiceauthParams.ExpenseCode ?? "") != "")
                    {
                        invoiceauthParams.ExpenseCode = "";
                        invoiceauthParams.ExpenseGUID = "";
                        CommonFunctions.SetFieldValue(this, Resource.Id.invauthexpensecode, invoiceauthParams.ExpenseCode ?? "", "textview");
                        ReloadInvoices();
                    }
                    return true;

                case Resource.Id.menu_clearaz:
                    if ((invoiceauthParams.VendorCode ?? "") != "")
                    {
                        invoiceauthParams.VendorCode = "";
                        invoiceauthParams.VendorGUID = "";
                        invoiceauthParams.VendorName = "";

                        CommonFunctions.SetFieldValue(this, Resource.Id.invauthvendor, invoiceauthParams.VendorCode ?? "", "textview");
                        ReloadInvoices();
                    }
                    return true;
                default:
                    return base.OnContextItemSelected(item);
            }
        }

        /// <summary>
        /// Reuses the base menu's right-hand item as the "Authorize" entry with a more-actions
        /// icon. Tapping it opens the popup built in QTRightItemClicked.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)

        {
            base.OnCreateOptionsMenu(menu);
            menu.FindItem(Resource.Id.menu_right).SetVisible(true);
            mnuMORE = menu.FindItem(Resource.Id.menu_right).SetIcon(Resource.Drawable.icm_plusthreedots);
            mnuMORE.SetTitle("Authorize");

            return true;

        }
        #region Handle PopUPs

        /// <summary>
        /// Callback for the popup menu, which registers this activity as its listener. It forwards
        /// to OnPopUpItemSelected.
        /// </summary>
        public bool OnMenuItemClick(IMenuItem item)
        {
            return this.OnPopUpItemSelected(item);
        }

        /// <summary>
        /// Only menu_authorize starts an action, and every item is reported as handled.
        /// </summary>
        public bool OnPopUpItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.menu_authorize)
            {
                AuthorizeInvoices();
                return true;
            }

            return true;
        }
        #endregion

        /// <summary>
        /// Loads through the cookie-based HttpWebRequest path. xparam carries the same filter
        /// values and Guid.Empty defaults as LoadInvoicesIONAPI, but without the leading
        /// "/InvoiceApi?", since the path and the query are passed separately.
        /// </summary>
        async void LoadInvoices()
        {

            llBusyView.Visibility = ViewStates.Visible;/* Show*/

            try
            {
                string httpMethod = "GET";
                string xpath = "InvoiceApi";
                string xparam = "propertyGuid=" + ((invoiceauthParams.PropertyGUID ?? "") == "" ? Guid.Empty.ToString() : invoiceauthParams.PropertyGUID)
                    + "&expenseCode=" + invoiceauthParams.ExpenseCode
                    + "&vendorKey=" + ((invoiceauthParams.VendorGUID ?? "") == "" ? Guid.Empty.ToString() : invoiceauthParams.VendorGUID)
                    + "&allProperties=" + (invoiceauthParams.IncludeAllProperties ? "Y" : "N")
                    + "&onlyUnauthorized=Y";
                string xmediaType = "application/json";


                var httpRes = (HttpWebResponse)await XPlatCommon.PELDEVIOWebRequest(httpMethod, xpath, xparam, xmediaType, CommonFunctions.GetCookies(),CommonFunctions.AMSIURL(this)).GetResponseAsync();

                // An invalid session ends the load before the body is read. Login follows when the
                // message is dismissed.
                if (CommonFunctions.SessionIsNotValid(httpRes))
                {
                    var dlg = CommonFunctions.ShowMessage("Invalid session.", this, false);
                    dlg.DismissEvent += (object sender, EventArgs e) =>
                    {
                        CommonFunctions.RedirectToLogin(this, "");
                    };
                    return;
                }


                // The whole body is read before the response is closed, because closing first
                // would also close its stream.
                string responsemessage = new StreamReader(httpRes.GetResponseStream()).ReadToEnd();
                httpRes.Close();

                this.InvoicesToAuthorize = null;
                this.InvoicesToAuthorize = new List<InvoiceToAuth>();
                this.InvoicesToAuthorize = this.InvoiceService.GetInvoiceList(responsemessage, this.InvoicesToAuthorize);

                SetupInvoicesListView();

                llBusyView.Visibility = ViewStates.Gone;/* Hide*/
                llBusyViewFULLSCREEN.Visibility = ViewStates.Gone;
                invauthscreen.Visibility = ViewStates.Visible;
            }
            catch (Exception ex)
            {
                llBusyView.Visibility = ViewStates.Gone;/* Hide*/

                bool gotologin = false;
                var dlg = CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(ex, ref gotologin), this, false);
                dlg.DismissEvent += (object sender, EventArgs e) =>
                {
                    if (gotologin == true)
                    {
                        CommonFunctions.RedirectToLogin(this, "");
                    }
                };
            }

        }

        /// <summary>
        /// Collects the selected invoices, serializes them to JSON and POSTs them with
        /// action=authorize. It returns false on an invalid session or an exception, and in the
        /// exception case sMessage then holds the error text that resetscreen shows.
        /// </summary>
        public async Task<bool> StartAuthProcess()
        {
            try
            {

                var selinvtoauthorize = new List<InvoiceToAuth>();
                foreach (var d in InvoicesToAuthorize)
                {
                    if (d.Selected == true)
                    {
                        selinvtoauthorize.Add(d);
                    }
                }

                // The list is written as a JSON array, one object per selected invoice.
                // AuthorizeInvoices prevents an empty selection, so the array is never "[]" here.
                DataContractJsonSerializer jsonz = new DataContractJsonSerializer(typeof(List<InvoiceToAuth>));
                MemoryStream ms = new MemoryStream();

                jsonz.WriteObject(ms, selinvtoauthorize);
                // WriteObject leaves the stream positioned at its end. Reading without moving back
                // to 0 would yield an empty body.
                ms.Position = 0; //!!! Rewind it !!!
                string sResult = new StreamReader(ms).ReadToEnd();

                HttpWebRequest httpWebRequest = null;
                httpWebRequest = XPlatCommon.PELDEVIOWebRequest("POST", "InvoiceApi", "action=authorize", "application/json", CommonFunctions.GetCookies(),CommonFunctions.AMSIURL(this));

                // The body must be written and its stream closed before GetResponseAsync, which
                // sends the request and waits for the reply.
                using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                {
                    streamWriter.Write(sResult);
                    streamWriter.Close();
                }

                var httpRes = (HttpWebResponse)await httpWebRequest.GetResponseAsync();

                if (CommonFunctions.SessionIsNotValid(httpRes))
                {
                    var dlg = CommonFunctions.ShowMessage("Invalid session.", this, false);
                    dlg.DismissEvent += (object sender, EventArgs e) =>
                    {
                        CommonFunctions.RedirectToLogin(this, "");
                    };
                    return false;
                }

                return ProcessResponse(httpRes);

            }
            catch (Exception ex)
            {
                bool gotologin = false;
                sMessage = CommonFunctions.GetErrorMessage(ex, ref gotologin);
                return false;
            }

        }

        /// <summary>
        /// Stores the server's reply in sMessage, dismisses the progress dialog and reloads the
        /// list. It returns true from both branches, so ActAfterConfirmation calls resetscreen only
        /// for failures that happen before this point.
        /// </summary>
        public bool ProcessResponse(HttpWebResponse httpRes)
        {
            try
            {
                string responsemessage = new StreamReader(httpRes.GetResponseStream()).ReadToEnd();
                httpRes.Close();

                sMessage = responsemessage;

                if (pb != null)
                {
                    pb.Dismiss();
                }
                LoadInvoices();

                return true;
            }
            catch (Exception ex)
            {
                bool gotologin = false;
                sMessage = CommonFunctions.GetErrorMessage(ex, ref gotologin);
                return true;
            }
        }

        /// <summary>
        /// Requires at least one selected invoice, and a null list gets the same message. It then
        /// asks for confirmation in a dialog that cannot be dismissed without choosing. "No" does
        /// nothing, and "Yes" starts the authorize run.
        /// </summary>
        void AuthorizeInvoices()
        {
            if (InvoicesToAuthorize != null)
            {
                if (InvoicesToAuthorize.Where(d => d.Selected == true).ToList().Count <= 0) {CommonFunctions.ShowMessage("Invoice(s) not selected.", this,false);return;}
            }
            else
            {
                CommonFunctions.ShowMessage("Invoice(s) not selected.", this,false);return;
            }
            AlertDialog.Builder builder = new AlertDialog.Builder(this);
            builder.SetTitle(Resource.String.confirm);
            builder.SetCancelable(false);
            builder.SetMessage("Are you sure you want to authorize the selected invoice(s)?");
            builder.SetNegativeButton("No", (a, d) =>
            {
                return;
            });
            builder.SetPositiveButton("Yes", (a, d) =>
            {
                ActAfterConfirmation("");
            });
            builder.Create().Show();
        }

        /// <summary>
        /// Shows a spinner, then authorizes through the path chosen by UseMingle. A false result
        /// hands over to resetscreen, which dismisses the spinner and shows sMessage.
        /// </summary>
        public async void ActAfterConfirmation(string waitmessage)
        {
            pb = new ProgressDialog(this);
            pb.Indeterminate = true;
            pb.SetProgressStyle(ProgressDialogStyle.Spinner);
            pb.SetTitle("Authorizing Invoice(s)");
            pb.SetMessage("Please wait...");
            pb.Show();

            if (CommonFunctions.UseMingle(this))
            {
                if (await StartAuthProcessIONAPI() == false)
                {
                    resetscreen();
                }
            }
            else
            {
                if (await StartAuthProcess() == false)
                {
                    resetscreen();
                }
            }
        }

        /// <summary>
        /// Closes the progress dialog if one exists and shows whatever text sMessage holds at that
        /// moment.
        /// </summary>
        public void resetscreen()
        {
            if (pb != null)
            {
                pb.Dismiss();
            }
            CommonFunctions.ShowMessage(sMessage, this,false);
        }

        /// <summary>
        /// Sends the same JSON body as StartAuthProcess through PostAuthorizedData. A null reply or
        /// an exception returns false, which leads ActAfterConfirmation to resetscreen.
        /// </summary>
        public async Task<bool> StartAuthProcessIONAPI()
        {
            try
            {

                var selinvtoauthorize = new List<InvoiceToAuth>();
                foreach (var d in InvoicesToAuthorize) { if (d.Selected == true) { selinvtoauthorize.Add(d); } }

                DataContractJsonSerializer jsonz = new DataContractJsonSerializer(typeof(List<InvoiceToAuth>));
                MemoryStream ms = new MemoryStream();

                jsonz.WriteObject(ms, selinvtoauthorize);
                ms.Position = 0; //!!! Rewind it !!!
                string sResult = new StreamReader(ms).ReadToEnd();

                string responsemessage =
                    await XPlatCommon.PostAuthorizedData("/InvoiceApi?action=authorize", XPlatCommon.HttpContentTypes.JSON, sResult);

                if (responsemessage != null)
                {
                    if (ProcessResponseIONAPI(responsemessage.ToString()))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                bool gotologin = false;
                sMessage = CommonFunctions.GetErrorMessage(ex, ref gotologin);
                return false;
            }
        }

        /// <summary>
        /// Keeps the reply in sMessage, dismisses the spinner and reloads through the XPlatCommon
        /// path. Both branches return true.
        /// </summary>
        public bool ProcessResponseIONAPI(string httpRes)
        {
            try
            {
                sMessage = httpRes;

                if (pb != null)
                {
                    pb.Dismiss();
                }
                LoadInvoicesIONAPI();

                return true;
            }
            catch (Exception ex)
            {
                bool gotologin = false;
                sMessage = CommonFunctions.GetErrorMessage(ex, ref gotologin);
                return true;
            }
        }

        /// <summary>
        /// On first use, finds the menu_right view to anchor the popup and builds the popup with
        /// this activity as its listener. Later taps reuse both, so the anchor must exist by the
        /// time the first tap arrives.
        /// </summary>
        public override void QTRightItemClicked()
        {
            if (menuanchor == null)
            {
                menuanchor = FindViewById(Resource.Id.menu_right);
            }

            if (ActionsOnActivityMenu == null)
            {
                ActionsOnActivityMenu = new PopupMenu(this, menuanchor);
                ActionsOnActivityMenu.Inflate(Resource.Menu.local_activity_quickactions);
                ActionsOnActivityMenu.SetOnMenuItemClickListener(this);
            }

            ActionsOnActivityMenu.Show();
        }

    }
}

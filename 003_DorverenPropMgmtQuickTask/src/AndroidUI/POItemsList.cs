/*
 * Shows one purchase order's header and its line items, and leads to the screens that act on it.
 * The PO key comes from the "pokeyguid" extra, and each OnStart fetches the PO by one of two
 * routes chosen by CommonFunctions.UseMingle. Both routes parse the reply twice: GetPODetail reads
 * the header and GetPOLineItems reads the lines. The lines are kept in objMyPOLineItems and handed
 * to POLineItemAdapter, so a tapped row's position indexes the same list when HandleItemClick
 * opens POItem. The approve, deny and revise buttons all go to ActOnThePO, which opens
 * POApprovalNotes, and the menu's notes item opens PONotes.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.OS;
using Android.Widget;

using Dorveren.PropMgmt.QuickTask.Shared;
using Android.Views;
using Android.Content;
using Dorveren.PropMgmt.QuickTask.Model;
using Android.Util;

namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
    [Activity(Label = "")]
    public class POItemsList : QuickTaskBaseActivity
    {
        /// <summary>
        /// Key of the PO, used in both fetches and passed on to PONotes and POApprovalNotes.
        /// </summary>
        string SelectedPOKeyGUID = "";
        LinearLayout llBusyView;
        /// <summary>
        /// Replaced on each fetch before the adapter is built from it. HandleItemClick relies on
        /// the adapter and this field holding the same list.
        /// </summary>
        List<POLineItem> objMyPOLineItems = new List<POLineItem>();

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.poitemslist_layout);
            ActionBar.SetIcon(Android.Resource.Color.Transparent);
            SelectedPOKeyGUID = Intent.GetStringExtra("pokeyguid");
        }
        /// <summary>
        /// After the base builds the menu, the notes item is made visible with its own icon and
        /// title. Returning true lets the menu be shown.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);

            // We want to show the Notes button on the right on this screen as well. so let's change the visibility of the button.
            menu.FindItem(Resource.Id.notes_id).SetVisible(true);
            menu.FindItem(Resource.Id.notes_id).SetIcon(Resource.Drawable.notesblack).SetTitle("Show Notes");
            return true;
        }
        public override void QTRightItemClicked()
        {
            // On clicking the notes button, we want to redirect to POnotes screen along with the POKeyGUID.
            Intent intent = new Intent(this, typeof(PONotes));
            intent.PutExtra("pokeyguid", SelectedPOKeyGUID.ToString());

            //When back button is clicked, it reloads the screen -- the following two lines prevents that
            intent.AddFlags(ActivityFlags.ReorderToFront);
            this.StartActivity(intent);
        }
        protected override void OnStart()
        {
            base.OnStart();
            // Runs on every start, so a return from POItem or POApprovalNotes fetches the PO again
            // and rebinds the list.
            if (CommonFunctions.UseMingle(this))
            {
                SetupScreenIONAPI();
            }
            else
            {
                SetupScreen();
            }  
        }
        /// <summary>
        /// Display step for the ION API route. The literal reply "unauthorized" marks an expired
        /// session, and any other text is parsed for both the header and the lines.
        /// </summary>
        private void HandleResponseIONAPI(string responsemessage)
        {
            try
            {
                if (responsemessage == "unauthorized")
                {
                    Dialog Dialogview = CommonFunctions.ShowMessage("Invalid session.", this, false);
                    Dialogview.DismissEvent += (sender, e) => { CommonFunctions.RedirectToLogin(this, ""); };
                }
                else
                {
                    // want to get everything from the JSON array.
                    PO mypo = new PurchaseOrders().GetPODetail(responsemessage);
                    // Parsed from the same reply string as the header. The new list replaces the
                    // old one before the adapter and the click handler use it.
                    objMyPOLineItems = new PurchaseOrders().GetPOLineItems(responsemessage);
                    ListView listView = this.FindViewById(Resource.Id.poitem_list) as ListView;
                    listView.Adapter = new POLineItemAdapter(this, objMyPOLineItems);
                    // Each reload removes the ItemClick and button Click handlers before adding
                    // them again, so one tap starts the next screen once.
                    listView.ItemClick -= HandleItemClick;
                    listView.ItemClick += HandleItemClick;
    
                    llBusyView.Visibility = ViewStates.Gone;

                    TextView tvVendor = FindViewById<TextView>(Resource.Id.tvVendor);
                    tvVendor.Text = mypo.Vendor;
                    TextView tvAmount = FindViewById<TextView>(Resource.Id.PODate);
                    // Formatted as currency in the current culture.
                    tvAmount.Text = string.Format("{0:C}", mypo.POAmount);
                    TextView tvDescription = FindViewById<TextView>(Resource.Id.tvPO);
                    tvDescription.Text = mypo.PODesc;
                    TextView tvPODate = FindViewById<TextView>(Resource.Id.tvDescription);
                    // DateTime.Parse reads PODate with the current culture, and a value it cannot
                    // read throws into the catch below. The output is an abbreviated month, a
                    // two-digit day and a four-digit year.
                    tvPODate.Text = string.Format("{0:MMM dd, yyyy}", DateTime.Parse(mypo.PODate));

                    // The PO id becomes the action bar title.
                    CommonFunctions.CustomizeActionBar(this, mypo.POId, true);
                    // All three buttons share ActOnThePO, which tells them apart by their text.
                    var btnnote = FindViewById<Button>(Resource.Id.approve_button);
                    btnnote.Click -= ActOnThePO;
                    btnnote.Click += ActOnThePO;

                    var btndeny = FindViewById<Button>(Resource.Id.deny_button);
                    btndeny.Click -= ActOnThePO;
                    btndeny.Click += ActOnThePO;

                    var btnrevise = FindViewById<Button>(Resource.Id.revise_button);
                    btnrevise.Click -= ActOnThePO;
                    btnrevise.Click += ActOnThePO;
                }
            }
            catch (Exception exe)
            {
                bool gotologin = false;
                // Checked because the catch may run after any step of this method.
                if (llBusyView != null)
                {
                    llBusyView.Visibility = ViewStates.Gone;
                }
                Dialog Dialogview = CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(exe, ref gotologin), this, false);
                Dialogview.DismissEvent += (sender, e) =>
                {
                    if (gotologin) { CommonFunctions.RedirectToLogin(this, ""); }
                };
            }
         }
        /// <summary>
        /// Legacy route: a GET built by PELDEVIOWebRequest with the session cookies and the server
        /// URL from AMSIURL. The response is checked with SessionIsNotValid before the body is
        /// read. The binding steps after the else repeat those in HandleResponseIONAPI, including
        /// removing handlers before adding them.
        /// </summary>
        private async void SetupScreen()
        {
            llBusyView = null;
            llBusyView = this.FindViewById(Resource.Id.llBusyView) as LinearLayout;
            // Assigned before the try so the catch can hide it.
            llBusyView.Visibility = ViewStates.Visible;
            try
            {
                // ask for the PO.
                System.Net.HttpWebRequest request = XPlatCommon.PELDEVIOWebRequest("GET", "PO",
                                                                                    "POKeyGUID=" + SelectedPOKeyGUID,
                                                                                    "application/json",
                                                                                    CommonFunctions.GetCookies(),
                                                                                    CommonFunctions.AMSIURL(this));
                System.Net.HttpWebResponse response = (System.Net.HttpWebResponse)await request.GetResponseAsync();

                // On an invalid session, the busy view stays visible and the login screen opens
                // when the message is dismissed.
                if (CommonFunctions.SessionIsNotValid(response))
                {
                    Dialog Dialogview = CommonFunctions.ShowMessage("Invalid session.", this, false);
                    Dialogview.DismissEvent += (sender, e) => { CommonFunctions.RedirectToLogin(this, ""); };
                }
                else
                {
                    var rep = response.GetResponseStream();
                    var reader = new System.IO.StreamReader(rep);
                    var output = reader.ReadToEnd();
                    response.Close();

                    // want to get everything from the JSON array.
                    PO mypo = new PurchaseOrders().GetPODetail(output);
                    objMyPOLineItems = new PurchaseOrders().GetPOLineItems(output);
                    ListView listView = this.FindViewById(Resource.Id.poitem_list) as ListView;
                    listView.Adapter = new POLineItemAdapter(this, objMyPOLineItems);
                    listView.ItemClick -= HandleItemClick;
                    listView.ItemClick += HandleItemClick;

                    llBusyView.Visibility = ViewStates.Gone;

                    TextView tvVendor = FindViewById<TextView>(Resource.Id.tvVendor);
                    tvVendor.Text = mypo.Vendor;
                    TextView tvAmount = FindViewById<TextView>(Resource.Id.PODate);
                    tvAmount.Text = string.Format("{0:C}", mypo.POAmount);
                    TextView tvDescription = FindViewById<TextView>(Resource.Id.tvPO);
                    tvDescription.Text = mypo.PODesc;
                    TextView tvPODate = FindViewById<TextView>(Resource.Id.tvDescription);
                    tvPODate.Text = string.Format("{0:MMM dd, yyyy}", DateTime.Parse(mypo.PODate));

                    CommonFunctions.CustomizeActionBar(this, mypo.POId, true);
                    var btnnote = FindViewById<Button>(Resource.Id.approve_button);
                    btnnote.Click -= ActOnThePO;
                    btnnote.Click += ActOnThePO;

                    var btndeny = FindViewById<Button>(Resource.Id.deny_button);
                    btndeny.Click -= ActOnThePO;
                    btndeny.Click += ActOnThePO;

                    var btnrevise = FindViewById<Button>(Resource.Id.revise_button);
                    btnrevise.Click -= ActOnThePO;
                    btnrevise.Click += ActOnThePO;
                }
            }
            catch (Exception exe)
            {
                llBusyView.Visibility = ViewStates.Gone;
                bool gotologin = false;
                Dialog Dialogview = CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(exe, ref gotologin), this, false);
                Dialogview.DismissEvent += (sender, e) =>
                {
                    if (gotologin) { CommonFunctions.RedirectToLogin(this, ""); }
                };
            }
        }
        private async void SetupScreenIONAPI()
        {
            llBusyView = null;
            llBusyView = this.FindViewById(Resource.Id.llBusyView) as LinearLayout;
            llBusyView.Visibility = ViewStates.Visible;
            try
            {
                string url = "/PO?POKeyGUID=" + SelectedPOKeyGUID;

                // GET /PO
                var data = await XPlatCommon.GetAuthorizedData(url);
                // When data is null, nothing further runs and the busy view stays visible.
                if (data != null)
                {
                    HandleResponseIONAPI(data);
                }
            }
            catch (Exception exe)
            {
                llBusyView.Visibility = ViewStates.Gone;
                bool gotologin = false;
                Dialog Dialogview = CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(exe, ref gotologin), this, false);
                Dialogview.DismissEvent += (sender, e) =>
                {
                    if (gotologin)
                    {
                        CommonFunctions.RedirectToLogin(this, "");
                    }
                };
            }
        }
        /// <summary>
        /// Picks the action letter from the button's lowercased text, so "Approve", "Deny" and
        /// "Revise" map to "a", "d" and "r". Text matching none of these starts POApprovalNotes
        /// with no action extra, which leaves that screen on its default labels.
        /// </summary>
        private void ActOnThePO(object sender, EventArgs e)
        {
            Intent intent = new Intent(this, typeof(POApprovalNotes));
            intent.PutExtra("pokeyguid", SelectedPOKeyGUID.ToString());
            switch(((Button)sender).Text.ToLower())
            {
                case "approve":
                    intent.PutExtra("action", "a");
                    break;
                case "deny":
                    intent.PutExtra("action", "d");
                    break;
                case "revise":
                    intent.PutExtra("action", "r");
                    break;
            }
            //When back button is clicked, it reloads the screen -- the following two lines prevents that
            intent.AddFlags(ActivityFlags.ReorderToFront);
            //revise needs web API version 3 or higher.
            if ((GlobalDataStorage.PeldevioWebAPIVersion >= 3 || ((Button)sender).Text.ToLower() != "revise"))
            {
                // Reached for approve and deny whatever the stored version is, and for revise only
                // when PeldevioWebAPIVersion is 3 or more.
                this.StartActivity(intent);
            }
            else
            {
                // Shown instead of opening the notes screen, so the user stays on this screen.
                var message = "Dorveren PELDEVIO application needs to be version 10.2.0 SU1 or higher.";
                CommonFunctions.ShowMessage(message, this, false);
            }
        }
        /// <summary>
        /// e.Position indexes objMyPOLineItems directly. This works because the adapter was built
        /// from that same list in the same fetch.
        /// </summary>
        private void HandleItemClick(object sender, Android.Widget.AdapterView.ItemClickEventArgs e)
        {   
            // On clicking one of the items in the grid.
            var poitemkeyguid = objMyPOLineItems[e.Position].ItemKeyGUID;

            // Let's drill down into that particular line item.
            Intent intent = new Intent(this, typeof(POItem));
            intent.PutExtra("poitemkeyguid", poitemkeyguid.ToString());

            //When back button is clicked, it reloads the screen -- the following two lines prevents that
            intent.AddFlags(ActivityFlags.ReorderToFront);
            this.StartActivity(intent);
        }
        private void HandleClick(object sender, EventArgs e)
        {
        }
    }
    /// <summary>
    /// Binds a list of PO line items to rows of poitemlistrow_layout, showing each line's
    /// description and amount.
    /// </summary>
    public class POLineItemAdapter : BaseAdapter<POLineItem>
    {
        private Activity context;
        /// <summary>
        /// The list passed in is stored by reference, so the adapter and the activity's
        /// objMyPOLineItems are the same object.
        /// </summary>
        public List<POLineItem> POLineItems;
        public POLineItemAdapter(Activity context, List<POLineItem> allpos)
        {
            this.context = context;
            this.POLineItems = allpos;
        }
        public override int Count
        {
            get { return POLineItems.Count; }
        }
        /// <summary>
        /// Row ids are just positions, so they carry no identity across a rebind.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }
        public override POLineItem this[int position]
        {
            get { return POLineItems[position]; }
        }
        /// <summary>
        /// Reuses convertView when it is a LinearLayout and inflates a new row otherwise. It then
        /// writes the description into tvBUDesc and the amount, formatted as currency, into
        /// tvAmount. Inflate is given false so the row is not attached to parent; the ListView adds
        /// the returned view itself.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            POLineItem po = POLineItems[position];
            View view = convertView; // re-use an existing view, if one is available
            if (view == null || !(view is LinearLayout)) // otherwise create a new one
            {
                //get view from the design - resource for my layout
                view = context.LayoutInflater.Inflate(Resource.Layout.poitemlistrow_layout, parent, false);
            }

            var tvPODesc = (TextView)view.FindViewById(Resource.Id.tvBUDesc);
            var tvAmount = (TextView)view.FindViewById(Resource.Id.tvAmount);

            // Set the data to actual screen fields.
            tvPODesc.SetText(po.LineItemDesc, Android.Widget.TextView.BufferType.Normal);
            tvAmount.SetText(String.Format("{0:C}", po.LineItemAmt), Android.Widget.TextView.BufferType.Normal);

            return view;
        }
    }
}

/*
 * Runs the create-or-edit screen for an inventory receipt. The screen covers header fields, a list
 * of warehouse item lines and up to five attached photos, all held in CurrentData. In edit mode
 * the receipt is fetched over one of two transports, chosen by CommonFunctions.UseMingle, and
 * merged into CurrentData before the form is filled. Line items are edited in
 * InvReceiptItemDetailActivity and lookups run in LookUpActivity; both hand back JSON or "key|id"
 * strings that OnActivityResult merges into CurrentData. Saving validates and normalizes
 * CurrentData, posts it as JSON, keeps the returned Key and then uploads each photo against that
 * Key in turn. The save and upload steps share the sMessage error text and the upload counters;
 * resetscreen closes the progress dialog, shows that text and, once uploads finish, returns to
 * InvReceiptList.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Widget;
using Android.OS;
using Android.Views;
using System.IO;
using System.Net;
using System.Collections.Generic;
using Dorveren.PropMgmt.QuickTask.Model;
using Dorveren.PropMgmt.QuickTask.Shared;
using ZXing;
using System.Json;
using Android.Database;
using Android.Provider;
using Android.Net;
using System.Threading.Tasks;
using System.Globalization;
using Android.Graphics;

namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
    /// <summary>
    /// Because orientation and screen-size changes are handled in place, rotating the device does
    /// not recreate the activity, so CurrentData, the photo paths and any save already in flight
    /// survive rotation.
    /// </summary>
    [Activity(Label = "", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class InvReceiptDetailActivity : QuickTaskBaseActivity
    {
        /// <summary>
        /// Error text handed from the save and upload steps to resetscreen, which shows it once and
        /// then clears it. ValidateData empties it at the start of each save attempt.
        /// </summary>
        string sMessage = "";
        /// <summary>
        /// The receipt being edited. Every handler writes into this object, and SaveIR and
        /// SaveIRIONAPI serialize it whole as the request body. In edit mode it is replaced by the
        /// object that GetIRDetails returns.
        /// </summary>
        public CurrInvReceiptDetails CurrentData = new CurrInvReceiptDetails();
        /// <summary>
        /// After CreateListViewAdapter runs, this field refers to the same list as
        /// CurrentData.ReceiptDetails, so the adapter and CurrentData see the same item objects.
        /// </summary>
        public List<ReceiptWHItem> WHItemsData = new List<ReceiptWHItem>();
        /// <summary>
        /// Used once, in InitializeScreen, where it is given CurrentData together with the flags
        /// read from the launch intent.
        /// </summary>
        Dorveren.PropMgmt.QuickTask.Shared.InvReceipts IRSvc = new Shared.InvReceipts();
        /// <summary>
        /// "A" for add or "E" for edit, read from the AddEditView extra. InitializeScreen must set
        /// it before SetupScreenControlBindings reads it, which is why OnCreate calls
        /// InitializeScreen first.
        /// </summary>
        private String AddEditView = "A";
        /// <summary>
        /// The Key taken from the save reply. SaveImages uploads nothing while it is empty, and
        /// every image body sends it as KeyGUID.
        /// </summary>
        String IRKeyGUID = "";
        String InventoryID = "";
        String WOKeyGUID = "";
        String WONumber = "";
        String CalledFrom = "";
        /// <summary>
        /// Request codes passed to StartActivityForResult; OnActivityResult switches on them to
        /// decide how to read the returned intent.
        /// </summary>
        const int VENDOR_LOOKUP_REQUEST = 1;
        const int BATCH_LOOKUP_REQUEST = 2;
        const int WHITEM_EDIT_REQUEST = 3;
        const int WHITEM_ADD_REQUEST = 4;
        const int CAMERA_CAPTURE_IMAGE = 5;
        /// <summary>
        /// Spinner shown while saving. SaveImages replaces it before the first photo so it can show
        /// an upload counter, and resetscreen dismisses whichever instance is current.
        /// </summary>
        ProgressDialog pb;
        /// <summary>
        /// Please-wait panel, visible from InitializeScreen until the edit-mode fetch completes or
        /// fails. irscreen is the form itself.
        /// </summary>
        LinearLayout llBusyView;
        LinearLayout irscreen;

        /// <summary>
        /// Null until OnCreateOptionsMenu runs. SetupIRHeaderAndAdditionalData touches it only when
        /// the receipt is view-only, which IsReceiptReadOnly never reports in add form mode.
        /// </summary>
        IMenuItem mnucamera;

        /// <summary>
        /// File paths of the chosen photos in the order they were added. The list is null until the
        /// first photo arrives, and QTRightItemClicked stops it growing past five.
        /// </summary>
        private List<string> InventoryReceiptImagePaths;
        /// <summary>
        /// Index of the photo currently being uploaded. SaveImages starts its loop from this value,
        /// and each upload body names its image with this index plus one.
        /// </summary>
        private int CurrentImageUploaded = 0;
        /// <summary>
        /// Set just before the last photo is sent. Together with SaveImageResponseCount it decides
        /// when the finally blocks call resetscreen(true).
        /// </summary>
        private bool AllImagesUploaded = false;
        /// <summary>
        /// Incremented once for each image reply that is handled. Uploading ends when it equals
        /// CurrentImageUploaded + 1; with 3 photos the last index is 2, so the finish fires on the
        /// third reply.
        /// </summary>
        private int SaveImageResponseCount = 0;

        /// <summary>
        /// True when CurrentData.POID is neither null nor empty. SetupIRHeaderAndAdditionalData
        /// recomputes it just before IsReceiptReadOnly reads it.
        /// </summary>
        private bool POBasedReceipt = false;

        /// <summary>
        /// Points AppInvReceipt._dir at a "Quicktask" folder under the public Pictures directory
        /// and creates the folder if it is missing. DisplayImageChooser creates the camera's output
        /// file inside it, so OnCreate runs this before the camera can be used.
        /// </summary>
        private void CreateDirectoryForPictures()
        {
            AppInvReceipt._dir = new Java.IO.File(
                Android.OS.Environment.GetExternalStoragePublicDirectory(
                    Android.OS.Environment.DirectoryPictures), "Quicktask");
            if (!AppInvReceipt._dir.Exists())
            {
                AppInvReceipt._dir.Mkdirs();
            }
        }
        /// <summary>
        /// Order matters here: InitializeScreen reads the intent and sets AddEditView,
        /// SetupScreenControlBindings then decides on that value whether to wire the batch lookup,
        /// and the picture folder is prepared last.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.InventoryReceiptDetail);
            InitializeScreen();
            SetupScreenControlBindings();
            CreateDirectoryForPictures();
            ActionBar.SetIcon(Android.Resource.Color.Transparent);
        }
        /// <summary>
        /// The right-hand action bar item is turned into the camera button by giving it a camera
        /// icon and title; the QTRightItemClicked override below is what opens the photo chooser.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);
            menu.FindItem(Resource.Id.mnuRight).SetVisible(true);
            mnucamera = menu.FindItem(Resource.Id.mnuRight).SetIcon(global::Dorveren.PropMgmt.QuickTask.AndroidUI.Resource.Drawable.ic_menu_camera);
            mnucamera.SetTitle("Camera/Photo Library");
            return true;
        }
        
        /// <summary>
        /// Wires taps and text edits to handlers that write straight into CurrentData, so saving
        /// never reads the fields back from the views. The batch row responds to taps only in add
        /// view; in edit view it stays inert.
        /// </summary>
        private void SetupScreenControlBindings()
        {
            var vendorLayout = FindViewById<LinearLayout>(Resource.Id.InvReceiptVendorLayout);
            vendorLayout.SetBackgroundResource(Resource.Drawable.btnbg);
            vendorLayout.Click += IRVendorLookUp;

            var newWHItemLayout = FindViewById<LinearLayout>(Resource.Id.AddNewWHItemLayout);
            newWHItemLayout.SetBackgroundResource(Resource.Drawable.btnbg);
            newWHItemLayout.Click += AddNewWHItem;

            if (AddEditView == "A")
            {
                var batchLayout = FindViewById<LinearLayout>(Resource.Id.InvReceiptBatchLayout);
                batchLayout.SetBackgroundResource(Resource.Drawable.btnbg);
                batchLayout.Click += IRBatchLookUp;
            }

            // TextChanged fires on every keystroke and also when code sets the text, so values
            // loaded in edit mode flow back into CurrentData through these handlers.
            var docIDBinder = FindViewById<EditText>(Resource.Id.InvReceiptDocIDValue);
            docIDBinder.TextChanged += IRDocumentIDChanged;

            var prorateAmtBinder = FindViewById<EditText>(Resource.Id.InvReceiptProrateAmtValue);
            prorateAmtBinder.TextChanged += IRProrateAmountChanged;

            var acctDateLayout = FindViewById<LinearLayout>(Resource.Id.InvReceiptAccountingDateLayout);
            acctDateLayout.SetBackgroundResource(Resource.Drawable.btnbg);
            // ShowDialog with an id makes the activity call OnCreateDialog the first time and
            // reuse that dialog afterwards. OnDateDialogCancel removes it so that the next open
            // rebuilds it from CurrentData.
            acctDateLayout.Click += (sender, e) => ShowDialog(ACCOUNTING_DATE);

            // The switch marks the receipt as a credit. Its handler keeps CurrentData.Credit and
            // TransType in step.
            var creditToggle = FindViewById<Switch>(Resource.Id.InvReceiptToggleButton);
            creditToggle.CheckedChange += HandleToggle;

            var saveButton = FindViewById<Button>(Resource.Id.InvReceiptSaveButton);
            saveButton.Click += SaveInventoryReceipt;
        }

        /// <summary>
        /// Builds a chooser over a gallery pick and adds camera capture as an extra initial choice.
        /// The camera is told to write to a new myPhoto_&lt;guid&gt;.jpg file in
        /// AppInvReceipt._dir, and that file is kept in AppInvReceipt._file so OnActivityResult can
        /// find it when the capture returns no URI.
        /// </summary>
        private void DisplayImageChooser()
        {
            Intent takePictureIntent = new Intent(MediaStore.ActionImageCapture);

            AppInvReceipt._file = new Java.IO.File(AppInvReceipt._dir, String.Format("myPhoto_{0}.jpg", System.Guid.NewGuid()));
            takePictureIntent.PutExtra(MediaStore.ExtraOutput, Android.Net.Uri.FromFile(AppInvReceipt._file));

            Intent galleryIntent = new Intent(Intent.ActionPick, MediaStore.Images.Media.ExternalContentUri);
            // This opens the Gallery so the user can select a picture
            galleryIntent.SetDataAndType(MediaStore.Images.Media.ExternalContentUri, "image/*");

            Java.Lang.ICharSequence title = new Java.Lang.String("Select Inventory Receipt photo source");
            Intent chooserIntent = Intent.CreateChooser(galleryIntent, title);
            // This allows us to take pictures as well as select them from the Gallery
            chooserIntent.PutExtra(Intent.ExtraInitialIntents, new[] { takePictureIntent });

            // The chooser opens only if some activity answers the capture intent; if none does, no
            // chooser is shown at all.
            var activities = PackageManager.QueryIntentActivities(takePictureIntent, PackageInfoFlags.MatchDefaultOnly);
            if (activities != null && activities.Count > 0)
            {
                StartActivityForResult(chooserIntent, CAMERA_CAPTURE_IMAGE);
            }
        }

        /// <summary>
        /// Limits photos to five per save. With five paths already stored, a sixth tap shows the
        /// limit message instead of opening the chooser; before the first photo the list is null
        /// and the chooser opens directly.
        /// </summary>
        public override void QTRightItemClicked()
        {
            //check the count
            if (InventoryReceiptImagePaths != null)
            {
                if (InventoryReceiptImagePaths.Count < 5)
                {
                    DisplayImageChooser();
                }
                else
                {
                    CommonFunctions.ShowMessage("Maximum 5 images can be added at a time.", this, false);
                }
            }
            else
            {
                DisplayImageChooser();
            }
        }

        /// <summary>
        /// Reads the launch extras into CurrentData and shows either an empty form right away (add)
        /// or the busy panel while an async fetch runs (edit). In edit mode the form stays hidden
        /// until the fetch handler makes irscreen visible.
        /// </summary>
        private void InitializeScreen()
        {
            llBusyView = null;
            llBusyView = FindViewById(Resource.Id.InvReceiptPleaseWaitLayout) as LinearLayout;
            irscreen = FindViewById<LinearLayout>(Resource.Id.InvReceiptDetailView);

            llBusyView.Visibility = ViewStates.Visible;

            // Get our AddEdit View mode, default to AEM_Add when called from InvReceiptList if passed in null.
            AddEditView = Intent.GetStringExtra("AddEditView");
            // A missing extra means add mode.
            if (AddEditView == null)
                AddEditView = "A";

            CurrentData.Key = this.Intent.GetStringExtra("IRKeyGUID");
            // Each flag arrives as a string; only the exact value "true" sets it, and any other
            // value or a missing extra gives false.
            CurrentData.ValueInventory = ("true" == Intent.GetStringExtra("valueInventory"));
            CurrentData.TrackJobs = ("true" == Intent.GetStringExtra("trackJobs"));
            CurrentData.IsSimplifiedSetup = ("true" == Intent.GetStringExtra("IsSimplifiedSetup"));

            // Initialize the InvReceipt service
            IRSvc.InitializeInvReceipt(CurrentData.Key, CurrentData, AddEditView, CurrentData.ValueInventory, CurrentData.TrackJobs, CurrentData.IsSimplifiedSetup);

            CommonFunctions.CustomizeActionBar(this, "Receipt Items", false);

            // Configure screen based on AEM
            if (AddEditView == "E")
            {
                CurrentData.Key = this.Intent.GetStringExtra("IRKeyGUID");

                // The same UseMingle check picks the transport for loading, saving and image
                // upload: XPlatCommon.GetAuthorizedData/PostAuthorizedData on one side, a
                // hand-built HttpWebRequest on the other.
                if (CommonFunctions.UseMingle(this))
                {
                    SetupScreenForEditModeIONAPI();
                }
                else
                {
                    SetupScreenForEditMode();
                }
            }
            else
            {
                // In add mode there is nothing to fetch, so the busy panel is hidden at once and
                // focus goes to the document ID field.
                SetupScreenForAdd();
                irscreen.Visibility = ViewStates.Visible;
                llBusyView.Visibility = ViewStates.Gone;
                FindViewById(Resource.Id.InvReceiptDocIDValue).RequestFocus();
            }
        }

        /// <summary>
        /// Outside add form mode, a receipt is read-only if it came from a PO or if any line is
        /// drop-ship; one drop-ship line is enough. In add mode it is always editable. FormMode
        /// must not be null, because ToLower on null throws.
        /// </summary>
        private Boolean IsReceiptReadOnly()
        {
            Boolean readOnly = false;
            if (CurrentData.FormMode.ToLower() != "add")
            {
                if (POBasedReceipt)
                {
                    readOnly = true;
                }
                if (CurrentData.ReceiptDetails != null)
                {
                    for (int x = 0; x < CurrentData.ReceiptDetails.Count; x++)
                    {
                        if (CurrentData.ReceiptDetails[x].DropShip)
                        {
                            readOnly = true;
                        }
                    }
                }
            }
            return readOnly;
        }

        /// <summary>
        /// Only the displayed text is set to today; CurrentData.AccountingDate itself is written by
        /// OnDateDialogDone.
        /// </summary>
        private void SetupScreenForAdd()
        {
            CommonFunctions.SetFieldValue(this, Resource.Id.InvReceiptAccountingDateValue, DateTime.Now.ToString("MM/dd/yyyy"), "textview");
            SetupIRHeaderAndAdditionalData();
        }

        /// <summary>
        /// Recomputes, in order, the header total, the PO flag, ViewOnly and control visibility. It
        /// runs after every line add, edit or delete as well as after loading, so each step works
        /// from the current CurrentData rather than from first-time state.
        /// </summary>
        private void SetupIRHeaderAndAdditionalData()
        {
            String sHeader = "";

            // {0:C} formats with the device culture's currency, so 125.5 shows as "$125.50" under
            // en-US.
            if (CurrentData.TotalAmount != null)
                sHeader = "WAREHOUSE ITEMS (Total Amount: " + string.Format("{0:C}", CurrentData.TotalAmount) + ")";
            else
                sHeader = "WAREHOUSE ITEMS";

            CommonFunctions.SetFieldValue(this, Resource.Id.InvReceiptWHItemsHeader, sHeader, "textview");

            // Null and "" both count as no PO.
            POBasedReceipt = ((CurrentData.POID ?? "") != "");

            CurrentData.ViewOnly = IsReceiptReadOnly();

            if (CurrentData.ViewOnly)
            {
                // A view-only receipt has its credit, date and prorate rows disabled and the
                // camera item hidden; this code never enables them again.
                var creditLayout = FindViewById<LinearLayout>(Resource.Id.InvReceiptCreditLayout);
                creditLayout.Enabled = false;

                var acctDateLayout = FindViewById<LinearLayout>(Resource.Id.InvReceiptAccountingDateLayout);
                acctDateLayout.Enabled = false;

                var prorateAmtLayout = FindViewById<LinearLayout>(Resource.Id.InvReceiptProrateAmtLayout);
                prorateAmtLayout.Enabled = false;

                mnucamera.SetVisible(false);
            }

            SetupScreenControls();

        }
        /// <summary>
        /// Handles the edit-mode fetch reply on the UseMingle path. The literal "unauthorized"
        /// shows a session message and sends the user to login once that message is dismissed. Any
        /// other text is parsed as JSON, merged into CurrentData through GetIRDetails and written
        /// to the form. Any exception, including a parse failure, hides the busy panel and shows
        /// the error, redirecting to login when GetErrorMessage asks for it.
        /// </summary>
        private void HandleResponse(String responsemessage)
        {
            try
            {
                if (responsemessage != null && responsemessage == "unauthorized")
                {
                    Dialog d = CommonFunctions.ShowMessage("Invalid session.", this, false);
                    d.DismissEvent += (sender, e) =>
                    {
                        CommonFunctions.RedirectToLogin(this, "");
                    };
                }
                else
                {
                    JsonValue txtJSON = JsonValue.Parse(responsemessage);

                    if (txtJSON != null)
                    {
                        // GetIRDetails returns the object to use from now on, and CurrentData is
                        // replaced by it.
                        CurrentData = new Dorveren.PropMgmt.QuickTask.Shared.InvReceipts().GetIRDetails(CurrentData, txtJSON);

                        // The server date is parsed with the invariant culture and shown as
                        // MM/dd/yyyy. An empty date falls back to showing today, again without
                        // writing CurrentData.
                        if (CurrentData.AccountingDate != null && CurrentData.AccountingDate != "")
                            CommonFunctions.SetFieldValue(this, Resource.Id.InvReceiptAccountingDateValue, DateTime.Parse(CurrentData.AccountingDate, CultureInfo.InvariantCulture).ToString("MM/dd/yyyy"), "textview");
                        else
                            CommonFunctions.SetFieldValue(this, Resource.Id.InvReceiptAccountingDateValue, DateTime.Now.ToString("MM/dd/yyyy"), "textview");

                        CommonFunctions.SetFieldValue(this, Resource.Id.InvReceiptVendorValue, CurrentData.VendorName, "textview");
                        // A BatchID of "0" is shown as AUTOGENERATE.
                        CommonFunctions.SetFieldValue(this, Resource.Id.InvReceiptBatchValue, CurrentData.BatchID == "0" ? "AUTOGENERATE" : CurrentData.BatchID, "textview");

                        // Vendor and credit type cannot be changed once a receipt exists. Setting
                        // Checked raises CheckedChange only if the value changes, and HandleToggle
                        // then sets Credit to match TransType.
                        var vendorLayout = FindViewById<LinearLayout>(Resource.Id.InvReceiptVendorLayout);
                        vendorLayout.Enabled = false;

                        var switcher = FindViewById<Switch>(Resource.Id.InvReceiptToggleButton);
                        switcher.Checked = (CurrentData.TransType == "CR");
                        switcher.Enabled = false;

                        // This must run after GetIRDetails, because it reads POID, ReceiptDetails
                        // and FormMode from the new CurrentData.
                        SetupIRHeaderAndAdditionalData();

                        // A view-only receipt shows document ID and prorate amount as plain
                        // disabled text. Otherwise they are placed in the edit boxes, whose
                        // TextChanged handlers write the same values back.
                        if (CurrentData.ViewOnly)
                        {
                            CommonFunctions.SetFieldValue(this, Resource.Id.InvReceiptDocIDValue, CurrentData.DocumentID, "textview");
                            // For a null ProrateAmount, ToString on the nullable gives "".
                            CommonFunctions.SetFieldValue(this, Resource.Id.InvReceiptProrateAmtValue, CurrentData.ProrateAmount.ToString(), "textview");

                            FindViewById<TextView>(Resource.Id.InvReceiptDocIDValue).Enabled = false;
                            FindViewById<TextView>(Resource.Id.InvReceiptProrateAmtValue).Enabled = false;
                        }
                        else
                        {
                            CommonFunctions.SetFieldValue(this, Resource.Id.InvReceiptDocIDValue, CurrentData.DocumentID, "edittext");
                            CommonFunctions.SetFieldValue(this, Resource.Id.InvReceiptProrateAmtValue, CurrentData.ProrateAmount.ToString(), "edittext");

                        }

                        SetupWarehouseItemsListView();
                    }
                    irscreen.Visibility = ViewStates.Visible;
                }
            }
            catch (Exception exc)
            {
                bool gotologin = false;
                if (llBusyView != null)
                {
                    llBusyView.Visibility = ViewStates.Gone;
                }
                sMessage = CommonFunctions.GetErrorMessage(exc, ref gotologin);
                Dialog d = CommonFunctions.ShowMessage(sMessage, this, false);
                d.DismissEvent += (sender, e) =>
                {
                    if (gotologin)
                    {
                        CommonFunctions.RedirectToLogin(this, "");
                    }
                };
            }

        }
        /// <summary>
        /// Edit-mode loader for the UseMingle path. Being async void, it must catch its own errors,
        /// which it reports through a dialog with an optional login redirect. A null reply skips
        /// HandleResponse, so the busy panel is hidden but the form does not become visible.
        /// </summary>
        private async void SetupScreenForEditModeIONAPI()
        {
            bool gotologin = false;
            sMessage = "";
            try
            {
                string result = await XPlatCommon.GetAuthorizedData("/InvReceipt?IRKeyGUID=" + CurrentData.Key);

                if (result != null)
                {
                    HandleResponse(result.ToString());
                }
                llBusyView.Visibility = ViewStates.Gone;
            }
            catch (Exception exc)
            {
                llBusyView.Visibility = ViewStates.Gone;
                gotologin = false;
                sMessage = CommonFunctions.GetErrorMessage(exc, ref gotologin);
                Dialog d = CommonFunctions.ShowMessage(sMessage, this, false);
                d.DismissEvent += (sender, e) =>
                {
                    if (gotologin)
                    {
                        CommonFunctions.RedirectToLogin(this, "");
                    }
                };
            }

        }
        private void SetupWarehouseItemsListView()
        {
            // Delegates to CreateListViewAdapter.
            CreateListViewAdapter();
        }

        /// <summary>
        /// Rebuilt after every add, edit or delete. The ItemClick handler is removed before it is
        /// added, so the ListView keeps one.
        /// </summary>
        private void CreateListViewAdapter()
        {
            // Binds ReceiptDetails to the list and sizes the ListView to its rows at 43 dip each:
            // 4 items give 172 dip, converted to pixels. A null list hides the separator and
            // leaves the list as it was; an empty list gets height 0 with the separator still
            // shown.
            try
            {
                var _listView = FindViewById(Resource.Id.InvReceiptWHItemView) as ListView;
                LinearLayout.LayoutParams listViewLayoutParams = (LinearLayout.LayoutParams)_listView.LayoutParameters;
                WHItemsData = CurrentData.ReceiptDetails;

                if (WHItemsData != null)
                {
                    FindViewById<View>(Resource.Id.InvReceiptWHItemsSeparator).Visibility = ViewStates.Visible;
                    int value = CommonFunctions.DIPs_in_IntValue(WHItemsData.Count * 43, this);

                    // Update ListView height
                    listViewLayoutParams.Height = value;

                    _listView.Adapter = new Dorveren.PropMgmt.QuickTask.AndroidUI.WHItemListAdapter(this, WHItemsData);
                    _listView.ItemClick -= WHItemEdit;
                    _listView.ItemClick += WHItemEdit;

                    // The delete context menu is registered only when the web API version is 2 or
                    // higher.
                    if (GlobalDataStorage.PeldevioWebAPIVersion >= 2)
                    {
                        RegisterForContextMenu(_listView);
                    }
                }
                else
                {
                    FindViewById<View>(Resource.Id.InvReceiptWHItemsSeparator).Visibility = ViewStates.Gone;
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Inflates ListContextMenu only for the warehouse item list.
        /// </summary>
        public override void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
        {
            base.OnCreateContextMenu(menu, v, menuInfo);
            MenuInflater _menu = new MenuInflater(this);
            if (v.Id == Resource.Id.InvReceiptWHItemView)
            {
                _menu.Inflate(Resource.Menu.ListContextMenu, menu);
            }
        }

        /// <summary>
        /// Delete removes the long-pressed line, then recomputes the total, the header and the list
        /// in that order so the header shows the new total. Menu items other than delete go to the
        /// base class.
        /// </summary>
        public override bool OnContextItemSelected(IMenuItem item)
        {
            AdapterView.AdapterContextMenuInfo info = (AdapterView.AdapterContextMenuInfo)item.MenuInfo;
            switch (item.ItemId)
            {
                case Resource.Id.delete:

                    CurrentData.ReceiptDetails.RemoveAt(info.Position);

                    TotalOfItemCost();
                    SetupIRHeaderAndAdditionalData();
                    CreateListViewAdapter();

                    return true;
            }
            return base.OnContextItemSelected(item);
        }
        /// <summary>
        /// Sends the tapped line to InvReceiptItemDetailActivity as JSON, along with the screen
        /// flags. The position travels as currentwhitemindex so OnActivityResult can put the edited
        /// copy back at the same index. Setting mode to "edit" changes the live object in
        /// CurrentData as well.
        /// </summary>
        private void WHItemEdit(Object sender, AdapterView.ItemClickEventArgs e)
        {
            Dorveren.PropMgmt.QuickTask.Model.ReceiptWHItem WHItem = CurrentData.ReceiptDetails[e.Position];
            WHItem.mode = "edit";
            
            System.Runtime.Serialization.Json.DataContractJsonSerializer serializer =
                new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(ReceiptWHItem));
            MemoryStream stream1 = new MemoryStream();
            serializer.WriteObject(stream1, WHItem);

            // The stream is rewound after writing; without this ReadToEnd would start at the end
            // and return "".
            stream1.Position = 0;
            StreamReader sr = new StreamReader(stream1);

            string strWHItem = sr.ReadToEnd();

            var oInvReceiptItemDetailActivity2s = new Intent(this, typeof(InvReceiptItemDetailActivity));

            // Flags go out as "Y"/"N" strings, unlike the "true" strings this screen itself
            // receives.
            oInvReceiptItemDetailActivity2s.PutExtra("issimplified", CurrentData.IsSimplifiedSetup ? "Y" : "N");
            oInvReceiptItemDetailActivity2s.PutExtra("credit", CurrentData.Credit ? "Y" : "N");
            oInvReceiptItemDetailActivity2s.PutExtra("viewonly", CurrentData.ViewOnly ? "Y" : "N");
            oInvReceiptItemDetailActivity2s.PutExtra("whitemobject", strWHItem);
            oInvReceiptItemDetailActivity2s.PutExtra("AddEditView", CurrentData.FormMode);
            oInvReceiptItemDetailActivity2s.PutExtra("trackjobs", CurrentData.TrackJobs ? "Y" : "N");
            oInvReceiptItemDetailActivity2s.PutExtra("valueinventory", CurrentData.ValueInventory ? "Y" : "N");

            oInvReceiptItemDetailActivity2s.PutExtra("currentwhitemindex", e.Position);
            if (CurrentData.ReceiptDetails != null)
            {
                oInvReceiptItemDetailActivity2s.PutExtra("receiptdetailscount", CurrentData.ReceiptDetails.Count);
            }

            // ReorderToFront brings an existing instance of the activity forward instead of
            // stacking a new one.
            oInvReceiptItemDetailActivity2s.AddFlags(ActivityFlags.ReorderToFront);
            StartActivityForResult(oInvReceiptItemDetailActivity2s, WHITEM_EDIT_REQUEST);
        }

        /// <summary>
        /// Sends a blank line with default settings to the item screen. An index of -1 marks it as
        /// new, and the result comes back under WHITEM_ADD_REQUEST, where it is appended to the
        /// list.
        /// </summary>
        private void AddNewWHItem(object sender, EventArgs e)
        {
            System.Runtime.Serialization.Json.DataContractJsonSerializer serializer =
                new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(ReceiptWHItem));
            MemoryStream stream1 = new MemoryStream();
            Dorveren.PropMgmt.QuickTask.Model.ReceiptWHItem WHItem = new ReceiptWHItem();
            WHItem.Deleted = false;
            WHItem.AllJobs = false;
            WHItem.PostNonExistingJAE = "Do not allow";
            WHItem.PostToClosedJobs = "Do not allow";
            WHItem.mode = "add";

            serializer.WriteObject(stream1, WHItem);

            stream1.Position = 0;
            StreamReader sr = new StreamReader(stream1);

            string strWHItem = sr.ReadToEnd();

            var oInvReceiptItemDetailActivity2 = new Intent(this, typeof(InvReceiptItemDetailActivity));

            oInvReceiptItemDetailActivity2.PutExtra("issimplified", CurrentData.IsSimplifiedSetup ? "Y" : "N");
            oInvReceiptItemDetailActivity2.PutExtra("AddEditView", CurrentData.FormMode);
            oInvReceiptItemDetailActivity2.PutExtra("whitemobject", strWHItem);
            oInvReceiptItemDetailActivity2.PutExtra("currentwhitemindex", -1);
            oInvReceiptItemDetailActivity2.PutExtra("credit", CurrentData.Credit ? "Y" : "N");
            oInvReceiptItemDetailActivity2.PutExtra("viewonly", CurrentData.ViewOnly ? "Y" : "N");
            oInvReceiptItemDetailActivity2.PutExtra("trackjobs", CurrentData.TrackJobs ? "Y" : "N");
            oInvReceiptItemDetailActivity2.PutExtra("valueinventory", CurrentData.ValueInventory ? "Y" : "N");
            if (CurrentData.ReceiptDetails != null)
            {
                oInvReceiptItemDetailActivity2.PutExtra("receiptdetailscount", CurrentData.ReceiptDetails.Count);
            }
            oInvReceiptItemDetailActivity2.AddFlags(ActivityFlags.ReorderToFront);
            StartActivityForResult(oInvReceiptItemDetailActivity2, WHITEM_ADD_REQUEST);


        }

        /// <summary>
        /// A view-only receipt loses the add-line row, delete row, photo strip, vendor layout and
        /// their spacers. When ValueInventory is false, the batch and prorate rows are hidden in
        /// every mode.
        /// </summary>
        private void SetupScreenControls()
        {
            var addWHitemLayout = FindViewById<LinearLayout>(Resource.Id.AddNewWHItemLayout);

            if (CurrentData.ViewOnly)
            {
                addWHitemLayout.Visibility = ViewStates.Gone;
            }
            else
            {
                addWHitemLayout.Visibility = ViewStates.Visible;
            }    
        
            if (CurrentData.ViewOnly)
            {
                var deleteLayout = FindViewById<LinearLayout>(Resource.Id.InvReceiptDeleteLayout);
                deleteLayout.Visibility = ViewStates.Gone;
                var imagelistLayout = FindViewById<LinearLayout>(Resource.Id.InvReceiptImagelistLayout);
                imagelistLayout.Visibility = ViewStates.Gone;
                var vendorLayout = FindViewById<LinearLayout>(Resource.Id.vendorlayout);
                vendorLayout.Visibility = ViewStates.Gone;

                FindViewById(Resource.Id.ircreditbreakspace).Visibility = ViewStates.Gone;
                FindViewById(Resource.Id.irbatchbreakspace).Visibility = ViewStates.Gone;
                FindViewById(Resource.Id.ircreditbreakspace2).Visibility = ViewStates.Gone;
            }

            // Value Inventory Hide/Show processing
            if (false == CurrentData.ValueInventory)
            {
                var batchLayout = FindViewById<LinearLayout>(Resource.Id.InvReceiptBatchLayout);
                batchLayout.Visibility = ViewStates.Gone;

                FindViewById(Resource.Id.irbatchbreakspace).Visibility = ViewStates.Gone;

                var prorateAmtLayout = FindViewById<LinearLayout>(Resource.Id.InvReceiptProrateAmtLayout);
                prorateAmtLayout.Visibility = ViewStates.Gone;

                FindViewById(Resource.Id.ircreditbreakspace2).Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Checked gives Credit true and TransType "CR"; unchecked gives false and "RE".
        /// </summary>
        private void HandleToggle(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            var switcher = (Switch)sender;
            CurrentData.Credit = switcher.Checked;
            CurrentData.TransType = CurrentData.Credit ? "CR" : "RE";
        }

        /// <summary>
        /// Text that is not a decimal, such as "" or "abc", sets ProrateAmount to null. TryParse
        /// uses the device culture, so "12.50" gives 12.50 under en-US.
        /// </summary>
        private void IRProrateAmountChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            var prorate = (TextView)sender;
            decimal amount;
            CurrentData.ProrateAmount = decimal.TryParse(prorate.Text, out amount) ? amount : (decimal?)null;
        }
        private void IRDocumentIDChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            var docid = (TextView)sender;
            // The text is copied as typed, including an empty string, which ValidateData later
            // rejects.
            CurrentData.DocumentID = docid.Text;
        }

        /// <summary>
        /// Sums UnitCost × QuantityEntered over all lines, with a missing value counting as 0.
        /// Lines of 10.00 × 3 and 4.50 × null give 30.00. A null list gives 0, and credit lines
        /// with negative quantities give a negative total.
        /// </summary>
        private void TotalOfItemCost()
        {
            decimal total = 0;

            if (CurrentData.ReceiptDetails != null)
            {
                foreach (Dorveren.PropMgmt.QuickTask.Model.ReceiptWHItem oRecWHItem in CurrentData.ReceiptDetails)
                {
                    total += oRecWHItem.UnitCost.GetValueOrDefault() * oRecWHItem.QuantityEntered.GetValueOrDefault();
                }
            }

            CurrentData.TotalAmount = total;
        }

        /// <summary>
        /// If validation fails, its message has already been shown and no request is sent.
        /// </summary>
        private void SaveInventoryReceipt(object sender, EventArgs e)
        {
            if (ValidateData())
            {
                AsyncInventoryReceipt("Inventory Receipt");

            }
        }

        /// <summary>
        /// Turns empty strings and zero amounts into null on CurrentData and its lines, so the
        /// serialized receipt carries nulls rather than "" or 0. It changes CurrentData in place on
        /// every save attempt, including ones that later fail validation.
        /// </summary>
        private void NullifyFields()
        {
            if (CurrentData.POID == "")
            {
                CurrentData.POID = null;
            }

            if (CurrentData.POComment == "")
            {
                CurrentData.POComment = null;
            }

            if (CurrentData.ReceiptDetails != null)
            {
                for (int x = 0; x < CurrentData.ReceiptDetails.Count; x++)
                {
                    if (CurrentData.ReceiptDetails[x].Cost == "")
                    {
                        CurrentData.ReceiptDetails[x].Cost = null;
                    }
                    if (CurrentData.ReceiptDetails[x].CostTypeCategory == "")
                    {
                        CurrentData.ReceiptDetails[x].CostTypeCategory = null;
                    }
                    if (CurrentData.ReceiptDetails[x].OverheadAmount == 0)
                    {
                        CurrentData.ReceiptDetails[x].OverheadAmount = null;
                    }
                    if (CurrentData.ReceiptDetails[x].Phase == "")
                    {
                        CurrentData.ReceiptDetails[x].Phase = null;
                    }
                    if (CurrentData.ReceiptDetails[x].ReserveNeededDate == "")
                    {
                        CurrentData.ReceiptDetails[x].ReserveNeededDate = null;
                    }
                    if (CurrentData.ReceiptDetails[x].Type == "")
                    {
                        CurrentData.ReceiptDetails[x].Type = null;
                    }
                    if (CurrentData.ReceiptDetails[x].Job == "")
                    {
                        CurrentData.ReceiptDetails[x].Job = null;
                    }
                    if (CurrentData.ReceiptDetails[x].QuantityOrdered == 0)
                    {
                        CurrentData.ReceiptDetails[x].QuantityOrdered = null;
                    }
                    if (CurrentData.ReceiptDetails[x].Cost == "")
                    {
                        CurrentData.ReceiptDetails[x].Cost = null;
                    }
                    if (CurrentData.ReceiptDetails[x].Cost == "")
                    {
                        CurrentData.ReceiptDetails[x].Cost = null;
                    }
                }
            }
        }
        /// <summary>
        /// Add mode gets a new Key GUID on each validation, so every save attempt creates a fresh
        /// key. A null ProrateAmount becomes 0, and TransType is derived again from Credit.
        /// </summary>
        private void InitFieldsForAdd()
        {
            CurrentData.Key = Guid.NewGuid().ToString();
            CurrentData.TransType = CurrentData.Credit ? "CR" : "RE";
            CurrentData.ProrateAmount = (CurrentData.ProrateAmount ?? 0);
        }
        /// <summary>
        /// For a credit, every line first has its job, cost, tax and PO expense fields cleared, and
        /// then its quantities are checked. The first failing line stops the loop and its message
        /// is returned, so lines after it are left as they were. Quantity must be negative and may
        /// not exceed the stock on hand: with 5 on hand, -7 gives -2 and fails, while -5 gives 0
        /// and passes. A null QuantityEntered passes both checks, since null &gt;= 0 is false.
        /// </summary>
        private string AdjustDataAndValidateForCredit()
        {
            if (CurrentData.ReceiptDetails != null)
            {
                foreach (ReceiptWHItem wh in CurrentData.ReceiptDetails)
                {
                    wh.Cost = null;
                    wh.CostLevel = null;
                    wh.CostTypeCategory = null;
                    wh.DropShip = false;
                    wh.ExpenseCode = null;
                    wh.ExpenseCodePO = null;
                    wh.Job = null;
                    wh.JobKey = null;
                    wh.JobActivityEstimateKey = null;
                    wh.Phase = null;
                    wh.ReserveNeededDate = null;
                    wh.SalesTaxCode = null;
                    wh.SalesTaxKey = null;
                    wh.TaxPct = 0;
                    wh.TaxAmtValue = 0;

                    if (wh.QuantityEntered >= 0)
                    {
                        sMessage = "Quantity entered for credits must be a negative value. Review the details for warehouse item: " + wh.ItemID + " for line " + wh.InventorySeqNoValue.ToString();
                        return sMessage;
                    }

                    if ((wh.QuantityEntered.GetValueOrDefault() + wh.QuantityOnHand.GetValueOrDefault()) < 0)
                    {
                        sMessage = "Number of items credited cannot exceed number of items on hand (" + wh.QuantityOnHand.GetValueOrDefault() + "). Review the details for warehouse item: " + wh.ItemID + " for line " + wh.InventorySeqNoValue.ToString();
                        return sMessage;
                    }
                }
            }
            // Returns the field, which ValidateData cleared before this try.
            return sMessage;
        }
        /// <summary>
        /// Checks run in this order: normalize fields, initialize for add, adjust for credit, total
        /// the lines, then check the header. The first failing rule supplies the message. Changes
        /// made to CurrentData along the way stay in place even when validation fails.
        /// </summary>
        private Boolean ValidateData()
        {
            // This local hides the field; validation messages are shown right here and never reach
            // resetscreen. The field is cleared first, so a credit message from an earlier try is
            // not returned again.
            this.sMessage = "";
            string sMessage = "";
            NullifyFields();

            if (CurrentData.FormMode.ToLower() == "add")
            {
                InitFieldsForAdd();
            }
            if (CurrentData.Credit == true)
            {
                sMessage = AdjustDataAndValidateForCredit();
            }

            TotalOfItemCost();
            // Header checks run only if the credit checks passed; otherwise the credit message is
            // the one shown.
            if (sMessage == "")
            {
                if (CurrentData.DocumentID == null || CurrentData.DocumentID == "")
                {
                    sMessage = "Please specify document ID.";
                }
                else if (CurrentData.AccountingDate == null || CurrentData.AccountingDate == "")
                {
                    sMessage = "Please specify the accounting date.";
                }
                else if (CurrentData.VendorID == null || CurrentData.VendorID == "")
                {
                    sMessage = "Please specify the vendor.";
                }
                else if (CurrentData.BatchKey == null && CurrentData.FormMode == "add" && CurrentData.ValueInventory == true)
                {
                    sMessage = "Please select a batch to use.";
                }
                else if (CurrentData.ReceiptDetails == null)
                {
                    sMessage = "Please specify at least one warehouse item.";
                }
                else if (CurrentData.ReceiptDetails.Count == 0)
                {
                    sMessage = "Please specify at least one warehouse item.";
                }
            }

            if (sMessage != "")
            {
                CommonFunctions.ShowMessage(sMessage, this, false);
                return false;
            }

            return true;
        }

        // the unique id for the dialog
        const int ACCOUNTING_DATE = 0;

        /// <summary>
        /// Builds a date picker that starts at CurrentData.AccountingDate or at today.
        /// DatePickerDialog counts months from 0, so a March value is passed as 2.
        /// </summary>
        protected override Dialog OnCreateDialog(int id)
        {
            Android.App.Dialog dlg = null;

            string d = "";

            if (id == ACCOUNTING_DATE)
            {
                d = CurrentData.AccountingDate;
            }

            // The fallback is written with the invariant culture and parsed the same way, so the
            // MM/dd/yyyy pattern holds whatever the device culture is.
            d = ((d ?? "") == "" ? string.Format(CultureInfo.InvariantCulture, "{0:MM/dd/yyyy}", DateTime.Now) : d);

            DatePickerDialog dateDialog = new DatePickerDialog(this, OnDateSet, DateTime.Parse(d, CultureInfo.InvariantCulture).Year, DateTime.Parse(d, CultureInfo.InvariantCulture).Month - 1, DateTime.Parse(d, CultureInfo.InvariantCulture).Day);

            // The Done button calls OnDateDialogDone, which reads the date straight from the
            // picker; OnDateSet does nothing.
            dateDialog.SetButton("Done", (sender, e) => OnDateDialogDone(sender, id));
            dateDialog.SetButton2("Cancel", OnDateDialogCancel);

            dlg = dateDialog;

            return dlg;
        }

        /// <summary>
        /// Required by the DatePickerDialog constructor; the chosen date is taken in
        /// OnDateDialogDone.
        /// </summary>
        void OnDateSet(object sender, DatePickerDialog.DateSetEventArgs e)
        {
        }

        /// <summary>
        /// Stores the picked date as an invariant MM/dd/yyyy string, then refreshes the field
        /// display from that string.
        /// </summary>
        void OnDateDialogDone(object sender, int dialogId)
        {
            if (dialogId == ACCOUNTING_DATE)
            {
                CurrentData.AccountingDate = string.Format(CultureInfo.InvariantCulture, "{0:MM/dd/yyyy}", ((DatePickerDialog)sender).DatePicker.DateTime);
            }

            UpdateDate(dialogId);
        }

        /// <summary>
        /// RemoveDialog drops the managed instance, so the next ShowDialog builds a new picker from
        /// CurrentData.
        /// </summary>
        void OnDateDialogCancel(object sender, DialogClickEventArgs e)
        {
            ((Dialog)sender).Cancel();
            RemoveDialog(ACCOUNTING_DATE);
        }

        /// <summary>
        /// Parses the stored string back and shows it as MM/dd/yyyy, so the field always matches
        /// CurrentData.
        /// </summary>
        private void UpdateDate(int dialogId)
        {
            if (dialogId == ACCOUNTING_DATE)
            {
                CommonFunctions.SetFieldValue(this, Resource.Id.InvReceiptAccountingDateValue, DateTime.Parse(CurrentData.AccountingDate, CultureInfo.InvariantCulture).ToString("MM/dd/yyyy"), "textview");
            }
        }

        /// <summary>
        /// Shows a spinner the user cannot cancel and saves through the selected transport. A false
        /// result calls resetscreen(false), which shows sMessage and keeps the screen open. On
        /// success the spinner stays up; closing it and going back is left to SaveImages or the
        /// reply handlers' finally blocks.
        /// </summary>
        public async void AsyncInventoryReceipt(String waitmessage)
        {
            pb = new Android.App.ProgressDialog(this);
            pb.Indeterminate = true;
            pb.SetProgressStyle(Android.App.ProgressDialogStyle.Spinner);
            pb.SetTitle("Saving " + waitmessage + " Data.");
            pb.SetMessage("Please wait...");
            pb.SetCanceledOnTouchOutside(false);
            pb.SetCancelable(false);
            pb.Show();

            if (CommonFunctions.UseMingle(this))
            {
                bool result = await SaveIRIONAPI();

                if (!result)
                {
                    resetscreen(false);
                }

            }
            else
            {
                bool result = await SaveIR();
                if (!result)
                {
                    resetscreen(false);
                }

            }

        }

        /// <summary>
        /// Dismisses the current spinner, shows any pending sMessage once and clears it, and
        /// returns to InvReceiptList when goback is true. During uploads it may be called more than
        /// once.
        /// </summary>
        public void resetscreen(bool goback = false)
        {
            if (pb != null)
            {
                pb.Dismiss();
            }

            if (sMessage != "")
            {
                CommonFunctions.ShowMessage(sMessage, this, false);
                sMessage = "";
            }

            if (goback)
            {
                GoBackToInventoryReceiptsList();
            }
        }

        /// <summary>
        /// Serializes the whole of CurrentData with DataContractJsonSerializer and posts it to the
        /// add or edit action chosen by FormMode. Errors go into sMessage and return false. A null
        /// reply also returns false, leaving sMessage as ValidateData cleared it, so resetscreen
        /// shows no text.
        /// </summary>
        public async Task<bool> SaveIRIONAPI()
        {
            try
            {
                string endpointmuthod = null;

                System.Runtime.Serialization.Json.DataContractJsonSerializer serializer =
                    new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(CurrInvReceiptDetails));
                MemoryStream stream1 = new MemoryStream();
                serializer.WriteObject(stream1, CurrentData);

                stream1.Position = 0;
                StreamReader sr = new StreamReader(stream1);



                string strContent = sr.ReadToEnd();

                switch (CurrentData.FormMode.ToLower())
                {
                    case "add":
                        endpointmuthod = "/InvReceipt?action=add";
                        break;
                    case "edit":
                        endpointmuthod = "/InvReceipt?action=edit";
                        break;
                }


                string result = await XPlatCommon.PostAuthorizedData(endpointmuthod, Dorveren.PropMgmt.QuickTask.Shared.XPlatCommon.HttpContentTypes.JSON, strContent, "POST");

                // Success also depends on the reply parsing; ProcessResponseIONAPI returns false
                // when it does not.
                return result != null && ProcessResponseIONAPI(result.ToString());

            }
            catch (Exception exc)
            {
                bool gotologin = false;
                sMessage = CommonFunctions.GetErrorMessage(exc, ref gotologin);
                return false;
            }
        }
        /// <summary>
        /// Needs Key and InventoryID in the reply; image uploads use Key as the parent id. A parse
        /// failure returns false, with the error left in sMessage for the caller's resetscreen.
        /// </summary>
        public bool ProcessResponseIONAPI(string httpRes)
        {
            try
            {
                JsonValue txtJSON = JsonValue.Parse(httpRes);

                IRKeyGUID = (String)txtJSON["Key"];
                InventoryID = txtJSON["InventoryID"].ToString();
                SaveImages();
                return true;
            }
            catch (Exception exc)
            {
                bool gotologin = false;
                sMessage = CommonFunctions.GetErrorMessage(exc, ref gotologin);
                return false;
            }
            finally
            {
                // SaveImages is async void and runs synchronously only up to its first network
                // await, so at this point the flags reflect only the work done before that await.
                // With no photos, SaveImages has already called resetscreen(true) and this
                // condition stays false.
                if (AllImagesUploaded && SaveImageResponseCount == (CurrentImageUploaded + 1))
                {
                    resetscreen(true);
                }
            }
        }
        /// <summary>
        /// Counts one image reply without reading its content and always returns true. When the
        /// count reaches the last index plus one, it closes the spinner and goes back: with 3
        /// photos, after the third reply 3 == 2 + 1.
        /// </summary>
        public bool ProcessImageSaveResponseIONAPI(string httpRes)
        {
            SaveImageResponseCount++;
            try
            {
                return true;
            }
            catch (Exception exc)
            {
                bool gotologin = false;
                sMessage = CommonFunctions.GetErrorMessage(exc, ref gotologin);
                return true;
            }
            finally
            {
                if (AllImagesUploaded && SaveImageResponseCount == (CurrentImageUploaded + 1))
                {
                    resetscreen(true);
                }
            }
        }
        /// <summary>
        /// Builds the image JSON by concatenation; Base64 output uses only letters, digits, '+',
        /// '/' and '=', which need no JSON escaping. Desc is numbered from 1, for example
        /// InvRcptImage_2 for index 1. A null reply or an exception returns false, and SaveImages
        /// then calls resetscreen(true).
        /// </summary>
        private async Task<bool> AsyncSaveImageIONAPI(string base64EncodedImage)
        {
            try
            {
                string endpoint = "/Image";
                string strContent = "{\"Base64EncodedImage\":\"" + base64EncodedImage + "\",\"EntityType\":\"EFIN\",\"DocumentMode\":\"InventoryReceipt\",\"KeyGUID\":\"" + IRKeyGUID + "\",\"Desc\":\"InvRcptImage_" + (CurrentImageUploaded + 1).ToString() + "\"}";

                string result = await XPlatCommon.PostAuthorizedData(endpoint, Dorveren.PropMgmt.QuickTask.Shared.XPlatCommon.HttpContentTypes.JSON, strContent, "POST");

                if (result != null)
                {
                    return ProcessImageSaveResponseIONAPI(result.ToString());
                }
                else
                {
                    return false;
                }
            }
            catch (Exception exc)
            {
                bool gotologin = false;
                sMessage = CommonFunctions.GetErrorMessage(exc, ref gotologin);
                return false;
            }
        }

        /// <summary>
        /// Uploads the photos one at a time against IRKeyGUID, awaiting each request before
        /// building the next, so CurrentImageUploaded always matches the reply being counted. Each
        /// photo is loaded through LoadAndResizeBitmap with 800, 800, compressed to PNG and Base64
        /// encoded. A failed upload calls resetscreen(true) and the loop goes on to the next photo.
        /// With no photos it goes back at once; with an empty IRKeyGUID nothing happens here.
        /// </summary>
        private async void SaveImages()
        {
            if (IRKeyGUID != "")
            {
                if (InventoryReceiptImagePaths != null)
                {
                    if (InventoryReceiptImagePaths.Count > 0)
                    {
                        for (int row = CurrentImageUploaded; row <= InventoryReceiptImagePaths.Count - 1; row++)
                        {
                            CurrentImageUploaded = row;

                            string base64EncodedImage = string.Empty;

                            Bitmap imageBitmap = CommonFunctions.LoadAndResizeBitmap(this, InventoryReceiptImagePaths[row], 800, 800);
                            MemoryStream stream = new MemoryStream();
                            imageBitmap.Compress(Bitmap.CompressFormat.Png, 100, stream);

                            // The receipt's spinner is swapped for a new one only before the first
                            // photo, so later photos reuse it and only update its title.
                            if (pb != null && CurrentImageUploaded == 0)
                            {
                                pb.Dismiss();
                                pb = null;

                                pb = new Android.App.ProgressDialog(this);
                                pb.Indeterminate = true;
                                pb.SetProgressStyle(Android.App.ProgressDialogStyle.Spinner);
                            }

                            // The title reads, for example, "Saving Image 2 of 3".
                            pb.SetTitle("Saving Image " + (CurrentImageUploaded + 1).ToString() + " of " + InventoryReceiptImagePaths.Count.ToString());
                            pb.SetMessage("Please wait...");
                            pb.SetCanceledOnTouchOutside(false);
                            pb.SetCancelable(false);
                            pb.Show();

                            base64EncodedImage = System.Convert.ToBase64String(stream.ToArray());

                            // The flag is set before the last upload is sent, so the reply handler
                            // for that photo already sees it.
                            if (CurrentImageUploaded == InventoryReceiptImagePaths.Count - 1)
                            {
                                AllImagesUploaded = true;
                            }

                            if (CommonFunctions.UseMingle(this))
                            {
                                bool result = await AsyncSaveImageIONAPI(base64EncodedImage);
                                if (!result)
                                {
                                    resetscreen(true);
                                }

                            }
                            else
                            {
                                bool result = await AsyncSaveImage(base64EncodedImage);

                                if (!result)
                                {
                                    resetscreen(true);
                                }

                            }


                        }
                    }
                    else
                    {
                        resetscreen(true);
                    }
                }
                else
                {
                    resetscreen(true);
                }
            }
        }
        /// <summary>
        /// Brings the existing InvReceiptList forward with ReorderToFront; this activity is not
        /// finished here.
        /// </summary>
        private void GoBackToInventoryReceiptsList()
        {
            Intent invMainPage = new Intent(this, typeof(InvReceiptList));
            invMainPage.AddFlags(ActivityFlags.ReorderToFront);
            this.StartActivity(invMainPage);
        }

        /// <summary>
        /// Opens LookUpActivity with the lookup code and the current id/value, and always adds the
        /// receipt's vendor and batch IDs. The result comes back under requestcode with an "id"
        /// extra of the form "key|id" and a display "value".
        /// </summary>
        private void CallLookup(string lookupcode, string callerscreen, string incomingid, string incomingvalue, int requestcode, String sCodeKey)
        {
            var oLookUpPage = new Intent(this, typeof(LookUpActivity));

            oLookUpPage.PutExtra("LookupCode", lookupcode);
            oLookUpPage.PutExtra("CallerScreen", callerscreen);
            oLookUpPage.PutExtra("CodeKey", sCodeKey);
            oLookUpPage.PutExtra("incomingid", incomingid);
            oLookUpPage.PutExtra("incomingvalue", incomingvalue);
            oLookUpPage.PutExtra("irvendor", CurrentData.VendorID);
            oLookUpPage.PutExtra("irbatch", CurrentData.BatchID);

            oLookUpPage.AddFlags(ActivityFlags.ReorderToFront);
            StartActivityForResult(oLookUpPage, requestcode);
        }

        private void IRVendorLookUp(object sender, EventArgs e)
        {
            // Sends "VendorKey|VendorID": a key of K1 and ID V100 give "K1|V100". A null VendorKey
            // adds nothing before the bar, because string concatenation treats null as "".
            CallLookup("invvendor", "", CurrentData.VendorKey + "|" + (CurrentData.VendorID == null ? "" : CurrentData.VendorID), (CurrentData.VendorName == null ? "" : CurrentData.VendorName), VENDOR_LOOKUP_REQUEST, "");
        }

        private void IRBatchLookUp(object sender, EventArgs e)
        {
            // Sends "BatchKey|BatchID" with BatchKey as the display value and "receive" as the
            // code key.
            CallLookup("batch", "", CurrentData.BatchKey + "|" + (CurrentData.BatchID == null ? "" : CurrentData.BatchID), (CurrentData.BatchKey == null ? "" : CurrentData.BatchKey), BATCH_LOOKUP_REQUEST, "receive");
        }
        /// <summary>
        /// Only Ok results are handled, and a cancelled screen leaves CurrentData unchanged. For
        /// lookups, id and value come from extras; when data is null they stay "".
        /// </summary>
        protected override void OnActivityResult(int requestCode, Android.App.Result resultCode, Intent data)
        {
            String newwhitem = "";
            if (resultCode == Android.App.Result.Ok)
            {
                string id = "";
                string value = "";
                if (data != null)
                {
                    id = data.GetStringExtra("id");
                    value = data.GetStringExtra("value");
                }

                switch (requestCode)
                {
                    case VENDOR_LOOKUP_REQUEST:

                        // Element 0 is the key and element 1 the ID. An id without '|', including
                        // the "" left when data is null, splits into one element, and reading
                        // index 1 throws IndexOutOfRangeException.
                        string[] vendor = id.Split(Char.Parse("|"));

                        CurrentData.VendorKey = vendor[0];
                        CurrentData.VendorName = value;
                        CurrentData.VendorID = vendor[1];
                        CommonFunctions.SetFieldValue(this, Resource.Id.InvReceiptVendorValue, CurrentData.VendorName, "textview");

                        break;

                    case BATCH_LOOKUP_REQUEST:

                        string[] batch = id.Split(Char.Parse("|"));

                        CurrentData.BatchKey = batch[0];
                        CurrentData.BatchID = batch[1];
                        CommonFunctions.SetFieldValue(this, Resource.Id.InvReceiptBatchValue, CurrentData.BatchID == "0" ? "AUTOGENERATE" : CurrentData.BatchID, "textview");

                        break;

                    // Deserializes the returned line and appends it, creating the list on first
                    // use, then recomputes the total, header and list. This branch reads data
                    // without a null check.
                    case WHITEM_ADD_REQUEST:
                        // New WH Item
                        newwhitem = data.GetStringExtra("whitemobject");

                        System.Runtime.Serialization.Json.DataContractJsonSerializer serializers =
                            new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(ReceiptWHItem));

                        MemoryStream streamss1 = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(newwhitem));

                        Dorveren.PropMgmt.QuickTask.Model.ReceiptWHItem oNewWHItem = (ReceiptWHItem)serializers.ReadObject(streamss1);

                        if (CurrentData.ReceiptDetails == null)
                        {
                            CurrentData.ReceiptDetails = new List<ReceiptWHItem>();
                        }
                        CurrentData.ReceiptDetails.Add(oNewWHItem);
                        TotalOfItemCost();
                        SetupIRHeaderAndAdditionalData();
                        CreateListViewAdapter();
                        break;

                    // Puts the edited line back at the returned index; -1 is ignored. The index is
                    // valid only while the list has not changed since the item screen opened.
                    case WHITEM_EDIT_REQUEST:

                        newwhitem = data.GetStringExtra("whitemobject");

                        System.Runtime.Serialization.Json.DataContractJsonSerializer serializer =
                            new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(ReceiptWHItem));

                        MemoryStream stream1 = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(newwhitem));

                        Dorveren.PropMgmt.QuickTask.Model.ReceiptWHItem oAddEditWHItem = (ReceiptWHItem)serializer.ReadObject(stream1);


                        int addeditindex = data.GetIntExtra("currentwhitemindex", -1);
                        if (addeditindex != -1)
                        {
                            CurrentData.ReceiptDetails[addeditindex] = oAddEditWHItem;
                            TotalOfItemCost();
                            SetupIRHeaderAndAdditionalData();
                            CreateListViewAdapter();
                        }
                        break;

                    case CAMERA_CAPTURE_IMAGE:

                        string imagepath = "";
                        Android.Net.Uri uri = null;

                        // A gallery pick returns a content URI. A camera capture with ExtraOutput
                        // may return no data, or data without a URI, so the path of the file set
                        // in DisplayImageChooser is used.
                        if (data != null && data.Data != null)
                        {
                            uri = data.Data;
                            imagepath = GetPathToImage(uri);
                        }
                        else
                        {
                            uri = Android.Net.Uri.FromFile(AppInvReceipt._file);
                            imagepath = uri.Path;
                        }

                        // Orientation is read in degrees from the MediaStore Orientation column
                        // and is 0 when the query returns no cursor.
                        int orientation = GetImageOrientation(uri);

                        DisplayImagelist(imagepath, orientation);

                        break;
                }
            }
        }
        
        /// <summary>
        /// Returns the Data column, a file path, of the first row for the URI, or null when the
        /// query returns no cursor. The using block disposes the cursor.
        /// </summary>
        private string GetPathToImage(Android.Net.Uri uri)
        {
            string path = null;
            string[] projection = new[] { MediaStore.Images.Media.InterfaceConsts.Data };
            using (var cursor = base.ManagedQuery(uri, projection, null, null, null))
            {
                if (cursor != null)
                {
                    int columnIndex = cursor.GetColumnIndexOrThrow(MediaStore.Images.Media.InterfaceConsts.Data);
                    cursor.MoveToFirst();
                    path = cursor.GetString(columnIndex);
                }
            }
            return path;
        }

        /// <summary>
        /// Works the same way as GetPathToImage, but reads the integer Orientation column.
        /// </summary>
        private int GetImageOrientation(Android.Net.Uri uri)
        {
            int orientation = 0;
            string[] projection = new[] { MediaStore.Images.Media.InterfaceConsts.Orientation };
            using (var cursor = base.ManagedQuery(uri, projection, null, null, null))
            {
                if (cursor != null)
                {
                    int columnIndex = cursor.GetColumnIndexOrThrow(MediaStore.Images.Media.InterfaceConsts.Orientation);
                    cursor.MoveToFirst();
                    orientation = cursor.GetInt(columnIndex);
                }
            }
            return orientation;
        }

        // allows multiple images to be added,
        private void DisplayImagelist(string newimagepath, int rotate)
        {
            // Stores the path and adds a thumbnail to the photo strip. Width is one fifth of the
            // screen less 10% of that fifth, capped at the 80 dip height, and padding is that 10%.
            // For a 1000 px screen: fifth 200, padding 20, width 180, so five thumbnails fill 1000
            // px exactly.
            if (InventoryReceiptImagePaths == null)
            {
                InventoryReceiptImagePaths = new List<String>();
            }

            InventoryReceiptImagePaths.Add(newimagepath);

            ImageView bmimage = new ImageView(this);
            int height = CommonFunctions.Pixels_From_DIPs(this, 80);
            int screenWidth = CommonFunctions.ScreenWidthInIntegers(this);
            int width = (int)((screenWidth / 5) - (float)(0.1 * screenWidth / 5d));
            if (width > height)
                width = height;

            int padding;
            padding = (int)(float)(0.1 * screenWidth / 5d);

            ViewGroup.LayoutParams layoutParams = new ViewGroup.LayoutParams(width, height);
            bmimage.SetPadding(padding, 0, 0, 0);
            bmimage.LayoutParameters = layoutParams;

            // The bitmap is loaded at thumbnail size first and then rotated by the stored
            // orientation with filtering on.
            Matrix matrix = new Matrix();
            matrix.PostRotate(rotate);

            bmimage.SetScaleType(ImageView.ScaleType.FitXy);

            Bitmap imageBitmap = CommonFunctions.LoadAndResizeBitmap(this, newimagepath, width, height);

            imageBitmap = Bitmap.CreateBitmap(imageBitmap, 0, 0, imageBitmap.Width, imageBitmap.Height, matrix, true);

            bmimage.SetImageBitmap(imageBitmap);

            FindViewById<LinearLayout>(Resource.Id.InvReceiptImagelistLayout).AddView(bmimage);
        }

        /// <summary>
        /// Edit-mode loader for the HttpWebRequest path. It sends a GET to InvReceipt with the key,
        /// using CommonFunctions cookies and URL, and checks the session before reading the body.
        /// It then fills the form with the same steps as HandleResponse. On an invalid session it
        /// returns early, so the busy panel stays and the form remains hidden.
        /// </summary>
        private async void SetupScreenForEditMode()
        {
            try
            {
                HttpWebRequest oPELDEVIOReq = Dorveren.PropMgmt.QuickTask.Shared.XPlatCommon.PELDEVIOWebRequest(
                    "GET", "InvReceipt", "IRKeyGUID=" + CurrentData.Key, "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(this));

                HttpWebResponse webResponse = (HttpWebResponse)await oPELDEVIOReq.GetResponseAsync();

                if (CommonFunctions.SessionIsNotValid(webResponse))
                {

                    Dialog d = CommonFunctions.ShowMessage("Invalid session.", this, false);
                    d.DismissEvent += (sender, e) =>
                    {
                        CommonFunctions.RedirectToLogin(this, "");
                    };
                    return;
                }

                // The body is read to the end and the response closed before parsing.
                string webdata = new StreamReader(webResponse.GetResponseStream()).ReadToEnd();
                webResponse.Close();
                JsonValue txtJSON = JsonValue.Parse(webdata);
                if (txtJSON != null)
                {
                    CurrentData = new Dorveren.PropMgmt.QuickTask.Shared.InvReceipts().GetIRDetails(CurrentData, txtJSON);

                    if (CurrentData.AccountingDate != null && CurrentData.AccountingDate != "")
                        CommonFunctions.SetFieldValue(this, Resource.Id.InvReceiptAccountingDateValue, DateTime.Parse(CurrentData.AccountingDate, CultureInfo.InvariantCulture).ToString("MM/dd/yyyy"), "textview");
                    else
                        CommonFunctions.SetFieldValue(this, Resource.Id.InvReceiptAccountingDateValue, DateTime.Now.ToString("MM/dd/yyyy"), "textview");

                    CommonFunctions.SetFieldValue(this, Resource.Id.InvReceiptVendorValue, CurrentData.VendorName, "textview");
                    CommonFunctions.SetFieldValue(this, Resource.Id.InvReceiptBatchValue, CurrentData.BatchID == "0" ? "AUTOGENERATE" : CurrentData.BatchID, "textview");

                    var vendorLayout = FindViewById<LinearLayout>(Resource.Id.InvReceiptVendorLayout);
                    vendorLayout.Enabled = false;

                    var switcher = FindViewById<Switch>(Resource.Id.InvReceiptToggleButton);
                    switcher.Checked = (CurrentData.TransType == "CR");
                    switcher.Enabled = false;

                    // This has to follow GetIRDetails for the same reason as in HandleResponse.
                    SetupIRHeaderAndAdditionalData();

                    if (CurrentData.ViewOnly)
                    {
                        CommonFunctions.SetFieldValue(this, Resource.Id.InvReceiptDocIDValue, CurrentData.DocumentID, "textview");
                        CommonFunctions.SetFieldValue(this, Resource.Id.InvReceiptProrateAmtValue, CurrentData.ProrateAmount.ToString(), "textview");

                        FindViewById<TextView>(Resource.Id.InvReceiptDocIDValue).Enabled = false;
                        FindViewById<TextView>(Resource.Id.InvReceiptProrateAmtValue).Enabled = false;
                    }
                    else
                    {
                        CommonFunctions.SetFieldValue(this, Resource.Id.InvReceiptDocIDValue, CurrentData.DocumentID, "edittext");
                        CommonFunctions.SetFieldValue(this, Resource.Id.InvReceiptProrateAmtValue, CurrentData.ProrateAmount.ToString(), "edittext");

                    }

                    SetupWarehouseItemsListView();
                }
                irscreen.Visibility = ViewStates.Visible;
                llBusyView.Visibility = ViewStates.Gone;
            }
            catch (Exception exc)
            {
                llBusyView.Visibility = ViewStates.Gone;
                bool gotologin = false;
                Dialog d = CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(exc, ref gotologin), this, false);
                d.DismissEvent += (sender, e) =>
                {
                    if (gotologin)
                    {
                        CommonFunctions.RedirectToLogin(this, "");
                    }
                };
            }
        }

        /// <summary>
        /// Sends the same serialized body as SaveIRIONAPI, written into the request stream before
        /// the response is awaited. A FormMode other than add or edit leaves the request null; the
        /// NullReferenceException is caught, put into sMessage and the method returns false.
        /// </summary>
        public async Task<bool> SaveIR()
        {
            try
            {
                System.Runtime.Serialization.Json.DataContractJsonSerializer serializer =
                    new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(CurrInvReceiptDetails));
                MemoryStream stream1 = new MemoryStream();
                serializer.WriteObject(stream1, CurrentData);

                stream1.Position = 0;
                StreamReader sr = new StreamReader(stream1);

                string strContent = sr.ReadToEnd();

                HttpWebRequest oPELDEVIOReq = null;
                switch (CurrentData.FormMode.ToLower())
                {
                    case "add":
                        oPELDEVIOReq = Dorveren.PropMgmt.QuickTask.Shared.XPlatCommon.PELDEVIOWebRequest(
                            "POST", "InvReceipt", "action=add", "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(this));
                        break;
                    case "edit":
                        oPELDEVIOReq = Dorveren.PropMgmt.QuickTask.Shared.XPlatCommon.PELDEVIOWebRequest(
                            "POST", "InvReceipt", "action=edit", "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(this));
                        break;
                }

                using (var streamWriter = new StreamWriter(oPELDEVIOReq.GetRequestStream()))
                {
                    streamWriter.Write(strContent);
                    streamWriter.Close();
                }

                HttpWebResponse webResponse = (HttpWebResponse)await oPELDEVIOReq.GetResponseAsync();
                // On an invalid session it shows its own dialog and returns false. The caller's
                // resetscreen(false) then closes the spinner, and since sMessage is empty no
                // second message appears.
                if (CommonFunctions.SessionIsNotValid(webResponse))
                {
                    Dialog d = CommonFunctions.ShowMessage("Invalid session.", this, false);
                    d.DismissEvent += (sender, e) =>
                    {
                        CommonFunctions.RedirectToLogin(this, "");
                    };
                    return false;
                }
                else
                {
                    return ProcessResponse(webResponse);
                }
            }
            catch (Exception exc)
            {
                bool gotologin = false;
                sMessage = CommonFunctions.GetErrorMessage(exc, ref gotologin);
                return false;
            }
        }
        /// <summary>
        /// Same rules as ProcessResponseIONAPI: Key is kept for the image uploads, and a parse
        /// failure returns false.
        /// </summary>
        public bool ProcessResponse(HttpWebResponse httpRes)
        {
            try
            {
                var responseValue = new StreamReader(httpRes.GetResponseStream()).ReadToEnd();
                httpRes.Close();

                JsonValue txtJSON = JsonValue.Parse(responseValue);

                IRKeyGUID = (String)txtJSON["Key"];
                InventoryID = txtJSON["InventoryID"].ToString();
                SaveImages();
                return true;
            }
            catch (Exception exc)
            {
                bool gotologin = false;
                sMessage = CommonFunctions.GetErrorMessage(exc, ref gotologin);
                return false;
            }
            finally
            {
                if (AllImagesUploaded && SaveImageResponseCount == (CurrentImageUploaded + 1))
                {
                    resetscreen(true);
                }
            }
        }
        /// <summary>
        /// Reads the body and closes the response. It returns true even when reading fails, so the
        /// loop carries on and the error waits in sMessage for resetscreen.
        /// </summary>
        public bool ProcessImageSaveResponse(HttpWebResponse httpRes)
        {
            SaveImageResponseCount++;
            try
            {
                var responseValue = new StreamReader(httpRes.GetResponseStream()).ReadToEnd();
                httpRes.Close();
                return true;
            }
            catch (Exception exc)
            {
                bool gotologin = false;
                sMessage = CommonFunctions.GetErrorMessage(exc, ref gotologin);
                return true;
            }
            finally
            {
                if (AllImagesUploaded && SaveImageResponseCount == (CurrentImageUploaded + 1))
                {
                    resetscreen(true);
                }
            }
        }
        /// <summary>
        /// Posts the same image JSON as AsyncSaveImageIONAPI to the Image endpoint over
        /// HttpWebRequest, checking the session before counting the reply.
        /// </summary>
        private async Task<bool> AsyncSaveImage(string base64EncodedImage)
        {
            try
            {
                HttpWebRequest oPELDEVIOReq = Dorveren.PropMgmt.QuickTask.Shared.XPlatCommon.PELDEVIOWebRequest(
                    "POST", "Image", "", "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(this));

                using (var streamWriter = new StreamWriter(oPELDEVIOReq.GetRequestStream()))
                {
                    string strContent = "{\"Base64EncodedImage\":\"" + base64EncodedImage + "\",\"EntityType\":\"EFIN\",\"DocumentMode\":\"InventoryReceipt\",\"KeyGUID\":\"" + IRKeyGUID + "\",\"Desc\":\"InvRcptImage_" + (CurrentImageUploaded + 1).ToString() + "\"}";

                    streamWriter.Write(strContent);
                    streamWriter.Close();
                }

                HttpWebResponse webResponse = (HttpWebResponse)await oPELDEVIOReq.GetResponseAsync();

                if (CommonFunctions.SessionIsNotValid(webResponse))
                {
                    Dialog d = CommonFunctions.ShowMessage("Invalid session.", this, false);
                    d.DismissEvent += (sender, e) =>
                    {
                        CommonFunctions.RedirectToLogin(this, "");
                    };
                    return false;
                }
                else
                {
                    return ProcessImageSaveResponse(webResponse);
                }
            }
            catch (Exception exc)
            {
                bool gotologin = false;
                sMessage = CommonFunctions.GetErrorMessage(exc, ref gotologin);
                return false;
            }
        }
    }
}

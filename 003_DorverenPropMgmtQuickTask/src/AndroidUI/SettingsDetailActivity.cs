/*
 * Screen for adding or editing a tenant connection profile: a profile name plus a set of
 * connection settings. Values reach CurrentProfileSetting and CurrentQTProfileData in two ways:
 * the TextChanged handlers copy each typed value into them, and a scanned QR code with JSON
 * settings replaces both. In edit mode, a stored profile is loaded by tenant id first.
 * SetupScreenControls writes the current objects back into the fields. On save, ValidateData
 * checks the required values, ResetQTProfileData rebuilds the stored record from the current
 * settings, and DataAccess.InsertData stores it before the profile list is shown again.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

using Dorveren.IPM.QuickTask.DataAccess;
using Dorveren.PropMgmt.QuickTask.AndroidUI;
using Dorveren.PropMgmt.QuickTask.Model;
using Dorveren.PropMgmt.QuickTask.Shared;
using Newtonsoft.Json;
using ZXing.Mobile;
using ZXing.Net.Mobile.Android;


namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
   [Activity(Label = "", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class SettingsDetailActivity : QuickTaskBaseActivity
    {
        /// <summary>
        /// Set to a new object by the first text edit, or replaced by a scan or a load; each
        /// handler writes one of its fields.
        /// </summary>
        public ProfileSetting CurrentProfileSetting;
        /// <summary>
        /// Holds the profile name and, once saved, the tenant id and the settings serialized as
        /// JSON; ResetQTProfileData replaces it before it is stored.
        /// </summary>
        public QTProfileData CurrentQTProfileData;

        /// <summary>
        /// Error text from a failed edit-mode setup; resetscreen shows it again whenever it is not
        /// empty.
        /// </summary>
        string sMessage = "";
        private ProgressDialog pb;
        private LinearLayout llBusyView;
        private LinearLayout tcscreen;

        public CurrInvReceiptDetails CurrentData = new CurrInvReceiptDetails();
        public List<ReceiptWHItem> WHItemsData = new List<ReceiptWHItem>();
        InvReceipts IRSvc = new InvReceipts();

        List<ProfileSetting> TenantProfileSettings = new List<ProfileSetting>();

        /// <summary>
        /// "A" for add, "E" for edit; it comes from the launching intent and controls the title and
        /// whether the scan menu item is shown.
        /// </summary>
        string AddEditView = "A";
        string IRKeyGUID = "";
        string InventoryID = "";

        IMenuItem mnucamera;

        MobileBarcodeScanner scanner;
        
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.SettingsDetail_screen);
            Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);
            InitializeScreen();
            SetupScreenControlBindings();
            this.ActionBar.SetIcon(Android.Resource.Color.Transparent);
        }

        /// <summary>
        /// The permissions check runs on every resume, so permission can still be requested after
        /// it was denied earlier or withdrawn in system settings.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            if (PermissionsHandler.NeedsPermissionRequest(this))
            {
                PermissionsHandler.RequestPermissionsAsync(this);
            }
        }

        /// <summary>
        /// OnCreateOptionsMenu reads AddEditView, which InitializeScreen set during OnCreate, so
        /// the scan item appears only on the Add screen and carries the camera icon.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);
            menu.FindItem(Resource.Id.menu_release).SetVisible(this.AddEditView == "A");
            mnucamera = menu.FindItem(Resource.Id.menu_release).SetIcon(Resource.Drawable.menu_icon_android_camera);
            return true;
        }

        /// <summary>
        /// Every setting field has its own handler, so the model follows the screen keystroke by
        /// keystroke and nothing is read from the views at save time.
        /// </summary>
        private void SetupScreenControlBindings()
        {
            EditText txtprofilename = FindViewById<EditText>(Resource.Id.txtprofilename);
            txtprofilename.TextChanged += ProfileNameChanged;

            //Auth Related EditText Controls
            EditText txtci = FindViewById<EditText>(Resource.Id.txtci);
            txtci.TextChanged += Txtci_TextChanged;

            EditText txtcs = FindViewById<EditText>(Resource.Id.txtcs);
            txtcs.TextChanged += Txtcs_TextChanged;

            EditText txtiu = FindViewById<EditText>(Resource.Id.txtiu);
            txtiu.TextChanged += Txtiu_TextChanged;

            EditText txtpu = FindViewById<EditText>(Resource.Id.txtpu);
            txtpu.TextChanged += Txtpu_TextChanged;

            EditText txtoa = FindViewById<EditText>(Resource.Id.txtoa);
            txtoa.TextChanged += Txtoa_TextChanged;

            EditText txtot = FindViewById<EditText>(Resource.Id.txtot);
            txtot.TextChanged += Txtot_TextChanged;

            EditText txtor = FindViewById<EditText>(Resource.Id.txtor);
            txtor.TextChanged += Txtor_TextChanged;

            EditText txtti = FindViewById<EditText>(Resource.Id.txtti);
            txtti.TextChanged += Txtti_TextChanged;

            EditText txtru = FindViewById<EditText>(Resource.Id.txtru);
            txtru.TextChanged += Txtru_TextChanged;

            EditText txtev = FindViewById<EditText>(Resource.Id.txtev);
            txtev.TextChanged += Txtev_TextChanged;

            Button btnsave = FindViewById<Button>(Resource.Id.btnsave);
            btnsave.Click += SaveTenantProfileConfiguration;
        }

        /// <summary>
        /// Each setting handler creates CurrentProfileSetting on first use, because on the Add
        /// screen nothing exists until the user types. This one fills ev, which ValidateData does
        /// not require.
        /// </summary>
        private void Txtev_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            if (CurrentProfileSetting == null) CurrentProfileSetting = new ProfileSetting();
            CurrentProfileSetting.ev = ((EditText)sender).Text;
        }

        private void Txtru_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            if (CurrentProfileSetting == null) CurrentProfileSetting = new ProfileSetting();
            CurrentProfileSetting.ru = ((EditText)sender).Text;
        }

        private void Txtti_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            if (CurrentProfileSetting == null) CurrentProfileSetting = new ProfileSetting();
            CurrentProfileSetting.ti = ((EditText)sender).Text;
        }

        private void Txtor_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            if (CurrentProfileSetting == null) CurrentProfileSetting = new ProfileSetting();
            CurrentProfileSetting.or = ((EditText)sender).Text;
        }

        private void Txtot_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            if (CurrentProfileSetting == null) CurrentProfileSetting = new ProfileSetting();
            CurrentProfileSetting.ot = ((EditText)sender).Text;
        }

        private void Txtoa_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            if (CurrentProfileSetting == null) CurrentProfileSetting = new ProfileSetting();
            CurrentProfileSetting.oa = ((EditText)sender).Text;
        }

        private void Txtpu_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            if (CurrentProfileSetting == null) CurrentProfileSetting = new ProfileSetting();
            CurrentProfileSetting.pu = ((EditText)sender).Text;
        }

        private void Txtiu_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            if (CurrentProfileSetting == null) CurrentProfileSetting = new ProfileSetting();
            CurrentProfileSetting.iu = ((EditText)sender).Text;
        }

        private void Txtcs_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            if (CurrentProfileSetting == null) CurrentProfileSetting = new ProfileSetting();
            CurrentProfileSetting.cs = ((EditText)sender).Text;
        }

        private void Txtci_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            if (CurrentProfileSetting == null) CurrentProfileSetting = new ProfileSetting();
            CurrentProfileSetting.ci = ((EditText)sender).Text;
        }

        /// <summary>
        /// The profile name goes into CurrentQTProfileData, not into the settings, because it is
        /// stored beside the serialized settings and not inside them.
        /// </summary>
        void ProfileNameChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            if (CurrentQTProfileData == null) CurrentQTProfileData = new QTProfileData();
            CurrentQTProfileData.ProfileName = ((EditText)sender).Text;
        }

        /// <summary>
        /// The action bar item opens the QR scanner; on the Add screen this is the item made
        /// visible in OnCreateOptionsMenu.
        /// </summary>
        public override void QTRightItemClicked()
        {
            ScanQRCode();
        }

        void ScanQRCode(string dummy="")
        {
            MobileBarcodeScanner.Initialize(this.Application);
            scanner = new MobileBarcodeScanner();
            scanner.UseCustomOverlay = false;
            scanner.TopText = "Hold camera up to QR code to scan";
            scanner.BottomText = "QR code will scan automatically";

            // The continuous scan calls HandleScanResult for each result; that handler cancels the
            // scanner after the first result, so one scan fills the screen.
            scanner.ScanContinuously(MobileBarcodeScanningOptions.Default, HandleScanResult); 

        }

        /// <summary>
        /// Passing the result on to PermissionsHandler lets the request started in OnResume
        /// complete.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            PermissionsHandler.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        /// <summary>
        /// A null or empty scan result is passed on as an empty string. Deserializing that gives
        /// null, so the current profile and the fields are kept as they were.
        /// </summary>
        void HandleScanResult(ZXing.Result result)
        {
            string qrcoderesults = "";
            if (result != null && !string.IsNullOrEmpty(result.Text))
            {
                string msg = "Found QR Code: " + result.Text;
                qrcoderesults = result.Text;
            }

            // The scan callback may run off the UI thread. The processing sets view text and can
            // show a dialog, so it runs on the UI thread, and the scanner is cancelled only after
            // the result has been applied.
            RunOnUiThread(() =>
            {
                ProcessQRCodeDetails(qrcoderesults);
                scanner.Cancel();
            });
        }

        /// <summary>
        /// Text that is not valid JSON, or does not fit ProfileSetting, makes Newtonsoft throw; the
        /// catch reports it, and the current profile and fields stay unchanged.
        /// </summary>
        private void ProcessQRCodeDetails(string qrcodedata)
        {
            try
            {
                var scannedProfileSetting = JsonConvert.DeserializeObject<ProfileSetting>(qrcodedata);
                if (scannedProfileSetting != null)
                {
                    // A scan replaces the whole profile. The tenant id is used as the default
                    // profile name, and the raw QR text is kept as the stored JSON until save
                    // rebuilds it.
                    CurrentProfileSetting = scannedProfileSetting;
                    CurrentQTProfileData = null;
                    CurrentQTProfileData = new QTProfileData();
                    CurrentQTProfileData.TenantID = CurrentProfileSetting.ti;
                    CurrentQTProfileData.AuthJSONData = qrcodedata;
                    CurrentQTProfileData.ProfileName = CurrentProfileSetting.ti;
                    SetupData(true);
                }
            } catch (Exception ex)
            {
                Console.Write(ex.Message);
                CommonFunctions.ShowMessage("The QR code does not hold a tenant connection profile.\n\n" + ex.Message, this);
            }

        }

        /// <summary>
        /// The busy view is shown first and hidden again on every path. In add mode that happens at
        /// once; in edit mode SetupScreenForEditMode hides it in both its success and its failure
        /// branch.
        /// </summary>
        private void InitializeScreen()
        {
            llBusyView = null;
            llBusyView = FindViewById(Resource.Id.llBusyView) as LinearLayout;
            tcscreen = FindViewById<LinearLayout>(Resource.Id.tcscreen);
            llBusyView.Visibility = ViewStates.Visible;
            AddEditView = Intent.GetStringExtra("AddEditView");
            string tenantid = Intent.GetStringExtra("tenantid");
            // A missing extra falls back to add mode. In edit mode a missing tenant id is passed
            // on as "".
            if (AddEditView == null) AddEditView = "A";
            CommonFunctions.CustomizeActionBar(this, "Add Profile");
            if (AddEditView == "E")
            {
                CommonFunctions.CustomizeActionBar(this, "Edit Profile");
                SetupScreenForEditMode(tenantid??"");
            }
            else
            {
                SetupScreenForAdd();
                tcscreen.Visibility = ViewStates.Visible;
                llBusyView.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Lookup or deserialize failures are written to the console here and not rethrown. If
        /// nothing is found, both current objects keep their earlier values.
        /// </summary>
        private void LoadData(string tenantID)
        {
            try
            {
                var qtprofiledata = Dorveren.IPM.QuickTask.DataAccess.DataAccess.Get(tenantID);
                if (qtprofiledata!=null)
                {
                    CurrentQTProfileData = qtprofiledata;
                    CurrentProfileSetting = null;
                    CurrentProfileSetting = JsonConvert.DeserializeObject<ProfileSetting>(qtprofiledata.AuthJSONData);
                    // The tenant id used for the lookup overrides any ti held in the stored JSON,
                    // so the settings always match the key they were loaded under.
                    CurrentProfileSetting.ti = tenantID;
                }
            } catch (Exception ex)
            {
                Console.Write(ex.Message);
            }
        }

        private void SetupScreenForAdd()
        {
            SetupData();
        }

        private void SetupData(bool bDataAvailable=false)
        {
            SetupScreenControls(bDataAvailable);
        }

        /// <summary>
        /// gotologin is filled by GetErrorMessage through ref and read only when the dialog is
        /// dismissed, so the redirect to login waits until the user closes the message.
        /// </summary>
        private void SetupScreenForEditMode(string tenantID)
        {
            bool gotologin;
            try
            {
                LoadData(tenantID);
                // SetupData(true) reads CurrentQTProfileData.ProfileName. If LoadData found no
                // profile, that field is still null, the read throws, and the catch below shows
                // the error.
                SetupData(true);
                tcscreen.Visibility = ViewStates.Visible;
                llBusyView.Visibility = ViewStates.Gone;
            }
            catch (Exception ex)
            {
                llBusyView.Visibility = ViewStates.Gone;
                gotologin = false;
                sMessage = CommonFunctions.GetErrorMessage(ex, ref gotologin);
                AlertDialog infoDialog = CommonFunctions.ShowMessage(sMessage, this);
                infoDialog.DismissEvent += (sender, e) =>
                {
                    if (gotologin)
                        CommonFunctions.RedirectToLogin(this);
                };
            }
        }


        /// <summary>
        /// Only called with true when both current objects are set: after a successful load or
        /// scan. With false, as in add mode, the fields stay as the layout defines them.
        /// </summary>
        private void SetupScreenControls(bool bDataAvailable = false)
        {
            if (bDataAvailable)
            {
                CommonFunctions.SetFieldValue(this, Resource.Id.txtprofilename, CurrentQTProfileData.ProfileName, "textview");
                CommonFunctions.SetFieldValue(this, Resource.Id.txtci, CurrentProfileSetting.ci, "textview");
                CommonFunctions.SetFieldValue(this, Resource.Id.txtcs, CurrentProfileSetting.cs, "textview");
                CommonFunctions.SetFieldValue(this, Resource.Id.txtiu, CurrentProfileSetting.iu, "textview");
                CommonFunctions.SetFieldValue(this, Resource.Id.txtpu, CurrentProfileSetting.pu, "textview");
                CommonFunctions.SetFieldValue(this, Resource.Id.txtoa, CurrentProfileSetting.oa, "textview");
                CommonFunctions.SetFieldValue(this, Resource.Id.txtot, CurrentProfileSetting.ot, "textview");
                CommonFunctions.SetFieldValue(this, Resource.Id.txtru, CurrentProfileSetting.ru, "textview");
                CommonFunctions.SetFieldValue(this, Resource.Id.txtti, CurrentProfileSetting.ti, "textview");
                CommonFunctions.SetFieldValue(this, Resource.Id.txtev, CurrentProfileSetting.ev, "textview");
                CommonFunctions.SetFieldValue(this, Resource.Id.txtor, CurrentProfileSetting.or, "textview");
            }
        }

        private void SaveTenantProfileConfiguration(object sender, EventArgs e)
        {
            // Nothing is saved or changed unless validation passes. The order matters:
            // ResetQTProfileData dereferences both current objects, and validation guarantees both
            // exist.
            if (ValidateData())
            {
                ResetQTProfileData();
                DataAccess.InsertData(CurrentQTProfileData);
                GoBackToTenantProfilesList();
            }
        }

        /// <summary>
        /// A new record is built instead of updating the current one. The stored JSON therefore
        /// reflects the edited settings, including any field changed after a scan, not the raw QR
        /// text. The tenant id is taken from the settings, not from the old record.
        /// </summary>
        private void ResetQTProfileData()
        {
            QTProfileData tempdata = new QTProfileData();
            tempdata.ProfileName = CurrentQTProfileData.ProfileName;
            tempdata.TenantID = CurrentProfileSetting.ti;
            tempdata.AuthJSONData = Newtonsoft.Json.JsonConvert.SerializeObject(CurrentProfileSetting);
            CurrentQTProfileData = tempdata;
        }

        private void InitFieldsForAdd()
        {
        }

        /// <summary>
        /// Checks run in display order, and only the first empty value is reported; for example, a
        /// profile with a name but no Client ID gets only the Client ID message. A null object
        /// counts as empty through the ?. and ?? chain. The ev and or settings are optional.
        /// </summary>
        private bool ValidateData()
        {
            string sMsg = "";
            if (sMsg == "")
            {
                if ((CurrentQTProfileData?.ProfileName??"") == "")
                    sMsg = "Profile name is required. Please specify a valid value.";
                else if ((CurrentProfileSetting?.ci??"") == "")
                    sMsg = "Client ID is required. Please specify a valid value.";
                else if ((CurrentProfileSetting?.cs??"") == "")
                    sMsg = "Client Secret is required. Please specify a valid value.";
                else if ((CurrentProfileSetting?.iu??"") == "")
                    sMsg = "ION API Host Address is required. Please specify a valid value.";
                else if ((CurrentProfileSetting?.pu??"") == "")
                    sMsg = "Security Authorization Server Address is required. Please specify a valid value.";
                else if ((CurrentProfileSetting?.oa??"") == "")
                    sMsg = "Authorization Endpoint is required. Please specify a valid value.";
                else if ((CurrentProfileSetting?.ot??"") == "")
                    sMsg = "Token Endpoint is required. Please specify a valid value.";
                else if ((CurrentProfileSetting?.ti??"") == "")
                    sMsg = "Tenant ID is required. Please specify a valid value.";
                else if ((CurrentProfileSetting?.ru??"") == "")
                    sMsg = "Redirect URL is required. Please specify a valid value.";
            }
            if (sMsg != "")
            {
                AlertDialog infoDialog = CommonFunctions.ShowMessage(sMsg, this);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Dismisses the progress dialog if one was created and repeats any pending error message
        /// before optionally returning to the profile list.
        /// </summary>
        public void resetscreen(bool goback = false)
        {
            if (pb != null)
                pb.Dismiss();
            if (sMessage != "")
                CommonFunctions.ShowMessage(sMessage, this);
            if (goback)
            {
                GoBackToTenantProfilesList();
            }
        }

        private void GoBackToTenantProfilesList()
        {
            Intent intent = new Intent(this, typeof(SettingsList));
            // ClearTop returns to an existing SettingsList in the back stack and finishes the
            // activities above it, this screen included, instead of stacking a second list.
            intent.AddFlags(ActivityFlags.ClearTop);
            this.StartActivity(intent);
        }

    }
}

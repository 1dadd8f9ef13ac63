/*
 * Runs one work-order form. It opens empty for a new order, or, when the intent asks for an edit,
 * loads the order by its header GUID over one of two transports chosen by
 * CommonFunctions.UseMingle. Text edits and lookup results are written into the shared CurrentData
 * object. The lookup and additional-task screens are started for a result and routed back through
 * OnActivityResult by request code. Saving validates CurrentData, posts a hand-built JSON body,
 * reads the returned key and number, then uploads the picked photos one by one against that key.
 * When the last image response arrives, or when there are no images, the progress dialog closes
 * and the activity returns to the work-order list.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Util;
using System.Collections.Generic;
using Android.Net.Wifi;
using System.Net;
using System.IO;
using System.Json;
using Newtonsoft.Json;
using System.Threading.Tasks;
using Java.Lang;
using Dorveren.PropMgmt.QuickTask.Shared;
using Dorveren.PropMgmt.QuickTask.Model;
using System.Runtime.Serialization.Json;
using Exception = System.Exception;
using ProgressDialog = Android.App.ProgressDialog;
using static Dorveren.PropMgmt.QuickTask.Shared.XPlatCommon;
using Dialog = Android.App.Dialog;
using Java.IO;
using Environment = Android.OS.Environment;
using Uri = Android.Net.Uri;
using MediaStore = Android.Provider.MediaStore;
using Bitmap = Android.Graphics.Bitmap;
using Android.Graphics;
using Point = Android.Graphics.Point;
using Android.Provider;
using Android.Database;
using Java.Net;
using Android.Runtime;

namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
    /// <summary>
    /// Because the activity handles orientation and screen-size changes itself, Android does not
    /// recreate it on rotation, so CurrentData, the picked image paths and the added thumbnails
    /// survive turning the device.
    /// </summary>
    [Activity(Label = "", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class WorkOrderActivity : QuickTaskBaseActivity
    {
        /// <summary>
        /// Request codes passed to StartActivityForResult; each value is distinct so
        /// OnActivityResult can tell which screen returned. Codes 1 to 5 and 9 to 12 are
        /// single-value lookups answered with id and value extras, 6 and 7 return a serialized
        /// task, and 8 is the photo picker.
        /// </summary>
        private const int PRIORITY_LOOKUP_REQUEST = 1;
        private const int TYPE_LOOKUP_REQUEST = 2;
        private const int ITEM_LOOKUP_REQUEST = 3;
        private const int PROBLEM_LOOKUP_REQUEST = 4;
        private const int RESIDENT_LOOKUP_REQUEST = 5;
        private const int ADDITIONALTASK_EDIT_REQUEST = 6;
        private const int ADDITIONALTASK_ADD_REQUEST = 7;
        private const int CAMERA_CAPTURE_IMAGE = 8;
        private const int ASSIGNEDTO_LOOKUP_REQUEST = 9;
        private const int LOCATION_LOOKUP_REQUEST = 10;
        private const int BUILDING_LOOKUP_REQUEST = 11;
        private const int UNIT_LOOKUP_REQUEST = 12;

        /// <summary>
        /// Progress dialog shared by the save and image-upload steps; SaveImages replaces it for
        /// the first image, and resetscreen dismisses whichever one is current.
        /// </summary>
        private ProgressDialog pb;
        /// <summary>
        /// Error text carried from the save, response and upload methods to resetscreen, which
        /// shows it only when non-empty; AsyncSaveWorkOrder and SetupScreenIONAPI clear it before
        /// they start.
        /// </summary>
        private string sMessage = "";
        /// <summary>
        /// Working copy of the whole order: intent extras seed it, the edit load replaces it, text
        /// handlers and lookup results update it, and SaveWO reads it to build the request body.
        /// </summary>
        public CurrWODetails CurrentData = new CurrWODetails();
        public List<WOAdditionalTask> AdditionalTasksData = new List<WOAdditionalTask>();
        /// <summary>
        /// "A" for a new order, "E" for an edit; InitializeScreen falls back to "A" when the intent
        /// has no such extra, and SaveWO picks the add or edit request from it.
        /// </summary>
        private string AddEditView = "A";
        /// <summary>
        /// Key returned by the save response; image uploads are sent against it, and SaveImages
        /// starts no step while it is empty.
        /// </summary>
        private string WOKeyGUID = "";
        /// <summary>
        /// Number returned by the save response, stored next to the key.
        /// </summary>
        private string WONumber = "";
        private LinearLayout llBusyView;
        /// <summary>
        /// Name of the screen that opened this one, such as "manage:location". It decides which
        /// location rows show, which fields ValidateData requires and which extras go back to the
        /// list.
        /// </summary>
        private string CalledFrom = "";
        private LinearLayout woscreen;
        private IMenuItem mnucamera;
        /// <summary>
        /// Paths of picked or taken photos, in the order added; QTRightItemClicked stops adding at
        /// five, and SaveImages uploads them by index.
        /// </summary>
        private List<string> WorkOrderImagePaths;
        /// <summary>
        /// Index of the image whose upload is in progress; SaveImages starts its loop from it, and
        /// the response handlers compare their count with it plus one.
        /// </summary>
        private int CurrentImageUploaded;
        /// <summary>
        /// Set once the last image's upload has started; only then may a response handler end the
        /// screen.
        /// </summary>
        private bool AllImagesUploaded;

        /// <summary>
        /// Points App._dir at a Quicktask folder under the shared public Pictures directory and
        /// creates it with any missing parents; DisplayImageChooser places camera output files
        /// there.
        /// </summary>
        void CreateDirectoryForPictures()
        {
            App._dir = new Java.IO.File(
                Environment.GetExternalStoragePublicDirectory(
                    Environment.DirectoryPictures), "Quicktask");
            if (!App._dir.Exists())
            {
                App._dir.Mkdirs();
            }
        }

        /// <summary>
        /// The layout must be set before InitializeScreen looks up its views, and the photo folder
        /// is created here so it exists before the camera menu can be used.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.WorkOrder);
            InitializeScreen();
            CreateDirectoryForPictures();

            // A transparent color resource used as the icon leaves no visible logo in the action
            // bar.
            ActionBar.SetIcon(Android.Resource.Color.Transparent);
        }

        /// <summary>
        /// Shows the shared right-hand menu item as the camera button; taps on it arrive in
        /// QTRightItemClicked.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);
            menu.FindItem(Resource.Id.quicktasknavmenu_right).SetVisible(true);
            mnucamera = menu.FindItem(Resource.Id.quicktasknavmenu_right).SetIcon(Resource.Drawable.camera_icon);
            mnucamera.SetTitle("Camera/Photo Library");
            return true;
        }

        private void DisplayImageChooser()
        {
            // The camera intent gets a fresh output file in App._dir, named myPhoto_ plus a new
            // GUID. App._file keeps that file so OnActivityResult can find the photo when the
            // camera returns no data.
            var intent = new Intent(MediaStore.ActionImageCapture);
            App._file = new Java.IO.File(App._dir, string.Format("myPhoto_{0}.jpg", System.Guid.NewGuid()));
            intent.PutExtra(MediaStore.ExtraOutput, Android.Net.Uri.FromFile(App._file));

            // The gallery pick is the chooser's main entry and the camera is added as an extra
            // initial intent, so one dialog offers both sources.
            var gIntent = new Intent(Intent.ActionPick, Android.Provider.MediaStore.Images.Media.ExternalContentUri);
            gIntent.SetType("image/");

            var chooserIntent = Intent.CreateChooser(gIntent, "Select Work Order photo source");
            chooserIntent.PutExtra(Intent.ExtraInitialIntents, new Intent[] { intent });

            // The chooser is started only when some activity can handle the camera intent; when
            // none can, the tap opens nothing.
            var resolveInfos = PackageManager.QueryIntentActivities(intent, Android.Content.PM.PackageInfoFlags.MatchDefaultOnly);
            if (resolveInfos != null && resolveInfos.Count > 0)
            {
                StartActivityForResult(chooserIntent, CAMERA_CAPTURE_IMAGE);
            }
        }

        /// <summary>
        /// Limits photos to five per save. With a null list or fewer than five paths the chooser
        /// opens, so four paths open it and five show the maximum message.
        /// </summary>
        public override void QTRightItemClicked()
        {
            if (WorkOrderImagePaths != null)
            {
                if (WorkOrderImagePaths.Count < 5)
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

        private void InitializeScreen()
        {
            llBusyView = null;
            llBusyView = FindViewById(Resource.Id.busy_indicator) as LinearLayout;
            woscreen = FindViewById<LinearLayout>(Resource.Id.woscreen);

            // The busy indicator is shown first and stays up until the edit load ends or, in add
            // mode, the form is shown below.
            llBusyView.Visibility = ViewStates.Visible;

            AddEditView = Intent.GetStringExtra("AddEditView");
            if (AddEditView == null)
            {
                AddEditView = "A";
            }

            // Context ids from the caller seed CurrentData; in add mode they are the only location
            // values until a lookup changes them.
            CurrentData.PropertyId = Intent.GetStringExtra("PID");
            CurrentData.BldgId = Intent.GetStringExtra("BID");
            CurrentData.UnitId = Intent.GetStringExtra("UID");
            CurrentData.LocationGUID = Intent.GetStringExtra("LocationGUID");
            CurrentData.LocationDesc = Intent.GetStringExtra("LocationDesc");

            CalledFrom = Intent.GetStringExtra("CalledFrom");

            // Controls are wired before the edit load starts, so the text and click handlers are
            // in place when the response fills the fields.
            SetupScreenControls();

            CommonFunctions.CustomizeActionBar(this, "Work order");
            
            // In edit mode the order is loaded by its header GUID over one of two transports. Both
            // hide the busy view when they finish, and the form is made visible only once a
            // response has been read.
            if (AddEditView == "E")
            {
                CurrentData.KeyGUID = Intent.GetStringExtra("WOHeaderGUID");
                if (CommonFunctions.UseMingle(this))
                {
                    SetupScreenIONAPI();
                }
                else
                {
                    SetupScreen();
                }
            }
            else
            {
                // Add mode needs no server call, so the form is shown at once and the title field
                // takes focus.
                woscreen.Visibility = ViewStates.Visible;
                llBusyView.Visibility = ViewStates.Gone;
                FindViewById(Resource.Id.wotitle).RequestFocus();
                
                // Replaces the plain title set above, so a new order shows "Work Order (*New*)".
                CommonFunctions.CustomizeActionBar(this, "Work Order (*New*)");
            }

            // Runs after the load has started, so hiding the rows does not wait for the server;
            // the manage:location branch writes the passed-in location description into its row.
            SetupLocationInformation();
        }

        /// <summary>
        /// Chooses which location rows show from CalledFrom. manage:property keeps every row.
        /// manage:building hides location, building and unit. manage:location hides building, unit
        /// and resident. Any other value, null included, hides location, building and unit and
        /// marks the resident label as required, matching ValidateData, which requires a resident
        /// outside the manage screens.
        /// </summary>
        private void SetupLocationInformation()
        {
            switch (CalledFrom)
            {
                case "manage:property":
                    break;
                case "manage:building":
                    FindViewById<LinearLayout>(Resource.Id.llLocation).Visibility = ViewStates.Gone;
                    FindViewById<View>(Resource.Id.LocationDivider).Visibility = ViewStates.Gone;
                    FindViewById<LinearLayout>(Resource.Id.llBuilding).Visibility = ViewStates.Gone;
                    FindViewById<View>(Resource.Id.BuildingDivider).Visibility = ViewStates.Gone;
                    FindViewById<LinearLayout>(Resource.Id.llUnit).Visibility = ViewStates.Gone;
                    FindViewById<View>(Resource.Id.UnitDivider).Visibility = ViewStates.Gone;
                    break;
                case "manage:location":
                    FindViewById<LinearLayout>(Resource.Id.llBuilding).Visibility = ViewStates.Gone;
                    FindViewById<View>(Resource.Id.BuildingDivider).Visibility = ViewStates.Gone;
                    FindViewById<LinearLayout>(Resource.Id.llUnit).Visibility = ViewStates.Gone;
                    FindViewById<View>(Resource.Id.UnitDivider).Visibility = ViewStates.Gone;
                    FindViewById<LinearLayout>(Resource.Id.llWOResident).Visibility = ViewStates.Gone;
                    FindViewById<View>(Resource.Id.WOResidentDivider).Visibility = ViewStates.Gone;

                    CommonFunctions.SetFieldValue(this, Resource.Id.wolocation, CurrentData.LocationDesc, "textview");
                    break;
                default:
                    FindViewById<QTTextView>(Resource.Id.txtwoheader_resident).SetText("*Resident:", TextView.BufferType.Normal);
                    FindViewById<LinearLayout>(Resource.Id.llLocation).Visibility = ViewStates.Gone;
                    FindViewById<View>(Resource.Id.LocationDivider).Visibility = ViewStates.Gone;
                    FindViewById<LinearLayout>(Resource.Id.llBuilding).Visibility = ViewStates.Gone;
                    FindViewById<View>(Resource.Id.BuildingDivider).Visibility = ViewStates.Gone;
                    FindViewById<LinearLayout>(Resource.Id.llUnit).Visibility = ViewStates.Gone;
                    FindViewById<View>(Resource.Id.UnitDivider).Visibility = ViewStates.Gone;
                    break;
            }
        }

        /// <summary>
        /// Handles the body returned by GetAuthorizedData for the edit load. The literal
        /// "unauthorized" sends the user to login once the message closes. Anything else is parsed
        /// as JSON, merged into CurrentData by WorkOrders.GetWODetails and copied into the form,
        /// after which the title bar shows the order number.
        /// </summary>
        private void HandleResponseIONAPI(string responsemessage)
        {
            switch (responsemessage)
            {
                case "unauthorized":
                    CommonFunctions.ShowMessage("Invalid session.", this, false).DismissEvent += (sender, e) =>
                    {
                        CommonFunctions.RedirectToLogin(this);
                    };
                    break;

                default:
                    try
                    {
                        JsonValue jsonString = null;
                        jsonString = JsonValue.Parse(responsemessage);
                        if (jsonString != null)
                        {
                            // CurrentData is passed in and replaced by the returned object; every
                            // later step reads the returned one.
                            CurrentData = new WorkOrders().GetWODetails(CurrentData, jsonString);

                            CommonFunctions.SetFieldValue(this, Resource.Id.wolocation, CurrentData.LocationDesc, "textview");
                            CommonFunctions.SetFieldValue(this, Resource.Id.wobldg, CurrentData.BldgId, "textview");
                            CommonFunctions.SetFieldValue(this, Resource.Id.wounit, CurrentData.UnitId, "textview");
                            CommonFunctions.SetFieldValue(this, Resource.Id.woresident, CurrentData.ResidentName, "textview");
                            CommonFunctions.SetFieldValue(this, Resource.Id.wotitle, CurrentData.WOTitle, "edittext");
                            CommonFunctions.SetFieldValue(this, Resource.Id.wocomment, CurrentData.WOComment, "edittext");
                            // Booleans go to SetFieldValue as "Y" or "N"; anything other than true
                            // gives "N".
                            CommonFunctions.SetFieldValue(this, Resource.Id.swpets, CurrentData.Pets == true ? "Y" : "N", "switch");
                            CommonFunctions.SetFieldValue(this, Resource.Id.swpermission, CurrentData.Permission == true ? "Y" : "N", "switch");
                            CommonFunctions.SetFieldValue(this, Resource.Id.wopriority, CurrentData.PriorityValue, "textview");
                            CommonFunctions.SetFieldValue(this, Resource.Id.wotasktitle, CurrentData.TaskTitle, "edittext");
                            CommonFunctions.SetFieldValue(this, Resource.Id.wotaskdesciption, CurrentData.TaskDesc, "edittext");
                            CommonFunctions.SetFieldValue(this, Resource.Id.wotaskcomment, CurrentData.TaskComment, "edittext");
                            CommonFunctions.SetFieldValue(this, Resource.Id.wotype, CurrentData.TypeValue, "textview");
                            CommonFunctions.SetFieldValue(this, Resource.Id.woitem, CurrentData.ItemValue, "textview");
                            CommonFunctions.SetFieldValue(this, Resource.Id.woproblem, CurrentData.ProblemValue, "textview");
                            CommonFunctions.SetFieldValue(this, Resource.Id.woassignedto, CurrentData.AssignedToValue, "textview");

                            // Rebinds the additional-task list to the tasks just loaded.
                            SetupAdditionalTasksListView();

                            CommonFunctions.CustomizeActionBar(this, "Work Order (" + CurrentData.WONumber + ")");
                        }
                        woscreen.Visibility = ViewStates.Visible;
                    }
                    catch (Exception ex)
                    {
                        // A parse or fill error hides the busy view before the message appears.
                        // GetErrorMessage sets gotologin, and login opens only after the message
                        // is dismissed.
                        bool gotologin = false;
                        if (llBusyView != null)
                        {
                            llBusyView.Visibility = ViewStates.Gone;
                        }
                        sMessage = CommonFunctions.GetErrorMessage(ex, ref gotologin);

                        CommonFunctions.ShowMessage(sMessage, this, false).DismissEvent += (sender, e) =>
                        {
                            if (gotologin == true)
                            {
                                CommonFunctions.RedirectToLogin(this);
                            }
                        };
                    }
                    break;
            }
        }

        /// <summary>
        /// Edit load over the cookie-based request built by PELDEVIOWebRequest. It GETs the WO
        /// resource with the key GUID as the query, checks the session, reads the whole body and
        /// fills the form the same way HandleResponseIONAPI does. As an async void method it
        /// handles its own exceptions: the catch hides the busy view and shows the message.
        /// </summary>
        private async void SetupScreen()
        {
            try
            {
                var res = (HttpWebResponse)await XPlatCommon.PELDEVIOWebRequest("GET", "WO", "WOKeyGUID=" + CurrentData.KeyGUID, "application/json", CommonFunctions.GetCookies(),CommonFunctions.AMSIURL(this)).GetResponseAsync();
                // On an invalid session the method returns before the body is read; login opens
                // once the message is dismissed.
                if (CommonFunctions.SessionIsNotValid(res))
                {
                    CommonFunctions.ShowMessage("Invalid session.", this, false).DismissEvent += (sender, e) =>
                    {
                        CommonFunctions.RedirectToLogin(this);
                    };
                    return;
                }
                // The response is closed right after its body has been read.
                string html = new StreamReader(res.GetResponseStream()).ReadToEnd();
                res.Close();

                JsonValue jsonString = null;
                jsonString = JsonValue.Parse(html);
                if (jsonString != null)
                {
                    CurrentData = new WorkOrders().GetWODetails(CurrentData, jsonString);

                    CommonFunctions.SetFieldValue(this, Resource.Id.wolocation, CurrentData.LocationDesc, "textview");
                    CommonFunctions.SetFieldValue(this, Resource.Id.wobldg, CurrentData.BldgId, "textview");
                    CommonFunctions.SetFieldValue(this, Resource.Id.wounit, CurrentData.UnitId, "textview");
                    CommonFunctions.SetFieldValue(this, Resource.Id.woresident, CurrentData.ResidentName, "textview");
                    CommonFunctions.SetFieldValue(this, Resource.Id.wotitle, CurrentData.WOTitle, "edittext");
                    CommonFunctions.SetFieldValue(this, Resource.Id.wocomment, CurrentData.WOComment, "edittext");
                    CommonFunctions.SetFieldValue(this, Resource.Id.swpets, CurrentData.Pets == true ? "Y" : "N", "switch");
                    CommonFunctions.SetFieldValue(this, Resource.Id.swpermission, CurrentData.Permission == true ? "Y" : "N", "switch");
                    CommonFunctions.SetFieldValue(this, Resource.Id.wopriority, CurrentData.PriorityValue, "textview");
                    CommonFunctions.SetFieldValue(this, Resource.Id.wotasktitle, CurrentData.TaskTitle, "edittext");
                    CommonFunctions.SetFieldValue(this, Resource.Id.wotaskdesciption, CurrentData.TaskDesc, "edittext");
                    CommonFunctions.SetFieldValue(this, Resource.Id.wotaskcomment, CurrentData.TaskComment, "edittext");
                    CommonFunctions.SetFieldValue(this, Resource.Id.wotype, CurrentData.TypeValue, "textview");
                    CommonFunctions.SetFieldValue(this, Resource.Id.woitem, CurrentData.ItemValue, "textview");
                    CommonFunctions.SetFieldValue(this, Resource.Id.woproblem, CurrentData.ProblemValue, "textview");
                    CommonFunctions.SetFieldValue(this, Resource.Id.woassignedto, CurrentData.AssignedToValue, "textview");
                    SetupAdditionalTasksListView();

                    CommonFunctions.CustomizeActionBar(this, "Work Order (" + CurrentData.WONumber + ")");
                }
                // The form and busy view switch only on success; on an exception control jumps to
                // the catch and the form stays hidden.
                woscreen.Visibility = ViewStates.Visible;
                llBusyView.Visibility = ViewStates.Gone;
            }
            catch (System.Exception ex)
            {
                llBusyView.Visibility = ViewStates.Gone;
                bool gotologin = false;
                CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(ex, ref gotologin), this, false).DismissEvent += (sender, e) =>
                {
                    if (gotologin == true)
                    {
                        CommonFunctions.RedirectToLogin(this);
                    }
                };
            }
        }

        /// <summary>
        /// Edit load over the authorized path: GetAuthorizedData fetches /WO with the key GUID, and
        /// HandleResponseIONAPI parses it and fills the form. A null result skips the fill, and the
        /// busy view is hidden on both the normal and the error path.
        /// </summary>
        private async void SetupScreenIONAPI()
        {
            sMessage = "";

            try
            {
                var result = await GetAuthorizedData("/WO?WOKeyGUID=" + CurrentData.KeyGUID);
                if (result != null)
                {
                    HandleResponseIONAPI(result);
                }
                llBusyView.Visibility = ViewStates.Gone;
            }
            catch (Exception ex)
            {
                llBusyView.Visibility = ViewStates.Gone;
                bool gotologin = false;
                sMessage = CommonFunctions.GetErrorMessage(ex, ref gotologin);
                CommonFunctions.ShowMessage(sMessage, this, false).DismissEvent += (sender, e) =>
                {
                    if (gotologin == true)
                    {
                        CommonFunctions.RedirectToLogin(this);
                    }
                };
            }
        }
        
        /// <summary>
        /// Kept as a named step for the loads; it only rebuilds the adapter.
        /// </summary>
        private void SetupAdditionalTasksListView()
        {
            CreateListViewAdapter();
        }  

        /// <summary>
        /// Binds CurrentData.AdditionalTasks to the task list and sizes the list so every row shows
        /// at once. Any exception is caught and ignored, which leaves the list as it was.
        /// </summary>
        private void CreateListViewAdapter()
        {
            try
            {
                var resTasksListView = FindViewById(Resource.Id.WOAssociatedTasksListViewItems) as ListView;
                LinearLayout.LayoutParams layoutParams = (LinearLayout.LayoutParams)resTasksListView.LayoutParameters;

                // AdditionalTasksData then refers to the same list object, so additions and
                // removals on CurrentData.AdditionalTasks are what the adapter shows after the
                // next rebuild.
                AdditionalTasksData = CurrentData.AdditionalTasks;

                if (AdditionalTasksData != null) 
                {
                    FindViewById<View>(Resource.Id.WOTaskDividerEnd).Visibility = ViewStates.Visible;
                    // Each row gets 43 dp, so three tasks give 129 dp, converted to pixels by
                    // DIPs_in_IntValue. An empty but non-null list gives height 0 while the end
                    // divider still shows.
                    int itemHeight = CommonFunctions.DIPs_in_IntValue(AdditionalTasksData.Count * 43, this);
                    layoutParams.Height = itemHeight;

                    resTasksListView.Adapter = new AdditionalTaskListAdapter(this, AdditionalTasksData);
                    // The handler is removed before it is added, so a rebuild leaves one handler and
                    // a tap runs AdditionalTaskEdit once.
                    resTasksListView.ItemClick -= AdditionalTaskEdit;
                    resTasksListView.ItemClick += AdditionalTaskEdit;
                    // Removing a task by long press is offered only when the web API version is 2
                    // or higher.
                    if (GlobalDataStorage.PeldevioWebAPIVersion >= 2)
                    {
                        RegisterForContextMenu(resTasksListView);
                    }
                }
                else
                {
                    FindViewById<View>(Resource.Id.WOTaskDividerEnd).Visibility = ViewStates.Gone;
                }
            }
            catch (System.Exception)
            {

            }
        }

        /// <summary>
        /// Inflates the remove-task menu only for the task list view, the one view registered for a
        /// context menu.
        /// </summary>
        public override void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
        {
            base.OnCreateContextMenu(menu, v, menuInfo);
            MenuInflater inflater = new MenuInflater(this);
            if (v.Id == Resource.Id.WOAssociatedTasksListViewItems)
            {
                inflater.Inflate(Resource.Menu.associatedtaskslist_context_menu, menu);
            }
        }

        public override bool OnContextItemSelected(IMenuItem item)
        {
            // AdapterContextMenuInfo gives the long-pressed row's position, which is the task's
            // index in CurrentData.AdditionalTasks because the adapter is built on that same list.
            AdapterView.AdapterContextMenuInfo info = item.MenuInfo.JavaCast<AdapterView.AdapterContextMenuInfo>();
            switch (item.ItemId)
            {
                case Resource.Id.menu_removetask:
                    //delete Task & Update task listview
                    CurrentData.AdditionalTasks.RemoveAt(info.Position);
                    // The removed task is no longer in CurrentData, so the next save body leaves
                    // it out; the rebuild also recomputes the list height.
                    CreateListViewAdapter();
                    return true;
                default:
                    return base.OnContextItemSelected(item);
            }
        }

        /// <summary>
        /// Opens the task screen for the tapped row. The task is serialized to JSON with
        /// DataContractJsonSerializer and passed as a string extra, with its row index, the order
        /// title (empty when null) and the property id. ADDITIONALTASK_EDIT_REQUEST brings the
        /// edited copy back to OnActivityResult.
        /// </summary>
        void AdditionalTaskEdit(object sender, AdapterView.ItemClickEventArgs e)
        {
            var activity = new Intent(this, typeof(AdditionalTaskActivity));
            WOAdditionalTask addtsk = CurrentData.AdditionalTasks[e.Position];

            var stream = new MemoryStream();
            var ser = new DataContractJsonSerializer(typeof(WOAdditionalTask));
            ser.WriteObject(stream, addtsk);
            // The stream is rewound after writing so the reader returns the JSON from its start.
            stream.Position = 0;
            StreamReader sr = new StreamReader(stream);
            string sAdditionalTasks = sr.ReadToEnd();

            activity.PutExtra("woadditionaltaskobject", sAdditionalTasks);
            activity.PutExtra("AddEditView", "edit");
            activity.PutExtra("currentttaskindex", e.Position);
            activity.PutExtra("workorderheader", CurrentData.WOTitle == null ? "" : CurrentData.WOTitle);
            activity.PutExtra("propertyid", CurrentData.PropertyId);
            activity.AddFlags(ActivityFlags.ClearTop);
            StartActivityForResult(activity, ADDITIONALTASK_EDIT_REQUEST);
        }

        /// <summary>
        /// Same hand-off as AdditionalTaskEdit, but for a blank task: null keys, empty texts,
        /// AddEdit "add" and mode "i", with index -1 to show that no existing row is meant.
        /// OnActivityResult appends the result.
        /// </summary>
        private void AddNewTask(object sender, EventArgs e)
        {
            var activity = new Intent(this, typeof(AdditionalTaskActivity));
            WOAdditionalTask addtsk = new WOAdditionalTask() { TypeKey = null, TypeValue = null, ItemKey = null, ItemValue = null, ProblemKey = null, ProblemValue = null, TaskComment = "", WOTaskKeyGUID = null, TaskDesc = "", TaskTitle = "", AddEdit = "add", mode = "i" };

            var stream = new MemoryStream();
            var ser = new DataContractJsonSerializer(typeof(WOAdditionalTask));
            ser.WriteObject(stream, addtsk);
            stream.Position = 0;
            StreamReader sr = new StreamReader(stream);
            string sAdditionalTasks = sr.ReadToEnd();

            activity.PutExtra("AddEditView", "add");
            activity.PutExtra("woadditionaltaskobject", sAdditionalTasks);
            activity.PutExtra("currentttaskindex", -1);
            activity.PutExtra("workorderheader", CurrentData.WOTitle == null ? "" : CurrentData.WOTitle);
            activity.PutExtra("propertyid", CurrentData.PropertyId);
            activity.AddFlags(ActivityFlags.ClearTop);
            StartActivityForResult(activity, ADDITIONALTASK_ADD_REQUEST);
        }

        /// <summary>
        /// Attaches one handler to each tappable row, each text field and the save button.
        /// InitializeScreen calls this once per activity instance, so each handler is attached
        /// once.
        /// </summary>
        private void SetupScreenControls()
        {
            View addtask = FindViewById<LinearLayout>(Resource.Id.associatedtasknew);
            addtask.SetBackgroundResource(Resource.Drawable.list_selector_style);
            addtask.Click += AddNewTask;

            View wopriority = FindViewById<LinearLayout>(Resource.Id.llPriority);
            wopriority.SetBackgroundResource(Resource.Drawable.list_selector_style);
            wopriority.Click += WorkOrderPriorityLookUp;

            View wotype = FindViewById<LinearLayout>(Resource.Id.llWOType);
            wotype.SetBackgroundResource(Resource.Drawable.list_selector_style);
            wotype.Click += WorkOrderTypeLookUp;

            View woitem = FindViewById<LinearLayout>(Resource.Id.llWOItem);
            woitem.SetBackgroundResource(Resource.Drawable.list_selector_style);
            woitem.Click += WorkOrderItemLookUp;

            View woproblem = FindViewById<LinearLayout>(Resource.Id.llWOProblem);
            woproblem.SetBackgroundResource(Resource.Drawable.list_selector_style);
            woproblem.Click += WorkOrderProblemLookUp;

            LinearLayout woassignedto = FindViewById<LinearLayout>(Resource.Id.llWOAssignedTo);
            woassignedto.SetBackgroundResource(Resource.Drawable.list_selector_style);
            woassignedto.Click += AssignedToLookUp;

            // Below web API version 2 the assigned-to row and its divider are hidden, so no
            // assignee can be picked here and CurrentData keeps whatever assignee it already held.
            if (GlobalDataStorage.PeldevioWebAPIVersion < 2)
            {
                woassignedto.Visibility = ViewStates.Gone;
                FindViewById<View>(Resource.Id.WOAssignedToDivider).Visibility = ViewStates.Gone;
            }


            View woresident = FindViewById<LinearLayout>(Resource.Id.llWOResident);
            woresident.SetBackgroundResource(Resource.Drawable.list_selector_style);
            woresident.Click += WorkOrderResidentLookUp;

            // On the location screen the caller fixes the location, so its row gets no click
            // handler.
            if (CalledFrom != "manage:location")
            {
                View wolocation = FindViewById<LinearLayout>(Resource.Id.llLocation);
                wolocation.SetBackgroundResource(Resource.Drawable.list_selector_style);
                wolocation.Click += LocationLookUp;
            }

            View wobldg = FindViewById<LinearLayout>(Resource.Id.llBuilding);
            wobldg.SetBackgroundResource(Resource.Drawable.list_selector_style);
            wobldg.Click += BuildingLookUp;

            View wounit = FindViewById<LinearLayout>(Resource.Id.llUnit);
            wounit.SetBackgroundResource(Resource.Drawable.list_selector_style);
            wounit.Click += UnitLookUp;

            EditText wotitle = FindViewById<EditText>(Resource.Id.wotitle);
            wotitle.TextChanged += WOTitleChanged;

            EditText wocomment = FindViewById<EditText>(Resource.Id.wocomment);
            wocomment.TextChanged += WOCommentChanged;

            EditText wotasktitle = FindViewById<EditText>(Resource.Id.wotasktitle);
            wotasktitle.TextChanged += WOTaskTitleChanged;

            EditText wotaskdescription = FindViewById<EditText>(Resource.Id.wotaskdesciption);
            wotaskdescription.TextChanged += WOTaskDescChanged;

            EditText wotaskcomment = FindViewById<EditText>(Resource.Id.wotaskcomment);
            wotaskcomment.TextChanged += WOTaskCommentChanged;

            Button bsave = FindViewById<Button>(Resource.Id.workordersave);
            bsave.Click += SaveWorkOrder;
        }

        /// <summary>
        /// The text handlers copy each edit straight into CurrentData, so ValidateData and SaveWO
        /// read the current text without touching the views.
        /// </summary>
        private void WOTaskCommentChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            CurrentData.TaskComment = ((EditText)sender).Text;
        }

        private void WOTaskDescChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            CurrentData.TaskDesc = ((EditText)sender).Text;
        }

        private void WOTaskTitleChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            CurrentData.TaskTitle = ((EditText)sender).Text;
        }

        private void WOCommentChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            CurrentData.WOComment = ((EditText)sender).Text;
        }

        private void WOTitleChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            CurrentData.WOTitle = ((EditText)sender).Text;
        }

        /// <summary>
        /// A failed validation shows its message and stops; otherwise the asynchronous save starts
        /// and this handler returns at once.
        /// </summary>
        private void SaveWorkOrder(object sender, EventArgs e)
        {
            if (ValidateData())
            {
                AsyncSaveWorkOrder("Work Order");
            } 
        }

        /// <summary>
        /// Returns true when the required fields are set. It checks them in order and reports only
        /// the first gap. Callers from the manage screens need a unit or a location, others need a
        /// resident; both then need title, type, item and problem keys. For example, on
        /// manage:building with neither unit nor location and no title, only the location/unit
        /// message appears.
        /// </summary>
        private bool ValidateData()
        {
            string sMsgIssue = "";
            //check required data

            if (CalledFrom.Contains("manage"))
            {
                if ((CurrentData.UnitId == null || CurrentData.UnitId == "") &&
                    (CurrentData.LocationGUID == null || CurrentData.LocationGUID == ""))
                {
                    sMsgIssue = "Please specify location/unit information.";
                }
                else if (CurrentData.WOTitle == null || CurrentData.WOTitle == "")
                {
                    sMsgIssue = "Please specify work order title.";
                }
                else if (CurrentData.TypeKey == null || CurrentData.TypeKey == "")
                {
                    sMsgIssue = "Please specify work order type.";
                }
                else if (CurrentData.ItemKey == null || CurrentData.ItemKey == "")
                {
                    sMsgIssue = "Please specify work order item.";
                }
                else if (CurrentData.ProblemKey == null || CurrentData.ProblemKey == "")
                {
                    sMsgIssue = "Please specify work order problem.";
                }
            }
            else
            {
                if (CurrentData.ResidentKey == null || CurrentData.ResidentKey == "")
                {
                    sMsgIssue = "Please specify resident.";
                }
                else if (CurrentData.WOTitle == null || CurrentData.WOTitle == "")
                {
                    sMsgIssue = "Please specify work order title.";
                }
                else if (CurrentData.TypeKey == null || CurrentData.TypeKey == "")
                {
                    sMsgIssue = "Please specify work order type.";
                }
                else if (CurrentData.ItemKey == null || CurrentData.ItemKey == "")
                {
                    sMsgIssue = "Please specify work order item.";
                }
                else if (CurrentData.ProblemKey == null || CurrentData.ProblemKey == "")
                {
                    sMsgIssue = "Please specify work order problem.";
                }
            }

            // An empty sMsgIssue means every check passed.
            if (sMsgIssue != "")
            {
                CommonFunctions.ShowMessage(sMsgIssue, this, false);
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Shows a modal spinner that cannot be cancelled, then awaits SaveWO. A true result means
        /// the image step has taken over, and that step, not this method, closes the dialog and
        /// leaves the screen.
        /// </summary>
        public async void AsyncSaveWorkOrder(string waitmessage)
        {
            pb = new ProgressDialog(this);
            pb.Indeterminate = true;
            pb.SetProgressStyle(ProgressDialogStyle.Spinner);
            pb.SetTitle("Saving " + waitmessage + " Data.");
            pb.SetMessage("Please wait...");
            pb.SetCanceledOnTouchOutside(false);
            pb.SetCancelable(false);
            pb.Show();

            // A false result means the save did not get as far as the image step, so the dialog is
            // closed and any message shown here. The message of an earlier failed save is cleared
            // first, so it is not shown again after this one.
            sMessage = "";
            var res = await SaveWO();
            if (res == false)
            {
                resetscreen();
            }
        }

        /// <summary>
        /// Ends a save attempt: dismisses the current dialog, shows sMessage if it is set and, with
        /// goback true, opens the work-order list. After an invalid-session response sMessage is
        /// empty, so only the dialog is closed here.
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
            }
            if (goback == true)
            {
                GoBackToWorkOrdersList();
            }
        }

        /// <summary>
        /// Save that uses only the cookie-based request; its body and response handling match the
        /// non-authorized branch of SaveWO.
        /// </summary>
        public async Task<bool> SaveWO_OLD()
        {
            var resString = "";

            string sWOTitle = "";
            string sPropertyId = "";
            string sBldgId = "";
            string sUnitId = "";
            string sResiId = "0";
            string sLocationGUID = "";
            string sWOComment = "";
            string sPets = "";
            string sPermission = "";
            string sPriority = "";
            string sAssignedToGUID = "";
            string sAssignedToType = "";
            string sAssignedTo = "";
            string sSubmittedOn = "";

            sWOTitle = CurrentData.WOTitle.ToString();
            char[] delimiterChars = { '|' };
            sPropertyId = "";
            sBldgId = "";
            sUnitId = "";
            sResiId = "0";
            sLocationGUID = "";
            sWOComment = "";
            sPets = "";
            sPermission = "";
            sPriority = "L";
            sAssignedToGUID = "";
            sAssignedToType = "";
            sAssignedTo = "";

            if (CurrentData.LocationGUID == null)
            {
                sBldgId = CurrentData.BldgId;
                sUnitId = CurrentData.UnitId;
            }

            if (CurrentData.ResidentKey != null)
            {
                string[] words = CurrentData.ResidentKey.Split(delimiterChars);
                sPropertyId = words[0].ToString();
                sBldgId = words[1].ToString();
                sUnitId = words[2].ToString();
                sResiId = words[3].ToString();
            }
            else
            {
                sPropertyId = CurrentData.PropertyId;
            }

            if (CurrentData.AssignedToKey != null && CurrentData.AssignedToKey != "")
            {
                string[] words = CurrentData.AssignedToKey.Split(delimiterChars);
                sAssignedToGUID = words[0].ToString();
                sAssignedToType = words[1].ToString();
                sAssignedTo = CurrentData.AssignedToValue.ToString();
            }

            try
            {
                string sLocationGUIDC = "";
                string sTaskCommentC = "";
                string sTaskDescC = "";
                string sTaskTitleC = "";
                string sWOCommentC = "";
                string sPriorityC = "";

                if (CurrentData.LocationGUID != null)
                {
                    sLocationGUIDC = CurrentData.LocationGUID.ToString();
                }
                if (CurrentData.TaskComment != null)
                {
                    sTaskCommentC = CurrentData.TaskComment.ToString();
                }
                if (CurrentData.TaskDesc != null)
                {
                    sTaskDescC = CurrentData.TaskDesc.ToString();
                }
                if (CurrentData.TaskTitle != null)
                {
                    sTaskTitleC = CurrentData.TaskTitle.ToString();
                }
                if (CurrentData.WOComment != null)
                {
                    sWOCommentC = CurrentData.WOComment.ToString();
                }
                if (CurrentData.PriorityCode != null)
                {
                    sPriorityC = CurrentData.PriorityCode.ToString();
                }

                if (sTaskTitleC == "")
                {
                    sTaskTitleC = CurrentData.ProblemValue + " (" + CurrentData.TypeValue + "-" + CurrentData.ItemValue + ")";
                }

                CurrentData.Pets = FindViewById<Switch>(Resource.Id.swpets).Checked;
                sPets = CurrentData.Pets == true ? "Y" : "N";

                CurrentData.Permission = FindViewById<Switch>(Resource.Id.swpermission).Checked;
                sPermission = CurrentData.Permission == true ? "Y" : "N";

                HttpWebRequest req = null;

                string sAddEditView = "";

                switch (AddEditView)
                {
                    case "A":
                        sSubmittedOn = DateTime.Now.ToString();

                        sAddEditView = "\"SubmittedOn\":\"" + sSubmittedOn + "\",";

                        req = XPlatCommon.PELDEVIOWebRequest("POST", "WO", "AddEdit=add", "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(this));

                        break;

                    case "E":
                        sAddEditView = "\"DetailGUID\":\"" + CurrentData.DetailGUID.ToString() + "\",";
                        sAddEditView = sAddEditView + "\"KeyGUID\":\"" + CurrentData.KeyGUID.ToString() + "\",";

                        req = XPlatCommon.PELDEVIOWebRequest("POST", "WO", "AddEdit=edit", "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(this));

                        break;
                }


                using (var streamWriter = new StreamWriter(req.GetRequestStream()))
                {
                    string json = "{\"WOTitle\":" +
                        JsonConvert.ToString(sWOTitle.Substring(0, sWOTitle.Length > 50 ? 50 : sWOTitle.Length)) + "," +
                        "\"PropertyId\":\"" + sPropertyId + "\"," +
                        "\"BldgId\":\"" + sBldgId + "\"," +
                        "\"UnitId\":\"" + sUnitId + "\"," +
                        "\"ResiId\":\"" + sResiId + "\"," +
                        "\"LocationGUID\":\"" + sLocationGUIDC + "\"," +
                        "\"TypeGUID\":\"" + CurrentData.TypeKey.ToString() + "\"," +
                        "\"ItemGUID\":\"" + CurrentData.ItemKey.ToString() + "\"," +
                        "\"ProblemGUID\":\"" + CurrentData.ProblemKey.ToString() + "\"," +
                        "\"AssignedToGUID\":\"" + sAssignedToGUID + "\"," +
                        "\"AssignedToType\":\"" + sAssignedToType + "\"," +
                        "\"AssignedToValue\":\"" + sAssignedTo + "\"," +
                        "\"WOComment\":" +
                        JsonConvert.ToString(sWOCommentC.Substring(0, sWOCommentC.Length > 255 ? 255 : sWOCommentC.Length)) + "," +
                        "\"Pets\":\"" + sPets + "\"," +
                        "\"Permission\":\"" + sPermission + "\"," +
                        "\"Priority\":\"" + sPriorityC + "\"," +
                        sAddEditView +
                        "\"TaskTitle\":" +
                        JsonConvert.ToString(sTaskTitleC.Substring(0, sTaskTitleC.Length > 50 ? 50 : sTaskTitleC.Length)) + "," +
                        "\"TaskDesc\":" +
                        JsonConvert.ToString(sTaskDescC.Substring(0, sTaskDescC.Length > 255 ? 255 : sTaskDescC.Length)) + "," +
                        "\"TaskComment\":" +
                        JsonConvert.ToString(sTaskCommentC.Substring(0, sTaskCommentC.Length > 255 ? 255 : sTaskCommentC.Length));
                    if (CurrentData.AdditionalTasks != null)
                    {
                        for (int i = 1; i <= CurrentData.AdditionalTasks.Count; i++)
                        {
                            sAssignedToGUID = "";
                            sAssignedToType = "";
                            sAssignedTo = "";

                            if (CurrentData.AdditionalTasks[i - 1].AssignedToKey != null && CurrentData.AdditionalTasks[i - 1].AssignedToKey != "")
                            {
                                string[] words = CurrentData.AdditionalTasks[i - 1].AssignedToKey.Split(delimiterChars);
                                sAssignedToGUID = words[0].ToString();
                                sAssignedToType = words[1].ToString();
                                sAssignedTo = CurrentData.AdditionalTasks[i - 1].AssignedToValue.ToString();
                            }

                            sTaskCommentC = "";
                            sTaskDescC = "";
                            sTaskTitleC = "";

                            if (CurrentData.AdditionalTasks[i - 1].TaskComment != null)
                            {
                                sTaskCommentC = CurrentData.AdditionalTasks[i - 1].TaskComment.ToString();
                            }
                            if (CurrentData.AdditionalTasks[i - 1].TaskDesc != null)
                            {
                                sTaskDescC = CurrentData.AdditionalTasks[i - 1].TaskDesc.ToString();
                            }
                            if (CurrentData.AdditionalTasks[i - 1].TaskTitle != null)
                            {
                                sTaskTitleC = CurrentData.AdditionalTasks[i - 1].TaskTitle.ToString();
                            }

                            json = json + ",\"AdditionalTasks\":  [{";
                            if (CurrentData.AdditionalTasks[i - 1].WOTaskKeyGUID != null)
                            {
                                json = json + "\"DetailGUID\":\"" + CurrentData.AdditionalTasks[i - 1].WOTaskKeyGUID.ToString() + "\",";
                            }

                            json = json + "\"TypeGUID\":\"" + CurrentData.AdditionalTasks[i - 1].TypeKey.ToString() + "\"," +
                                "\"ItemGUID\":\"" + CurrentData.AdditionalTasks[i - 1].ItemKey.ToString() + "\"," +
                                "\"AssignedToGUID\":\"" + sAssignedToGUID + "\"," +
                                "\"AssignedToType\":\"" + sAssignedToType + "\"," +
                                "\"AssignedToValue\":\"" + sAssignedTo + "\"," +
                                "\"ProblemGUID\":\"" + CurrentData.AdditionalTasks[i - 1].ProblemKey.ToString() + "\",";
                            json = json + "\"TaskTitle\":" + JsonConvert.ToString(sTaskTitleC.Substring(0, sTaskTitleC.Length > 50 ? 50 : sTaskTitleC.Length)) + "," +
                                "\"TaskDesc\":" + JsonConvert.ToString(sTaskDescC.Substring(0, sTaskDescC.Length > 255 ? 255 : sTaskDescC.Length)) + "," +
                                "\"TaskComment\":" + JsonConvert.ToString(sTaskCommentC.Substring(0, sTaskCommentC.Length > 255 ? 255 : sTaskCommentC.Length));
                            json = json + "}]";
                        }
                    }
                    json = json + "}";

                    streamWriter.Write(json);
                    streamWriter.Close();
                }

                var res = (HttpWebResponse)await req.GetResponseAsync();
                if (CommonFunctions.SessionIsNotValid(res))
                {
                    CommonFunctions.ShowMessage("Invalid session.", this, false).DismissEvent += (sender, e) =>
                    {
                        CommonFunctions.RedirectToLogin(this);
                    };
                }
                else
                {
                    return ProcessResponse(res);
                }
            }
            catch (Exception ex)
            {
                bool gotologin = false;
                sMessage = CommonFunctions.GetErrorMessage(ex, ref gotologin);
            }
            return false;
        }

        /// <summary>
        /// Builds the save request body from CurrentData and sends it over either transport. It
        /// returns true only when a response was parsed and the image step started. An invalid
        /// session, a null authorized result or any exception returns false, with an exception's
        /// text left in sMessage for resetscreen.
        /// </summary>
        public async Task<bool> SaveWO()
        {
            string resString = "";
            
            string sWOTitle = "";
            string sPropertyId = "";
            string sBldgId = "";
            string sUnitId = "";
            string sResiId = "0";
            string sLocationGUID = "";
            string sWOComment = "";
            string sPets = "";
            string sPermission = "";
            string sPriority = "";
            string sAssignedToGUID = "";
            string sAssignedToType = "";
            string sAssignedToValue = "";
            string sSubmittedOn = "";

            // The title is set at this point because ValidateData requires it before any save.
            sWOTitle = CurrentData.WOTitle.ToString();
            char[] delimiterChars = { '|' };
            sPropertyId = "";
            sBldgId = "";
            sUnitId = "";
            sResiId = "0";
            sLocationGUID = "";
            sWOComment = "";
            sPets = "";
            sPermission = "";
            sPriority = "L";
            sAssignedToGUID = "";
            sAssignedToType = "";
            sAssignedToValue = "";

            // Building and unit are sent only when no location is chosen; the lookup handlers keep
            // a location and a building/unit pair from being set together.
            if (CurrentData.LocationGUID == null)
            {
                sBldgId = CurrentData.BldgId;
                sUnitId = CurrentData.UnitId;
            }

            // A resident key holds four '|'-separated parts (property, building, unit, resident
            // id) that override the values above; "P1|B2|U3|7" gives property P1, building B2,
            // unit U3 and resident 7. With no resident, the property comes from CurrentData and
            // the resident id stays "0".
            if (CurrentData.ResidentKey != null)
            {
                string[] words = CurrentData.ResidentKey.Split(delimiterChars);
                sPropertyId = words[0].ToString();
                sBldgId = words[1].ToString();
                sUnitId = words[2].ToString();
                sResiId = words[3].ToString();
            }
            else
            {
                sPropertyId = CurrentData.PropertyId;
            }

            // The assignee key holds a GUID and a type separated by '|'; "g1|E" gives GUID g1 and
            // type E, and the display value is sent alongside.
            if (CurrentData.AssignedToKey != null && CurrentData.AssignedToKey != "")
            {
                string[] words = CurrentData.AssignedToKey.Split(delimiterChars);
                sAssignedToGUID = words[0].ToString();
                sAssignedToType = words[1].ToString();
                sAssignedToValue = CurrentData.AssignedToValue.ToString();
            }

            try
            {
                string sLocationGUIDC = "";
                string sTaskCommentC = "";
                string sTaskDescC = "";
                string sTaskTitleC = "";
                string sWOCommentC = "";
                string sPriorityC = "";

                // Null texts become empty strings so the Substring limits below can be applied.
                // Titles are cut to 50 characters and comments and descriptions to 255, so a
                // 60-character title sends only its first 50.
                if (CurrentData.LocationGUID != null)
                {
                    sLocationGUIDC = CurrentData.LocationGUID.ToString();
                }
                if (CurrentData.TaskComment != null)
                {
                    sTaskCommentC = CurrentData.TaskComment.ToString();
                }
                if (CurrentData.TaskDesc != null)
                {
                    sTaskDescC = CurrentData.TaskDesc.ToString();
                }
                if (CurrentData.TaskTitle != null)
                {
                    sTaskTitleC = CurrentData.TaskTitle.ToString();
                }
                if (CurrentData.WOComment != null)
                {
                    sWOCommentC = CurrentData.WOComment.ToString();
                }
                if (CurrentData.PriorityCode != null)
                {
                    sPriorityC = CurrentData.PriorityCode.ToString();
                }

                // An empty task title is replaced by the problem, with type and item in brackets:
                // problem Leak, type Plumbing and item Sink give "Leak (Plumbing-Sink)".
                if (sTaskTitleC == "")
                {
                    sTaskTitleC = CurrentData.ProblemValue + " (" + CurrentData.TypeValue + "-" + CurrentData.ItemValue + ")";
                }

                // The two switches have no change handlers, so their state is read into
                // CurrentData here, at save time.
                CurrentData.Pets = FindViewById<Switch>(Resource.Id.swpets).Checked;
                sPets = CurrentData.Pets == true ? "Y" : "N";

                CurrentData.Permission = FindViewById<Switch>(Resource.Id.swpermission).Checked;
                sPermission = CurrentData.Permission == true ? "Y" : "N";

                string reqpath = null;
                HttpWebRequest req = null;

                string sAddEditView = "";

                // AddEditView is "A" for a new work order and "E" for an edit; any other value
                // leaves req and reqpath null and the send below fails.
                switch (AddEditView)
                {
                    case "A":
                        // A new order also sends SubmittedOn, the device's local time in the
                        // current culture's default format; an edit sends DetailGUID and KeyGUID
                        // instead.
                        sSubmittedOn = DateTime.Now.ToString();

                        sAddEditView = "\"SubmittedOn\":\"" + sSubmittedOn + "\",";

                        // The authorized transport needs only a relative path here, while the
                        // cookie transport gets a ready POST request; the send below uses
                        // whichever was set.
                        if (CommonFunctions.UseMingle(this))
                        {
                            reqpath = "/WO?AddEdit=add";
                        }
                        else
                        {
                            req = XPlatCommon.PELDEVIOWebRequest("POST", "WO", "AddEdit=add", "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(this));
                        }

                        break;

                    case "E":
                        sAddEditView = "\"DetailGUID\":\"" + CurrentData.DetailGUID.ToString() + "\",";
                        sAddEditView = sAddEditView + "\"KeyGUID\":\"" + CurrentData.KeyGUID.ToString() + "\",";

                        if (CommonFunctions.UseMingle(this))
                        {
                            reqpath = "/WO?AddEdit=edit";
                        }
                        else
                        {
                            req = XPlatCommon.PELDEVIOWebRequest("POST", "WO", "AddEdit=edit", "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(this));
                        }

                        break;
                }


                // The body is built by string concatenation; the typed titles, comments and task
                // texts are written as escaped JSON strings, so a quote or backslash stays text.
                string json =
                    "{\"WOTitle\":" +
                    JsonConvert.ToString(sWOTitle.Substring(0, sWOTitle.Length > 50 ? 50 : sWOTitle.Length)) + "," +
                    "\"PropertyId\":\"" + sPropertyId + "\"," +
                    "\"BldgId\":\"" + sBldgId + "\"," +
                    "\"UnitId\":\"" + sUnitId + "\"," +
                    "\"ResiId\":\"" + sResiId + "\"," +
                    "\"LocationGUID\":\"" + sLocationGUIDC + "\"," +
                    "\"TypeGUID\":\"" + CurrentData.TypeKey.ToString() + "\"," +
                    "\"ItemGUID\":\"" + CurrentData.ItemKey.ToString() + "\"," +
                    "\"ProblemGUID\":\"" + CurrentData.ProblemKey.ToString() + "\"," +
                    "\"AssignedToGUID\":\"" + sAssignedToGUID + "\"," +
                    "\"AssignedToType\":\"" + sAssignedToType + "\"," +
                    "\"AssignedToValue\":\"" + sAssignedToValue + "\"," +
                    "\"WOComment\":" +
                    JsonConvert.ToString(sWOCommentC.Substring(0, sWOCommentC.Length > 255 ? 255 : sWOCommentC.Length)) + "," +
                    "\"Pets\":\"" + sPets + "\"," +
                    "\"Permission\":\"" + sPermission + "\"," +
                    "\"Priority\":\"" + sPriorityC + "\"," +
                    sAddEditView +
                    "\"TaskTitle\":" +
                    JsonConvert.ToString(sTaskTitleC.Substring(0, sTaskTitleC.Length > 50 ? 50 : sTaskTitleC.Length)) + "," +
                    "\"TaskDesc\":" +
                    JsonConvert.ToString(sTaskDescC.Substring(0, sTaskDescC.Length > 255 ? 255 : sTaskDescC.Length)) + "," +
                    "\"TaskComment\":" +
                    JsonConvert.ToString(sTaskCommentC.Substring(0, sTaskCommentC.Length > 255 ? 255 : sTaskCommentC.Length));
                // Each additional task appends its own AdditionalTasks member holding a
                // one-element array, so two tasks give two such members, in list order. DetailGUID
                // is written only for tasks that already carry a WOTaskKeyGUID, so new tasks go
                // without it.
                if (CurrentData.AdditionalTasks != null)
                {
                    for (int i = 1; i <= CurrentData.AdditionalTasks.Count; i++)
                    {
                        // Assignee and text values are reset for every task so one task's values
                        // never carry into the next; the same 50- and 255-character limits apply.
                        sAssignedToGUID = "";
                        sAssignedToType = "";
                        sAssignedToValue = "";

                        if (CurrentData.AdditionalTasks[i - 1].AssignedToKey != null && CurrentData.AdditionalTasks[i - 1].AssignedToKey != "")
                        {
                            string[] words = CurrentData.AdditionalTasks[i - 1].AssignedToKey.Split(delimiterChars);
                            sAssignedToGUID = words[0].ToString();
                            sAssignedToType = words[1].ToString();
                            sAssignedToValue = CurrentData.AdditionalTasks[i - 1].AssignedToValue.ToString();
                        }

                        sTaskCommentC = "";
                        sTaskDescC = "";
                        sTaskTitleC = "";

                        if (CurrentData.AdditionalTasks[i - 1].TaskComment != null)
                        {
                            sTaskCommentC = CurrentData.AdditionalTasks[i - 1].TaskComment.ToString();
                        }
                        if (CurrentData.AdditionalTasks[i - 1].TaskDesc != null)
                        {
                            sTaskDescC = CurrentData.AdditionalTasks[i - 1].TaskDesc.ToString();
                        }
                        if (CurrentData.AdditionalTasks[i - 1].TaskTitle != null)
                        {
                            sTaskTitleC = CurrentData.AdditionalTasks[i - 1].TaskTitle.ToString();
                        }

                        json = json + ",\"AdditionalTasks\":\t[{";
                        if (CurrentData.AdditionalTasks[i - 1].WOTaskKeyGUID != null)
                        {
                            json = json + "\"DetailGUID\":\"" + CurrentData.AdditionalTasks[i - 1].WOTaskKeyGUID.ToString() + "\",";
                        }

                        json = json + "\"TypeGUID\":\"" + CurrentData.AdditionalTasks[i - 1].TypeKey.ToString() + "\"," +
                            "\"ItemGUID\":\"" + CurrentData.AdditionalTasks[i - 1].ItemKey.ToString() + "\"," +
                            "\"AssignedToGUID\":\"" + sAssignedToGUID + "\"," +
                            "\"AssignedToType\":\"" + sAssignedToType + "\"," +
                            "\"AssignedToValue\":\"" + sAssignedToValue + "\"," +
                            "\"ProblemGUID\":\"" + CurrentData.AdditionalTasks[i - 1].ProblemKey.ToString() + "\",";
                        json = json + "\"TaskTitle\":" + JsonConvert.ToString(sTaskTitleC.Substring(0, sTaskTitleC.Length > 50 ? 50 : sTaskTitleC.Length)) + "," +
                            "\"TaskDesc\":" + JsonConvert.ToString(sTaskDescC.Substring(0, sTaskDescC.Length > 255 ? 255 : sTaskDescC.Length)) + "," +
                            "\"TaskComment\":" + JsonConvert.ToString(sTaskCommentC.Substring(0, sTaskCommentC.Length > 255 ? 255 : sTaskCommentC.Length));
                        json = json + "}]";
                    }
                }
                // Closes the top-level object opened with WOTitle.
                json = json + "}";

                // The authorized path posts through PostAuthorizedData to the path chosen above;
                // the other path writes the body into the prepared HttpWebRequest and checks the
                // session on the response.
                if (CommonFunctions.UseMingle(this))
                {
                    var result = await PostAuthorizedData(reqpath, XPlatCommon.HttpContentTypes.JSON, json, "POST");
                    if (result != null)
                    {
                        return ProcessResponseIONAPI(result.ToString());
                    }
                    return false;
                }
                else
                {
                    // The request stream is closed before GetResponseAsync, which sends the body.
                    using (var streamWriter = new StreamWriter(req.GetRequestStream()))
                    {
                        streamWriter.Write(json);
                        streamWriter.Close();
                    }

                    var res = (HttpWebResponse)await req.GetResponseAsync();
                    // An invalid session shows its own message and falls through to return false;
                    // sMessage stays empty, so resetscreen then only closes the dialog.
                    if (CommonFunctions.SessionIsNotValid(res))
                    {
                        CommonFunctions.ShowMessage("Invalid session.", this, false).DismissEvent += (sender, e) =>
                        {
                            CommonFunctions.RedirectToLogin(this);
                        };
                    }
                    else
                    {
                        return ProcessResponse(res);
                    }
                }
            }
            catch (Exception ex)
            {
                bool gotologin = false;
                sMessage = CommonFunctions.GetErrorMessage(ex, ref gotologin);
            }
            return false;
        }

        /// <summary>
        /// Reads KeyGUID and WONumber from the authorized save response and starts the image step.
        /// SaveImages is async void and is not awaited, so true comes back as soon as SaveImages
        /// reaches its first await or finishes.
        /// </summary>
        public bool ProcessResponseIONAPI(string resString)
        {
            try
            {
                JsonValue outgoingjson = JsonValue.Parse(resString);

                WOKeyGUID = (string)outgoingjson["KeyGUID"];

                WONumber = outgoingjson["WONumber"].ToString();

                SaveImages();

                return true;
            }
            catch (Exception ex)
            {
                bool gotologin = false;
                sMessage = CommonFunctions.GetErrorMessage(ex, ref gotologin);
                // Returns false when parsing fails, so AsyncSaveWorkOrder calls resetscreen, which
                // closes the dialog and shows the message.
                return false;
            }
        }

        /// <summary>
        /// Counts image-upload responses from either transport; the handlers compare it with
        /// CurrentImageUploaded + 1 to spot the response to the last image.
        /// </summary>
        int SaveImageResponseCount = 0;

        /// <summary>
        /// Counts one response and, in finally, ends the screen once the last image's upload has
        /// started and the count reaches CurrentImageUploaded + 1. With three images, indexes 0 to
        /// 2 are sent; the third response makes the count 3, equal to 2 + 1, so resetscreen(true)
        /// closes the dialog and returns to the list. The response text itself is not inspected.
        /// </summary>
        public bool ProcessImageSaveResponseIONAPI(string responsestring)
        {
            SaveImageResponseCount++;
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                bool gotologin = false;
                sMessage = CommonFunctions.GetErrorMessage(ex, ref gotologin);
                return true;
            }
            finally
            {
                if (AllImagesUploaded == true)
                {
                    if (SaveImageResponseCount == CurrentImageUploaded + 1)
                    {
                        resetscreen(true);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the image JSON by concatenation from the base64 text, the saved order's key and a
        /// description numbered from 1 (index 1 gives WorkOrderImage_2), then posts it to /Image.
        /// Base64 text contains no quote or backslash, so it sits inside the quotes as it is. A
        /// null result or an exception returns false, which makes SaveImages end the screen.
        /// </summary>
        private async Task<bool> AsyncSaveImageIONAPI(string base64EncodedImage)
        {
            try
            {
                string Data = "{\"Base64EncodedImage\":\"" + base64EncodedImage + "\"," +
                    "\"EntityType\":\"ESV\"," +
                    "\"DocumentMode\":\"WorkOrder\"," +
                    "\"KeyGUID\":\"" + WOKeyGUID + "\"," +
                    "\"Desc\":\"WorkOrderImage_" + (CurrentImageUploaded + 1).ToString() + "\"}";

                var result = await PostAuthorizedData("/Image", XPlatCommon.HttpContentTypes.JSON, Data, "POST");
                if (result != null)
                {
                    return ProcessImageSaveResponseIONAPI(result.ToString());
                }
                return false;

            }
            catch (Exception ex)
            {
                bool gotologin = false;
                sMessage = CommonFunctions.GetErrorMessage(ex, ref gotologin);
                return false;
            }
        }

        /// <summary>
        /// Cookie-path counterpart of ProcessResponseIONAPI: it reads and closes the response body,
        /// takes KeyGUID and WONumber from it and starts the image step.
        /// </summary>
        public bool ProcessResponse(HttpWebResponse httpRes)
        {
            try
            {
                string html = new StreamReader(httpRes.GetResponseStream()).ReadToEnd();
                httpRes.Close();

                JsonValue outgoingjson = JsonValue.Parse(html);

                WOKeyGUID = (string)outgoingjson["KeyGUID"];

                WONumber = outgoingjson["WONumber"].ToString();

                SaveImages();

                return true;
            }
            catch (Exception ex)
            {
                bool gotologin = false;
                sMessage = CommonFunctions.GetErrorMessage(ex, ref gotologin);
                // Returns false when parsing fails, so AsyncSaveWorkOrder calls resetscreen, which
                // closes the dialog and shows the message.
                return false;
            }
        }

        /// <summary>
        /// Cookie-path counterpart of ProcessImageSaveResponseIONAPI: the body is read and the
        /// response closed, and finally applies the same last-image check. A read error still
        /// returns true after its message is stored in sMessage.
        /// </summary>
        public bool ProcessImageSaveResponse(HttpWebResponse httpRes)
        {
            SaveImageResponseCount++;
            try
            {
                string html = new StreamReader(httpRes.GetResponseStream()).ReadToEnd();
                httpRes.Close();

                return true;
            }
            catch (Exception ex)
            {
                bool gotologin = false;
                sMessage = CommonFunctions.GetErrorMessage(ex, ref gotologin);
                return true;
            }
            finally
            {
                if (AllImagesUploaded == true)
                {
                    if (SaveImageResponseCount == CurrentImageUploaded + 1)
                    {
                        resetscreen(true);
                    }
                }
            }
        }

        /// <summary>
        /// Posts one image over the cookie-based request with the same body as
        /// AsyncSaveImageIONAPI. An invalid session shows the login prompt and returns false; an
        /// exception stores its message and returns false.
        /// </summary>
        private async Task<bool> AsyncSaveImage(string base64EncodedImage)
        {
            try
            {
                HttpWebRequest req = XPlatCommon.PELDEVIOWebRequest("POST", "Image", "", "application/json", CommonFunctions.GetCookies(),CommonFunctions.AMSIURL(this));

                using (var streamWriter = new StreamWriter(req.GetRequestStream()))
                {
                    string json = "{\"Base64EncodedImage\":\"" + base64EncodedImage + "\"," +
                        "\"EntityType\":\"ESV\"," +
                        "\"DocumentMode\":\"WorkOrder\"," +
                        "\"KeyGUID\":\"" + WOKeyGUID + "\"," +
                        "\"Desc\":\"WorkOrderImage_" + (CurrentImageUploaded + 1).ToString() + "\"}";

                    streamWriter.Write(json);
                    streamWriter.Close();
                }

                var res = (HttpWebResponse)await req.GetResponseAsync();
                if (CommonFunctions.SessionIsNotValid(res))
                {
                    CommonFunctions.ShowMessage("Invalid session.", this, false).DismissEvent += (sender, e) =>
                    {
                        CommonFunctions.RedirectToLogin(this);
                    };
                    return false;
                }
                else
                {
                    return ProcessImageSaveResponse(res);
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
        /// Uploads the picked images one at a time against WOKeyGUID, awaiting each one before
        /// starting the next, and ends the screen directly when there are no images. It resumes
        /// from CurrentImageUploaded, so a second call starts at the image last attempted, not at
        /// 0.
        /// </summary>
        private async void SaveImages()
        {
            if (WOKeyGUID != "")
            {
                if (WorkOrderImagePaths != null)
                {
                    if (WorkOrderImagePaths.Count > 0)
                    {
                        // The loop runs from CurrentImageUploaded to the last index; with three
                        // paths and a start of 0 it visits 0, 1 and 2.
                        for (int i = CurrentImageUploaded; i <= WorkOrderImagePaths.Count - 1; i++)
                        {
                            CurrentImageUploaded = i;

                            // Each file is loaded within 800 by 800 bounds and encoded as PNG; PNG
                            // is lossless, so the quality value 100 does not change the output.
                            Bitmap bitmap = CommonFunctions.LoadAndResizeBitmap(this, WorkOrderImagePaths[i], 800, 800);

                            MemoryStream stream = new MemoryStream();
                            bitmap.Compress(Bitmap.CompressFormat.Png, 100, stream);

                            // For the first image the save dialog is replaced by a new spinner;
                            // later images reuse it and only change its title, such as "Saving
                            // Image 2 of 3".
                            if (pb != null && CurrentImageUploaded == 0)
                            {
                                pb.Dismiss();
                                pb = null;
                                pb = new ProgressDialog(this);
                                pb.Indeterminate = true;
                                pb.SetProgressStyle(ProgressDialogStyle.Spinner);
                            }
                            pb.SetTitle("Saving Image " + (CurrentImageUploaded + 1).ToString() + " of " + WorkOrderImagePaths.Count.ToString());
                            pb.SetMessage("Please wait...");
                            pb.SetCanceledOnTouchOutside(false);
                            pb.SetCancelable(false);
                            pb.Show();

                            // Both upload methods embed the base64 text of these PNG bytes in
                            // their JSON.
                            string base64EncodedImage = Convert.ToBase64String(stream.ToArray());


                            // AllImagesUploaded is set before the last upload is sent, so that
                            // upload's response handler sees the flag and can end the screen.
                            if (CurrentImageUploaded == WorkOrderImagePaths.Count - 1)
                            {
                                AllImagesUploaded = true;
                            }

                            // A false result from either upload method ends the screen with
                            // resetscreen(true), which shows the stored message and opens the
                            // list.
                            if (CommonFunctions.UseMingle(this))
                            {
                                if (await AsyncSaveImageIONAPI(base64EncodedImage) == false)
                                {
                                    resetscreen(true);
                                }
                            }
                            else
                            {
                                if (await AsyncSaveImage(base64EncodedImage) == false)
                                {
                                    resetscreen(true);
                                }
                            }
                        }
                    }
                    else
                    {
                        // An empty image list ends the screen at once: the save dialog closes and
                        // the list opens.
                        resetscreen(true);
                    }
                }
                else
                {
                    // With no image list at all the result is the same as for an empty one.
                    resetscreen(true);
                }
            }
        }

        /// <summary>
        /// Opens the work-order list for the same context: the property always, building and unit
        /// unless the caller was manage:property (then nulls are sent), and location extras only
        /// for manage:location. With ClearTop, if the list is already in the task, the activities
        /// above it are closed.
        /// </summary>
        private void GoBackToWorkOrdersList()
        {
            string sBID = null;
            string sUID = null;

            var activity = new Intent(this, typeof(WorkOrdersList));
            activity.PutExtra("propertyid", CurrentData.PropertyId);

            if (CalledFrom != "manage:property")
            {
                activity.PutExtra("bldgid", CurrentData.BldgId);
                activity.PutExtra("unitid", CurrentData.UnitId);
            }
            else
            {
                activity.PutExtra("bldgid", sBID);
                activity.PutExtra("unitid", sUID);
            }

            if (CalledFrom == "manage:location")
            {
                activity.PutExtra("locationguid", CurrentData.LocationGUID);
                activity.PutExtra("locationdesc", CurrentData.LocationDesc);
            }

            activity.PutExtra("CalledFrom", CalledFrom);

            activity.AddFlags(ActivityFlags.ClearTop);
            this.StartActivity(activity);
        }


        /// <summary>
        /// Starts LookUpActivity for one field with its current id and display value. Every call
        /// also passes the property, building, unit, type and item as extras. The choice returns to
        /// OnActivityResult under requestcode.
        /// </summary>
        private void CallLookup(string lookupcode, string callerscreen, string incomingid, string incomingvalue, int requestcode)
        {
            var activity = new Intent(this, typeof(LookUpActivity));
            activity.PutExtra("LookupCode", lookupcode);
            activity.PutExtra("CallerScreen", callerscreen);
            activity.PutExtra("incomingid", incomingid);
            activity.PutExtra("incomingvalue", incomingvalue);
            activity.PutExtra("propertyid", CurrentData.PropertyId);
            activity.PutExtra("bldgid", CurrentData.BldgId);
            activity.PutExtra("unitid", CurrentData.UnitId);
            activity.PutExtra("typeguid", CurrentData.TypeKey);
            activity.PutExtra("itemguid", CurrentData.ItemKey);
            activity.AddFlags(ActivityFlags.ClearTop);
            StartActivityForResult(activity, requestcode);
        }

        /// <summary>
        /// Priority, type, item, problem and assignee lookups pass empty strings for null current
        /// values; the resident, location, building and unit lookups pass their ids as they are.
        /// </summary>
        private void WorkOrderPriorityLookUp(object sender, EventArgs e)
        {
            CallLookup("priority", "WOD", CurrentData.PriorityCode == null ? "" : CurrentData.PriorityCode, CurrentData.PriorityValue == null ? "" : CurrentData.PriorityValue, PRIORITY_LOOKUP_REQUEST);
        }

        private void WorkOrderTypeLookUp(object sender, EventArgs e)
        {
            CallLookup("type", "WOD", CurrentData.TypeKey == null ? "" : CurrentData.TypeKey, CurrentData.TypeValue == null ? "" : CurrentData.TypeValue, TYPE_LOOKUP_REQUEST);
        }

        /// <summary>
        /// An item can be picked only after a type key is set.
        /// </summary>
        private void WorkOrderItemLookUp(object sender, EventArgs e)
        {
            if (CurrentData.TypeKey != null && CurrentData.TypeKey != "")
            {
                CallLookup("item", "WOD", CurrentData.ItemKey == null ? "" : CurrentData.ItemKey, CurrentData.ItemValue == null ? "" : CurrentData.ItemValue, ITEM_LOOKUP_REQUEST);
            }
            else
            {
                CommonFunctions.ShowMessage("Please specify the work order task type first.", this, false);
            }
        }

        /// <summary>
        /// A problem likewise needs an item key first.
        /// </summary>
        private void WorkOrderProblemLookUp(object sender, EventArgs e)
        {
            if (CurrentData.ItemKey != null && CurrentData.ItemKey != "")
            {
                CallLookup("problem", "WOD", CurrentData.ProblemKey == null ? "" : CurrentData.ProblemKey, CurrentData.ProblemValue == null ? "" : CurrentData.ProblemValue, PROBLEM_LOOKUP_REQUEST);
            }
            else
            {
                CommonFunctions.ShowMessage("Please specify the work order task item first.", this, false);
            }
        }

        private void AssignedToLookUp(object sender, EventArgs e)
        {
            CallLookup("assignedto", "WOD", CurrentData.AssignedToKey == null ? "" : CurrentData.AssignedToKey, CurrentData.AssignedToValue == null ? "" : CurrentData.AssignedToValue, ASSIGNEDTO_LOOKUP_REQUEST);
        }

        /// <summary>
        /// A resident can be picked only once a unit is set.
        /// </summary>
        private void WorkOrderResidentLookUp(object sender, EventArgs e)
        {
            if (CurrentData.UnitId != null && CurrentData.UnitId != "")
            {
                CallLookup("resident", "WOD", CurrentData.ResidentKey, CurrentData.ResidentName == null ? "" : CurrentData.ResidentName, RESIDENT_LOOKUP_REQUEST);
            }
            else
            {
                CommonFunctions.ShowMessage("Please specify the unit first.", this, false);
            }
        }

        private void LocationLookUp(object sender, EventArgs e)
        {
            CallLookup("location", "WOD", CurrentData.LocationGUID, CurrentData.LocationDesc == null ? "" : CurrentData.LocationDesc, LOCATION_LOOKUP_REQUEST);
        }

        /// <summary>
        /// Building and unit have no separate display text, so the id is passed as both the id and
        /// the value.
        /// </summary>
        private void BuildingLookUp(object sender, EventArgs e)
        {
            CallLookup("building", "WOD", CurrentData.BldgId, CurrentData.BldgId == null ? "" : CurrentData.BldgId, BUILDING_LOOKUP_REQUEST);
        }

        /// <summary>
        /// A unit needs a building first.
        /// </summary>
        private void UnitLookUp(object sender, EventArgs e)
        {
            if (CurrentData.BldgId != null && CurrentData.BldgId != "")
            {
                CallLookup("unit", "WOD", CurrentData.UnitId, CurrentData.UnitId == null ? "" : CurrentData.UnitId, UNIT_LOOKUP_REQUEST);
            }
            else
            {
                CommonFunctions.ShowMessage("Please specify the building first.", this, false);
            }
            
        }

        /// <summary>
        /// Applies a returned choice to CurrentData and the form; results other than Ok are
        /// ignored. Picking a value clears the values that depend on it, in the chains type, item,
        /// problem and building, unit, resident. A lookup for a location, or for a building, unit
        /// or resident, clears the other side.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Android.App.Result resultCode, Intent data)
        {
            string sID = "";
            string sValue = "";
            string AdditionalTasksObject = "";

            if (resultCode == Android.App.Result.Ok)
            {

                // Every lookup answers with id and value extras; the task screens return a
                // serialized task instead, which is read in their own cases below.
                if (requestCode != ADDITIONALTASK_ADD_REQUEST && requestCode != ADDITIONALTASK_EDIT_REQUEST)
                {
                    if (data != null)
                    {
                        sID = data.GetStringExtra("id");
                        sValue = data.GetStringExtra("value");
                    }
                }

                char[] delimiterChars = { '|' };

                switch (requestCode)
                {
                    case PRIORITY_LOOKUP_REQUEST:
                        CurrentData.PriorityCode = sID;
                        CurrentData.PriorityValue = sValue;

                        CommonFunctions.SetFieldValue(this, Resource.Id.wopriority, CurrentData.PriorityValue, "textview");
                        break;

                    // A new type clears item and problem in data and on screen, so after changing
                    // the type ValidateData asks for the item again.
                    case TYPE_LOOKUP_REQUEST:
                        CurrentData.TypeKey = sID;
                        CurrentData.TypeValue = sValue;
                        CurrentData.ItemKey = null;
                        CurrentData.ItemValue = null;
                        CurrentData.ProblemKey = null;
                        CurrentData.ProblemValue = null;

                        CommonFunctions.SetFieldValue(this, Resource.Id.wotype, CurrentData.TypeValue, "textview");
                        CommonFunctions.SetFieldValue(this, Resource.Id.woitem, "", "textview");
                        CommonFunctions.SetFieldValue(this, Resource.Id.woproblem, "", "textview");
                        break;

                    // A new item clears only the problem.
                    case ITEM_LOOKUP_REQUEST:
                        CurrentData.ItemKey = sID;
                        CurrentData.ItemValue = sValue;
                        CurrentData.ProblemKey = null;
                        CurrentData.ProblemValue = null;

                        CommonFunctions.SetFieldValue(this, Resource.Id.woitem, CurrentData.ItemValue, "textview");
                        CommonFunctions.SetFieldValue(this, Resource.Id.woproblem, "", "textview");
                        break;

                    case PROBLEM_LOOKUP_REQUEST:
                        CurrentData.ProblemKey = sID;
                        CurrentData.ProblemValue = sValue;

                        CommonFunctions.SetFieldValue(this, Resource.Id.woproblem, CurrentData.ProblemValue, "textview");
                        break;

                    case ASSIGNEDTO_LOOKUP_REQUEST:
                        CurrentData.AssignedToKey = sID;
                        CurrentData.AssignedToValue = sValue;

                        CommonFunctions.SetFieldValue(this, Resource.Id.woassignedto, CurrentData.AssignedToValue, "textview");
                        break;

                    case RESIDENT_LOOKUP_REQUEST:
                        // The resident id is the fourth '|' part of the returned key, so
                        // "P1|B2|U3|7" gives 7. The whole key is kept for SaveWO, and any chosen
                        // location is cleared.
                        string[] words = sID.Split(delimiterChars);

                        CurrentData.ResiId = words[3];
                        CurrentData.ResidentKey = sID;

                        CurrentData.ResidentName = sValue;

                        CurrentData.LocationDesc = null;
                        CurrentData.LocationGUID = null;

                        CommonFunctions.SetFieldValue(this, Resource.Id.wolocation, CurrentData.LocationDesc, "textview");
                        CommonFunctions.SetFieldValue(this, Resource.Id.woresident, CurrentData.ResidentName, "textview");

                        break;

                    case UNIT_LOOKUP_REQUEST:
                        // A new unit clears the resident and location, in data and on screen.
                        CurrentData.UnitId = sID;

                        CurrentData.ResiId = null;
                        CurrentData.ResidentName = null;
                        CurrentData.ResidentKey = null;
                        CurrentData.LocationDesc = null;
                        CurrentData.LocationGUID = null;

                        CommonFunctions.SetFieldValue(this, Resource.Id.wolocation, CurrentData.LocationDesc, "textview");
                        CommonFunctions.SetFieldValue(this, Resource.Id.wounit, CurrentData.UnitId, "textview");
                        CommonFunctions.SetFieldValue(this, Resource.Id.woresident, CurrentData.ResidentName, "textview");
                        break;

                    case BUILDING_LOOKUP_REQUEST:
                        // A new building clears unit, resident and location.
                        CurrentData.BldgId = sID;
                        CurrentData.UnitId = null;
                        CurrentData.ResiId = null;
                        CurrentData.ResidentName = null;
                        CurrentData.ResidentKey = null;
                        CurrentData.LocationDesc = null;
                        CurrentData.LocationGUID = null;

                        CommonFunctions.SetFieldValue(this, Resource.Id.wolocation, CurrentData.LocationDesc, "textview");
                        CommonFunctions.SetFieldValue(this, Resource.Id.wobldg, CurrentData.BldgId, "textview");
                        CommonFunctions.SetFieldValue(this, Resource.Id.wounit, CurrentData.UnitId, "textview");
                        CommonFunctions.SetFieldValue(this, Resource.Id.woresident, CurrentData.ResidentName, "textview");
                        break;

                    case LOCATION_LOOKUP_REQUEST:
                        // A location replaces building, unit and resident, so SaveWO sends the
                        // location GUID with empty building and unit.
                        CurrentData.LocationGUID = sID;
                        CurrentData.LocationDesc = sValue;
                        CurrentData.BldgId = null;
                        CurrentData.UnitId = null;
                        CurrentData.ResiId = null;
                        CurrentData.ResidentName = null;
                        CurrentData.ResidentKey = null;

                        CommonFunctions.SetFieldValue(this, Resource.Id.wolocation, CurrentData.LocationDesc, "textview");
                        CommonFunctions.SetFieldValue(this, Resource.Id.wobldg, CurrentData.BldgId, "textview");
                        CommonFunctions.SetFieldValue(this, Resource.Id.wounit, CurrentData.UnitId, "textview");
                        CommonFunctions.SetFieldValue(this, Resource.Id.woresident, CurrentData.ResidentName, "textview");
                        break;

                    case ADDITIONALTASK_ADD_REQUEST:
                        // Decodes the returned task and appends it, creating the list when the
                        // order had none, then rebuilds the list view.
                        AdditionalTasksObject = data.GetStringExtra("woadditionaltaskobject");

                        var ser = new DataContractJsonSerializer(typeof(WOAdditionalTask));
                        // The task JSON is decoded as UTF-8, as it was written, so task text comes
                        // back as written.
                        MemoryStream ms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(AdditionalTasksObject));
                        WOAdditionalTask resObj = (WOAdditionalTask)ser.ReadObject(ms);

                        //write object to current data
                        if (CurrentData.AdditionalTasks == null)
                        {
                            CurrentData.AdditionalTasks = new List<WOAdditionalTask>();
                        }
                        CurrentData.AdditionalTasks.Add(resObj);

                        CreateListViewAdapter();
                        break;

                    case ADDITIONALTASK_EDIT_REQUEST:
                        // Copies each field of the returned task into the existing entry at the
                        // index extra and keeps the entry object itself; without an index extra,
                        // the default -1 leaves the list unchanged.
                        AdditionalTasksObject = data.GetStringExtra("woadditionaltaskobject");

                        var ser2 = new DataContractJsonSerializer(typeof(WOAdditionalTask));
                        MemoryStream ms2 = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(AdditionalTasksObject));
                        WOAdditionalTask resObj2 = (WOAdditionalTask)ser2.ReadObject(ms2);

                        int currentTaskindex = data.GetIntExtra("currenttaskindex", -1);
                        if (currentTaskindex != -1) 
                        {
                            CurrentData.AdditionalTasks[currentTaskindex].AddEdit = resObj2.AddEdit;
                            CurrentData.AdditionalTasks[currentTaskindex].ItemKey = resObj2.ItemKey;
                            CurrentData.AdditionalTasks[currentTaskindex].ItemValue = resObj2.ItemValue;
                            CurrentData.AdditionalTasks[currentTaskindex].mode = resObj2.mode;
                            CurrentData.AdditionalTasks[currentTaskindex].ProblemKey = resObj2.ProblemKey;
                            CurrentData.AdditionalTasks[currentTaskindex].ProblemValue = resObj2.ProblemValue;
                            CurrentData.AdditionalTasks[currentTaskindex].TaskComment = resObj2.TaskComment;
                            CurrentData.AdditionalTasks[currentTaskindex].TaskDesc = resObj2.TaskDesc;
                            CurrentData.AdditionalTasks[currentTaskindex].TaskTitle = resObj2.TaskTitle;
                            CurrentData.AdditionalTasks[currentTaskindex].TypeKey = resObj2.TypeKey;
                            CurrentData.AdditionalTasks[currentTaskindex].TypeValue = resObj2.TypeValue;
                            CurrentData.AdditionalTasks[currentTaskindex].WOTaskKeyGUID = resObj2.WOTaskKeyGUID;
                            CurrentData.AdditionalTasks[currentTaskindex].AssignedToKey = resObj2.AssignedToKey;
                            CurrentData.AdditionalTasks[currentTaskindex].AssignedToValue = resObj2.AssignedToValue;

                            CreateListViewAdapter();
                        }
                        break;

                    case CAMERA_CAPTURE_IMAGE:

                        // A result that carries data is treated as a gallery pick and resolved to
                        // a file path through the media store; a null data intent is treated as
                        // the camera, whose output is the file in App._file.
                        string path = "";
                        Uri imageuri = null;


                        if (data != null)
                        {
                            imageuri = data.Data;

                            path = GetPathToImage(imageuri);

                        }
                        else
                        {
                            imageuri = Android.Net.Uri.FromFile(App._file);

                            path = imageuri.Path;
                        }

                        // The media store's orientation value in degrees, used only to rotate the
                        // thumbnail.
                        int nRotate = GetImageOrientation(imageuri);

                        DisplayImagelist(path,nRotate);
                       
                        break;
                }

            }
        }

        /// <summary>
        /// Resolves a media URI to its file path by reading the Data column of the first row;
        /// returns null when the query gives no cursor.
        /// </summary>
        private string GetPathToImage(Android.Net.Uri uri)
        {
            string path = null;
            string[] projection = { MediaStore.Images.Media.InterfaceConsts.Data };
            using (ICursor cursor = ManagedQuery(uri, projection, null, null, null))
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
        /// Reads the Orientation column of the first row for the URI; with no cursor it returns 0,
        /// so the thumbnail is shown unrotated.
        /// </summary>
        private int GetImageOrientation(Android.Net.Uri uri)
        {
            int nRotate = 0;
            string[] projection = { MediaStore.Images.Media.InterfaceConsts.Orientation };
            using (ICursor cursor = ManagedQuery(uri, projection, null, null, null))
            {
                if (cursor != null)
                {
                    int columnIndex = cursor.GetColumnIndexOrThrow(MediaStore.Images.Media.InterfaceConsts.Orientation);
                    cursor.MoveToFirst();
                    nRotate = cursor.GetInt(columnIndex);
                }
            }
            return nRotate;
        }

        /// <summary>
        /// Records the path for upload and adds a thumbnail to the photos row. The height is 80 dp
        /// in pixels, and the width is a fifth of the screen less 10%, capped at the height; a
        /// fifth of the screen width, in pixels, also sets the left padding.
        /// </summary>
        private void DisplayImagelist(string newimagepath, int rotate)
        {
            if (WorkOrderImagePaths == null)
            {
                WorkOrderImagePaths = new List<string>();
            }
            WorkOrderImagePaths.Add(newimagepath);

            ImageView image = new ImageView(this);
            int nHeight = CommonFunctions.Pixels_From_DIPs(this, 80);
            int screenwidth = CommonFunctions.ScreenWidthInIntegers(this);

            // screenwidth / 5 is integer division before the 10% is subtracted: a 1080-pixel
            // screen gives 216 - 21.6 = 194.4, truncated to 194, and the padding below comes to
            // 21.
            int nWidth =  (int)(screenwidth /  5 - 0.1 * screenwidth / 5);
            if (nWidth > nHeight)
            {
                nWidth = nHeight;
            }

            int leftpad = 0;
            leftpad = (int)(0.1 * (float)screenwidth / 5);

            ViewGroup.LayoutParams relativelayoutparams = new ViewGroup.LayoutParams(nWidth, nHeight);
            {
                image.SetPadding(leftpad, 0, 0, 0);
                image.LayoutParameters = relativelayoutparams;
            }
            // The rotation applies to this thumbnail only; SaveImages later loads the file again
            // from its path.
            Matrix matrix = new Matrix();
            matrix.PostRotate(rotate);

            image.SetScaleType(ImageView.ScaleType.FitXy);

            Bitmap bitmap = CommonFunctions.LoadAndResizeBitmap(this, newimagepath, nWidth, nHeight);
            // CreateBitmap with the matrix returns a rotated copy; with a rotation of 0 the image
            // keeps its orientation.
            bitmap = Bitmap.CreateBitmap(bitmap, 0, 0, bitmap.Width, bitmap.Height, matrix, true);
            
            image.SetImageBitmap(bitmap);

            // Thumbnails are appended to the photos row in the same order as their paths in
            // WorkOrderImagePaths.
            FindViewById<LinearLayout>(Resource.Id.llAddedPhotos).AddView(image);
        }
    }
}

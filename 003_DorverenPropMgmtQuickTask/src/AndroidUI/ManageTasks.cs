/*
 * Lists work-order tasks, either the signed-in employee's or the unassigned ones, and opens a task
 * for closing when its row is tapped. Each filter change marks the two filter buttons and then
 * loads tasks. CommonFunctions.UseMingle chooses how: a direct GET sent with session cookies, or
 * an authorized data call. Both paths turn the response text into a list with
 * WorkOrders.GetWOTasks, store it in objWOTasks and bind it to a WOTaskAdapter. objWOTasks is
 * shared: the adapter draws its rows and HandleItemClick reads GUIDs from it by position. On Web
 * API versions above 1, a segmented control also switches to the property list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Widget;

using Newtonsoft.Json;

using Dorveren.PropMgmt.QuickTask.Model;
using Dorveren.PropMgmt.QuickTask.Shared;

namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
    /// <summary>
    /// The label is empty because OnStart sets the action bar title through CommonFunctions.
    /// </summary>
    [Activity(Label = "")]
    public class ManageTasks : QuickTaskBaseActivity
    {
        /// <summary>
        /// Busy overlay. It is shown while a load runs and hidden once the list is bound or an
        /// error is shown.
        /// </summary>
        LinearLayout llBusyView;
        /// <summary>
        /// Tasks currently on screen. The adapter gets this same list reference, so a clicked row's
        /// position indexes straight into it.
        /// </summary>
        List<Tasks> objWOTasks =
            new List<Tasks>();

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.ManageTasks);

            // A transparent colour resource stands in for the action bar icon, so no icon is
            // drawn.
            ActionBar.SetIcon(Android.Resource.Color.Transparent);

            this.llBusyView = null;
            this.llBusyView = FindViewById<LinearLayout>(Resource.Id.llyBusyIndicator);
        }

        /// <summary>
        /// OnStart runs each time the activity becomes visible, so every handler below is removed
        /// before it is added. Without that, each return to this screen would add another
        /// subscription and one click would run the handler several times.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();


            // Only Web API versions above 1 get the Tasks / Work Orders segment control. Older
            // versions get a plain titled bar.
            if (GlobalDataStorage.PeldevioWebAPIVersion > 1)
            {


                CommonFunctions.CustomizeActionBarWithSegments(this, "Tasks", "Work Orders", null, true);


                FindViewById<Button>(Resource.Id.btnTaskSegment).Click -= FilterTasks;
                FindViewById<Button>(Resource.Id.btnTaskSegment).Click += FilterTasks;
                FindViewById<Button>(Resource.Id.btnWOSegment).Click -= GoToSelectProperty;
                FindViewById<Button>(Resource.Id.btnWOSegment).Click += GoToSelectProperty;

            }
            else
            {
                CommonFunctions.CustomizeActionBar(this, "Manage Tasks", true);
            }
            // The Me and Unassigned buttons both go to FilterTasks, which tells them apart by
            // their text.
            FindViewById<Button>(Resource.Id.btnMe).Click -= FilterTasks;
            FindViewById<Button>(Resource.Id.btnMe).Click += FilterTasks;
            FindViewById<Button>(Resource.Id.btnUnAssigned).Click -= FilterTasks;
            FindViewById<Button>(Resource.Id.btnUnAssigned).Click += FilterTasks;

            // Every start reloads the employee's own tasks. Android then calls OnResume, which
            // resets the segment buttons' look afterwards.
            DefaultToAssigned();


        }
        /// <summary>
        /// Handles the text returned by the authorized data call. The literal "unauthorized" means
        /// the session has expired. Any other text is treated as task data and bound to the list
        /// the same way SetupScreen does.
        /// </summary>
        void HandleResponseIONAPI(string responsemessage)
        {


            try
            {
                // An "unauthorized" reply only redirects to login once the user dismisses the
                // dialog.
                switch (responsemessage)
                {
                    case "unauthorized":
                        var dlg = CommonFunctions.ShowMessage("Invalid session.", this, false);
                        dlg.DismissEvent += (sender, e) =>
                        {
                            CommonFunctions.RedirectToLogin(this, "");
                        };

                        break;
                    default:

                        // Replacing objWOTasks before building the adapter keeps HandleItemClick
                        // and the adapter reading the same list.
                        this.objWOTasks = new WorkOrders().GetWOTasks(responsemessage);

                        ListView myWOList = FindViewById(Resource.Id.woListView) as ListView;
                        myWOList.Adapter = new WOTaskAdapter(this, this.objWOTasks);
                        // ItemClick is unsubscribed before it is subscribed again, because every
                        // reload passes through here. This keeps one tap from opening CloseTask
                        // more than once.
                        myWOList.ItemClick -= HandleItemClick;
                        myWOList.ItemClick += HandleItemClick;
                        CommonFunctions.SetFieldValue(this, Resource.Id.txtEmpId, "Employee ID: " + CommonFunctions.EmployeeID(this), "textview");
                        
                       
                        llBusyView.Visibility = ViewStates.Gone;

                        break;
                }
            }
            catch (Exception ex)
            {

                bool gotologin = false;
                if (llBusyView != null)
                {
                    llBusyView.Visibility = ViewStates.Gone;
                }
                // GetErrorMessage sets gotologin through its ref parameter. The dismiss handler
                // captures that variable, so the redirect happens only if the error was flagged as
                // needing a new login.
                var dlg = CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(ex, ref gotologin), this, false);
                dlg.DismissEvent += (sender, e) =>
                {
                    if (gotologin)
                    {
                        CommonFunctions.RedirectToLogin(this, "");
                    }
                };

            }
        }

        /// <summary>
        /// Loads tasks with a direct HTTP GET to the "WO" resource, filtered by EmployeeId. An
        /// empty filter is what DefaultToUnassgined passes. It is async void, so callers cannot
        /// await it; every failure is handled in its own catch block.
        /// </summary>
        async void SetupScreen(string filter)
        {
 
            llBusyView.Visibility = ViewStates.Visible;
            try
            {
                // Session cookies and the server URL both come from CommonFunctions. The filter is
                // appended to the query text as is.
                HttpWebResponse response = (HttpWebResponse)await XPlatCommon.PELDEVIOWebRequest("GET", "WO",
                    "EmployeeId=" + filter, "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(this)).GetResponseAsync();
                // An invalid session returns before the body is read. The user is sent to login
                // after the dialog is dismissed.
                if (CommonFunctions.SessionIsNotValid(response))
                {
                    var dlg = CommonFunctions.ShowMessage("Invalid session.", this, false);
                    dlg.DismissEvent += (sender, e) =>
                    {
                        CommonFunctions.RedirectToLogin(this, "");
                    };
                    return;
                }
                // The whole body is read into one string before the response is closed, because
                // closing it ends the stream.
                Stream dataStream = response.GetResponseStream();
                StreamReader sr = new StreamReader(dataStream);
                string strResponseValue = sr.ReadToEnd();
                response.Close();

                this.objWOTasks = new WorkOrders().GetWOTasks(strResponseValue);

                ListView myWOList = FindViewById(Resource.Id.woListView) as ListView;
                myWOList.Adapter = new WOTaskAdapter(this, this.objWOTasks);
                myWOList.ItemClick -= HandleItemClick;
                myWOList.ItemClick += HandleItemClick;
                CommonFunctions.SetFieldValue(this, Resource.Id.txtEmpId, "Employee ID: " + CommonFunctions.EmployeeID(this), "textview");
                llBusyView.Visibility = ViewStates.Gone;

            }
            catch (Exception ex)
            {
                llBusyView.Visibility = ViewStates.Gone;
                bool gotologin = false;
                // This uses the same error flow as HandleResponseIONAPI: show the message first,
                // then redirect only if GetErrorMessage set gotologin.
                var dlg = CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(ex, ref gotologin), this, false);
                dlg.DismissEvent += (sender, e) =>
                {
                    if (gotologin)
                    {
                        CommonFunctions.RedirectToLogin(this, "");
                    }
                };

            }
        }

        /// <summary>
        /// The alternative loader, chosen when CommonFunctions.UseMingle is true. It fetches the
        /// same /WO resource through XPlatCommon.GetAuthorizedData and hands the text to
        /// HandleResponseIONAPI.
        /// </summary>
        async void SetupScreenIONAPI(string filter)
        {
            llBusyView.Visibility = ViewStates.Visible;
            try
            {
             
                string strResponseValue = await XPlatCommon.GetAuthorizedData("/WO?EmployeeId=" + filter);
                
                // A null result skips HandleResponseIONAPI entirely, so neither the list nor the
                // busy overlay is touched.
                if (strResponseValue != null)
                {
                    HandleResponseIONAPI(strResponseValue);
                }
                 
             

            }
            catch (Exception ex)
            {
                llBusyView.Visibility = ViewStates.Gone;
                bool gotologin = false;
                var dlg = CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(ex, ref gotologin), this, false);
                dlg.DismissEvent += (sender, e) =>
                {
                    if (gotologin)
                    {
                        CommonFunctions.RedirectToLogin(this, "");
                    }
                };

            }
        }
        /// <summary>
        /// Shows unassigned tasks by loading with an empty EmployeeId filter. The button drawables
        /// are set as the reverse of DefaultToAssigned.
        /// </summary>
        void DefaultToUnassgined()
        {
            Button btnMywo = FindViewById<Button>(Resource.Id.btnMe);
            Button btnUnasigned = FindViewById<Button>(Resource.Id.btnUnAssigned);
            btnMywo.SetBackgroundResource(Resource.Drawable.hybrid_left_button_focus);
            btnUnasigned.SetBackgroundResource(Resource.Drawable.hybrid_left_button);
            llBusyView.Visibility = ViewStates.Visible;

           
            // The same UseMingle test as in DefaultToAssigned picks which loader is used.
            if (CommonFunctions.UseMingle(this))
            {
                SetupScreenIONAPI("");
            }
            else
            {
                SetupScreen("");
            }

        }

        /// <summary>
        /// OnResume runs after OnStart, so this reset of the segment buttons comes after the first
        /// load has been started.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            DefaulttoManageTasks();
        }

        /// <summary>
        /// Loads the signed-in employee's tasks. If the employee ID is empty, the fixed literal is
        /// sent as the filter instead, so the request never matches the empty filter that selects
        /// unassigned tasks.
        /// </summary>
        void DefaultToAssigned()
        {
            Button btnMywo = FindViewById<Button>(Resource.Id.btnMe);
            Button btnUnasigned = FindViewById<Button>(Resource.Id.btnUnAssigned);
            btnUnasigned.SetBackgroundResource(Resource.Drawable.hybrid_left_button_focus);
            btnMywo.SetBackgroundResource(Resource.Drawable.hybrid_left_button);
            llBusyView.Visibility = ViewStates.Visible;

            
            if (CommonFunctions.UseMingle(this))
            {
                SetupScreenIONAPI((CommonFunctions.EmployeeID(this) == "")? "__d.u.m.m.y__":CommonFunctions.EmployeeID(this));
            }
            else
            {
                SetupScreen((CommonFunctions.EmployeeID(this) == "") ? "__d.u.m.m.y__" : CommonFunctions.EmployeeID(this));
            }
        }

        /// <summary>
        /// Dispatches on the clicked button's lower-cased text: "unassigned" and "me" pick the
        /// filter. Any other text does nothing.
        /// </summary>
        void FilterTasks(object sender, EventArgs e)
        {
            switch (((TextView)sender).Text.ToLower())
            {
                case "unassigned":
                    DefaultToUnassgined();
                    break;
                case "me":
                    DefaultToAssigned();
                    break;
                    
            }

        }
        /// <summary>
        /// Handler for the Work Orders segment. "work orders" opens the property list and "tasks"
        /// reloads the employee's own tasks.
        /// </summary>
        void GoToSelectProperty(object sender, EventArgs e)
        {
            switch (((TextView)sender).Text.ToLower())
            {
                case "work orders":
                    ShowSelectProperty();
                    break;
                    case "tasks":
                    DefaultToAssigned();
                    break;

            }
        }
        /// <summary>
        /// Runs only when the segment control exists, that is, for Web API versions above 1. It
        /// gives the two segment buttons the reverse drawables of ShowSelectProperty.
        /// </summary>
        void DefaulttoManageTasks()
        {
            if (GlobalDataStorage.PeldevioWebAPIVersion > 1)
            {
                Button btnws = FindViewById<Button>(Resource.Id.btnTaskSegment);
                Button btnws1 = FindViewById<Button>(Resource.Id.btnWOSegment);
                btnws.SetBackgroundResource(Resource.Drawable.hybrid_left_button);
                btnws1.SetBackgroundResource(Resource.Drawable.hybrid_left_button_focus);
            }
        }

        /// <summary>
        /// Swaps the segment button drawables and then opens PropertyList. The "manage" extra is
        /// passed so PropertyList can tell which screen called it.
        /// </summary>
        void ShowSelectProperty()
        {
            Button btnws = FindViewById<Button>(Resource.Id.btnTaskSegment);
            Button btnws1 = FindViewById<Button>(Resource.Id.btnWOSegment);
            btnws.SetBackgroundResource(Resource.Drawable.hybrid_left_button_focus);
            btnws1.SetBackgroundResource(Resource.Drawable.hybrid_left_button);


            Intent intent = new Intent(this, typeof(PropertyList));
            intent.PutExtra("CalledFrom", "manage");
            // With ClearTop, if a PropertyList is already in the back stack, the activities above
            // it are finished instead of a second copy being stacked.
            intent.AddFlags(ActivityFlags.ClearTop);
            this.StartActivity(intent);
        }

        /// <summary>
        /// Opens CloseTask for the tapped row. It passes the work-order header GUID, the detail
        /// GUID and the employee GUID as string extras.
        /// </summary>
        void HandleItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // e.Position indexes objWOTasks directly. This works because the adapter was built
            // from that same list and GetItemId returns the position.
            string WOheaderGuid = objWOTasks[e.Position].HeaderGUID;
            string WOdetailGuid = objWOTasks[e.Position].DetailGUID;
            string strempguid = objWOTasks[e.Position].EmployeeGUID;



            Intent intent = new Intent(this, typeof(CloseTask));
            intent.PutExtra("woheaderkey", WOheaderGuid);
            intent.PutExtra("wodetailkey", WOdetailGuid);
            intent.PutExtra("employeekey", strempguid);
            intent.AddFlags(ActivityFlags.ClearTop);
            this.StartActivity(intent);
        }
    }

    /// <summary>
    /// Adapter that draws one row per task from the list it was given. Item IDs are simply row
    /// positions.
    /// </summary>
    public class WOTaskAdapter : BaseAdapter<Tasks>
    {

        Activity context;

        /// <summary>
        /// The list reference passed in by the activity. Rows are read from it live, so it is not
        /// copied.
        /// </summary>
        public List<Tasks> WOTasks;

        public WOTaskAdapter(Activity context, List<Tasks> allWOTasks)
        {
            this.context = context;
            this.WOTasks = allWOTasks;
        }

        public override int Count
        {
            get { return WOTasks.Count; }
        }

        public override long GetItemId(int position)
        {
            // The row position is returned as the ID, so IDs change whenever the list is replaced.
            return position;
        }

        public override Tasks this[int position]
        {
            get { return WOTasks[position]; }
        }


        /// <summary>
        /// Fills a row with a title, property, location, creation date, description and priority.
        /// The title is built as "WONumber: WOTitle: TaskTitle".
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {

            var item = WOTasks[position];

            View view = convertView;
            // A recycled view is reused only if it is a LinearLayout. Otherwise wotaskitem is
            // inflated with attachToRoot false, so the ListView adds the row itself.
            if (view == null || !(view is LinearLayout)) // otherwise re-use an existing (if it's have the same row layout as the one we gonna inflating here)
                view = context.LayoutInflater.Inflate(Resource.Layout.wotaskitem, parent, false);



            (view.FindViewById(Resource.Id.txttasktitle) as TextView).SetText(item.WONumber.ToString() + ": " + item.WOTitle + ": " + item.TaskTitle.ToString(), TextView.BufferType.Normal);
            (view.FindViewById(Resource.Id.txtproperty) as TextView).SetText(item.PropertyName, TextView.BufferType.Normal);

            string strUnitId = "";
            string strLoc = "";
            // The unit falls back to Location when UnitId is null or an empty string.
            if (item.UnitId != null)
            {
                strUnitId = item.UnitId.ToString();
            }
            if (strUnitId == "")
            {
                strUnitId = item.Location.ToString();
            }

            // A building ID turns the text into "Unit: building-unit". For example, BldgId A with
            // UnitId 101 gives "Unit: A-101". Without a building ID, UnitId null and Location
            // Lobby give "Location: Lobby".
            if (item.BldgId != null)
            {
                strLoc = "Unit: " + item.BldgId.ToString() + "-" + strUnitId;
            }

            else
            {
                strLoc = "Location: " + strUnitId;
            }
            ((TextView)view.FindViewById(Resource.Id.txtpropertyname)).SetText(strLoc, TextView.BufferType.Normal);

            string strOpenDate = "";

            // TaskCreated is parsed with the current culture's rules. It is then shown as
            // abbreviated weekday, abbreviated month, two-digit day, year, and 12-hour time with
            // an AM/PM marker.
            strOpenDate = DateTime.Parse(item.TaskCreated).ToString("ddd, MMM dd yyyy, hh:mm tt") ?? "";

            ((TextView)view.FindViewById(Resource.Id.txtentereddate)).SetText(strOpenDate, TextView.BufferType.Normal);

            strOpenDate = "";
            string strTaskDesc = "";
            // A null description and one that is empty or all whitespace both show the same
            // fallback text.
            if (item.TaskDesc == null)
            {
                strTaskDesc = "(Description not provided. Review Details)";
               
            }
            else
            {
                strTaskDesc = item.TaskDesc.ToString();
            }
            if (strTaskDesc.Trim() == "")
            {
                strTaskDesc = "(Description not provided. Review Details)";
            }
            ((TextView)view.FindViewById(Resource.Id.txtdescription)).SetText(strTaskDesc, TextView.BufferType.Normal);

            string strPriority = "";
            var image = view.FindViewById<ImageView>(Resource.Id.imgpriority);
            var priority = view.FindViewById<TextView>(Resource.Id.txtpriority);
            // Priority is compared as text: "0" is emergency, "1" high, "2" medium and "3" low.
            // Each sets its own drawable, label and colour. Any other value leaves the label empty
            // and sets neither the image nor the colour.
            switch (item.Priority.ToString().ToLower())
            {

                case "0":
                    image.SetBackgroundResource(Resource.Drawable.hybrid_priority_emergency);
                    strPriority = "EMERGENCY";
                    priority.SetTextColor(context.Resources.GetColorStateList(Resource.Color.priority_emergency));
                    break;
                case "1":
                    image.SetBackgroundResource(Resource.Drawable.hybrid_priority_high);
                    strPriority = "HIGH";
                    priority.SetTextColor(context.Resources.GetColorStateList(Resource.Color.priority_high));
                    break;
                case "2":
                    image.SetBackgroundResource(Resource.Drawable.hybrid_priority_med);
                    strPriority = "MEDIUM";
                    priority.SetTextColor(context.Resources.GetColorStateList(Resource.Color.priority_medium));
                    break;
                case "3":
                    image.SetBackgroundResource(Resource.Drawable.hybrid_priority_low);
                    strPriority = "LOW";
                    priority.SetTextColor(context.Resources.GetColorStateList(Resource.Color.priority_low));
                    break;
            }
            // The label is always set, to an empty string if the priority matched none of the
            // cases.
            priority.SetText(strPriority, TextView.BufferType.Normal);

            return view;
        }
    }
}

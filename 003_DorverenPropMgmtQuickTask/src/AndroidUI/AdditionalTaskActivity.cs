/*
 * Shows an editor for one additional work order task, which arrives from the calling screen as a
 * JSON string in the "woadditionaltaskobject" extra and is deserialized into currTask. Text fields
 * write straight into currTask as the user types. The type, item, problem and assigned-to fields
 * are filled by starting LookUpActivity for a result and copying the returned id and value back in
 * OnActivityResult. The lookups form a chain: item needs a type and problem needs an item, and
 * choosing a new type or item clears the choices below it. Saving checks the three required keys,
 * serializes currTask back to JSON and returns it with the task index as an Ok result.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Runtime.Serialization.Json;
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
    [Activity(Label = "")]
    public class AdditionalTaskActivity : QuickTaskBaseActivity
    {
        /// <summary>
        /// Read from the intent on create and sent back unchanged with the saved task; stays -1
        /// when the extra is absent.
        /// </summary>
        int CurrentTaskIndex = -1;
        string workorderheader = "";
        string PID = "";
        /// <summary>
        /// Replaced in OnCreate by the "AddEditView" extra. InitializeScreen compares it with
        /// "edit", and any other value, including null or "A", opens the blank new-task form.
        /// </summary>
        string AddEditView = "A";
        LinearLayout llBusyView, atscreen;
        /// <summary>
        /// Request codes passed to StartActivityForResult; OnActivityResult uses them to decide
        /// which field a lookup result belongs to.
        /// </summary>
        const int TYPE_LOOKUP_REQUEST = 1, ITEM_LOOKUP_REQUEST = 2, PROBLEM_LOOKUP_REQUEST = 3, ASSIGNEDTO_LOOKUP_REQUEST = 4;
        /// <summary>
        /// The one task object that every handler reads and writes, and the object serialized back
        /// to the caller on save.
        /// </summary>
        WOAdditionalTask currTask;
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.additionaltask);
            this.CurrentTaskIndex = Intent.GetIntExtra("currentttaskindex", -1);
            this.workorderheader = Intent.GetStringExtra("workorderheader");
            this.AddEditView = Intent.GetStringExtra("AddEditView");
            this.PID = Intent.GetStringExtra("propertyid");
            string wotaskobj = Intent.GetStringExtra("woadditionaltaskobject");
            // The incoming task is read with DataContractJsonSerializer, the same serializer used
            // on save, so the JSON written back has the same shape. The extra must be present,
            // because Encoding.GetBytes throws on a null string.
            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(WOAdditionalTask));
            MemoryStream mem = new MemoryStream(Encoding.UTF8.GetBytes(wotaskobj));

            this.currTask = (WOAdditionalTask)ser.ReadObject(mem);

            // Any mode other than "i" is forced to "e", so later code only ever sees these two
            // values.
            if (currTask.mode != "i")
            {
                currTask.mode = "e";
            }
            
            // Must run after currTask is set, since SetupScreen and the control handlers read it.
            InitializeScreen();
            this.ActionBar.SetIcon(Android.Resource.Color.Transparent);
        }

        private void InitializeScreen()
        {
            this.llBusyView = null;

            // The busy view is shown first. It is hidden once the form is ready, either in the
            // else branch below or in SetupScreen, including SetupScreen's error path.
            this.llBusyView = FindViewById(Resource.Id.loadingapp) as LinearLayout;
            this.atscreen = this.FindViewById<LinearLayout>(Resource.Id.additionaltaskdetails);
            this.llBusyView.Visibility = ViewStates.Visible;

            // Runs in both branches, so the lookups, text handlers and save button are wired for
            // new and edited tasks alike.
            this.SetupScreenControls();
            CommonFunctions.CustomizeActionBar(this, "Work Order Task", false);
            CommonFunctions.SetFieldValue(this, Resource.Id.wodetails, "WORK ORDER: " + this.workorderheader.ToUpper(), "textview");

            // Only an AddEditView of exactly "edit" copies currTask's values into the fields;
            // otherwise the form shows empty under a "*new*" title.
            if (this.AddEditView == "edit")
            {
                SetupScreen();
            }
            else
            {
                this.atscreen.Visibility = ViewStates.Visible;
                this.llBusyView.Visibility = ViewStates.Gone;
                CommonFunctions.CustomizeActionBar(this, "Work Order Task(*new*)", false);
            }
        }

        private void SetupScreen()
        {
            try
            {
                CommonFunctions.SetFieldValue(this, Resource.Id.ATAsseetTitle, this.currTask.TaskTitle, "edittext");
                CommonFunctions.SetFieldValue(this, Resource.Id.ATAsseetDesc, this.currTask.TaskDesc, "edittext");
                CommonFunctions.SetFieldValue(this, Resource.Id.ATAsseetComment, this.currTask.TaskComment, "edittext");
                CommonFunctions.SetFieldValue(this, Resource.Id.typeLookupValue, this.currTask.TypeValue, "textview");
                CommonFunctions.SetFieldValue(this, Resource.Id.itemLookupValue, this.currTask.ItemValue, "textview");
                CommonFunctions.SetFieldValue(this, Resource.Id.probLookupValue, this.currTask.ProblemValue, "textview");
                CommonFunctions.SetFieldValue(this, Resource.Id.assignedTo, this.currTask.AssignedToValue, "textview");
                // OnCreate has reduced mode to "i" or "e": "i" gives the title "*new*" and "e"
                // gives "*edit*".
                CommonFunctions.CustomizeActionBar(this, "Work Order Task(" + (currTask.mode == "i" ? "*new*" : "*edit*") + ")", false);
                this.atscreen.Visibility = ViewStates.Visible;
                this.llBusyView.Visibility = ViewStates.Gone;
            }
            catch (Exception ex)
            {
                // On failure the busy view is hidden and the error text is shown. Dismissing the
                // message sends the user to login only when GetErrorMessage has set gotologin.
                this.llBusyView.Visibility = ViewStates.Gone;
                bool gotologin = false;
                CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(ex, ref gotologin), this, false).DismissEvent += (sender, e) =>
                {
                    if (gotologin)
                    {
                        CommonFunctions.RedirectToLogin(this);
                    }
                };
            }
        }

        private void SetupScreenControls()
        {
            LinearLayout WO_Type = FindViewById<LinearLayout>(Resource.Id.LLWOType);
            // Each lookup row gets the edit-text background and opens its own lookup when clicked.
            WO_Type.SetBackgroundResource(Dorveren.PropMgmt.QuickTask.AndroidUI.Resource.Drawable.edit_text_holo_light);
            WO_Type.Click += WorkOrderTypeLookUp;

            LinearLayout WO_Item = FindViewById<LinearLayout>(Resource.Id.LLWOItem);
            WO_Item.SetBackgroundResource(Dorveren.PropMgmt.QuickTask.AndroidUI.Resource.Drawable.edit_text_holo_light);
            WO_Item.Click += WorkOrderItemLookUp;

            LinearLayout WO_Prob = FindViewById<LinearLayout>(Resource.Id.LLWOProb);
            WO_Prob.SetBackgroundResource(Dorveren.PropMgmt.QuickTask.AndroidUI.Resource.Drawable.edit_text_holo_light);
            WO_Prob.Click += WorkOrderProblemLookUp;

            LinearLayout WO_AssignedTo = FindViewById<LinearLayout>(Resource.Id.LLAssignedTo);
            WO_AssignedTo.SetBackgroundResource(Dorveren.PropMgmt.QuickTask.AndroidUI.Resource.Drawable.edit_text_holo_light);
            WO_AssignedTo.Click += this.AssignedToLookUp;
            // When the stored web API version is below 2, the assigned-to row and its separator
            // view are hidden, so no assigned-to lookup can be started.
            if (GlobalDataStorage.PeldevioWebAPIVersion < 2)
            {
                WO_AssignedTo.Visibility = ViewStates.Gone;
                FindViewById<View>(Resource.Id.viewassignto).Visibility = ViewStates.Gone;
            }

            // Every text change is written to currTask, so currTask holds the current text
            // whenever save runs.
            this.FindViewById<EditText>(Resource.Id.ATAsseetTitle).TextChanged += new EventHandler<Android.Text.TextChangedEventArgs>(ATTaskTitleChanged);
            this.FindViewById<EditText>(Resource.Id.ATAsseetDesc).TextChanged += new EventHandler<Android.Text.TextChangedEventArgs>(ATTaskDescChanged);
            this.FindViewById<EditText>(Resource.Id.ATAsseetComment).TextChanged += new EventHandler<Android.Text.TextChangedEventArgs>(ATTaskCommentChanged);

            this.FindViewById<Button>(Resource.Id.ATSaveButton).Click += this.saveAdditionalWOTask;
        }

        private void saveAdditionalWOTask(object sender, EventArgs e)
        {
            if (this.ValidateData())
            {
                // Only an empty string triggers a built title; a null title is saved as null. For
                // example, problem "Leak", type "Plumbing" and item "Sink" give "Leak
                // (Plumbing-Sink)". The parts are display values, whose keys ValidateData has just
                // checked.
                string strtasktitle = currTask.TaskTitle;
                if (strtasktitle == "")
                {
                    strtasktitle = currTask.ProblemValue + " (" + currTask.TypeValue + "-" + currTask.ItemValue + ")";
                }
                currTask.TaskTitle = strtasktitle;
                Intent data = new Intent();
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(WOAdditionalTask));
                // The stream is rewound to position 0 after writing; without that step ReadToEnd
                // would start at the end and return an empty string.
                MemoryStream mem = new MemoryStream();
                ser.WriteObject(mem, currTask);
                mem.Position = 0;
                string wotaskobj = new StreamReader(mem).ReadToEnd();
                data.PutExtra("woadditionaltaskobject", wotaskobj);
                data.PutExtra("currenttaskindex", this.CurrentTaskIndex);
                // The caller receives the serialized task and the unchanged index with an Ok
                // result, and Finish then closes this screen.
                SetResult(Result.Ok, data);
                Finish();
            }
        }
        private void ATTaskCommentChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            currTask.TaskComment = ((TextView)sender).Text;
        }
        private void ATTaskDescChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            currTask.TaskDesc = ((TextView)sender).Text;
        }
        private void ATTaskTitleChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            currTask.TaskTitle = ((TextView)sender).Text;
        }
        #region --some helper functions
        /// <summary>
        /// Checks the required keys in the order type, item, problem and reports only the first one
        /// missing; null and empty both count as missing. Assigned-to is optional.
        /// </summary>
        private bool ValidateData()
        {
            string errormessage = "";

            if (currTask.TypeKey == null || currTask.TypeKey == "")
            {
                errormessage = "Please specify work order type.";
            }
            else if (currTask.ItemKey == null || currTask.ItemKey == "")
            {
                errormessage = "Please specify work order item.";
            }
            else if (currTask.ProblemKey == null || currTask.ProblemKey == "")
            {
                errormessage = "Please specify work order problem.";
            }

            if (errormessage != "")
            {
                CommonFunctions.ShowMessage(errormessage, this, false);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Besides the field's current id and value, every call also sends the current type key,
        /// item key and property id, so the lookup screen always receives the parent selections.
        /// </summary>
        private void CallLookup(string lookupcode, string callerscreen, string incomingid, string incomingvalue, int requestcode)
        {
            Intent lookupInt = new Intent(this, typeof(LookUpActivity));
            lookupInt.PutExtra("LookupCode", lookupcode);
            lookupInt.PutExtra("CallerScreen", callerscreen);
            lookupInt.PutExtra("incomingid", incomingid);
            lookupInt.PutExtra("incomingvalue", incomingvalue);
            lookupInt.PutExtra("typeguid", currTask.TypeKey);
            lookupInt.PutExtra("itemguid", currTask.ItemKey);
            lookupInt.PutExtra("propertyid", PID);
            lookupInt.AddFlags(ActivityFlags.ClearTop);
            StartActivityForResult(lookupInt, requestcode);
        }

        private void WorkOrderTypeLookUp(object sender, EventArgs e)
        {
            // Null keys and values are passed as empty strings, so the lookup always receives
            // strings.
            CallLookup("type", "WOT", currTask.TypeKey == null ? "" : currTask.TypeKey, currTask.TypeValue == null ? "" : currTask.TypeValue, TYPE_LOOKUP_REQUEST);
        }

        private void WorkOrderItemLookUp(object sender, EventArgs e)
        {
            // The item lookup is refused until a type key is set; the problem lookup below
            // likewise needs an item key.
            if (currTask.TypeKey != null && currTask.TypeKey != "")
            {
                CallLookup("item", "WOT", currTask.ItemKey == null ? "" : currTask.ItemKey, currTask.ItemValue == null ? "" : currTask.ItemValue, ITEM_LOOKUP_REQUEST);
            }
            else
            {
                CommonFunctions.ShowMessage("Please specify the work order task type first.", this, false);
            }
        }

        private void WorkOrderProblemLookUp(object sender, EventArgs e)
        {
            if (currTask.ItemKey != null && currTask.ItemKey != "")
            {
                CallLookup("problem", "WOT", currTask.ProblemKey == null ? "" : currTask.ProblemKey, currTask.ProblemValue == null ? "" : currTask.ProblemValue, PROBLEM_LOOKUP_REQUEST);
            }
            else
            {
                CommonFunctions.ShowMessage("Please specify the work order task item first.", this, false);
            }
        }

        private void AssignedToLookUp(object sender, EventArgs e)
        {
            CallLookup("assignedto", "WOT", currTask.AssignedToKey == null ? "" : currTask.AssignedToKey, currTask.AssignedToValue == null ? "" : currTask.AssignedToValue, ASSIGNEDTO_LOOKUP_REQUEST);
        }

        #region callbacks on return from lookups

        /// <summary>
        /// Canceled or other non-Ok results leave currTask and the fields unchanged.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (resultCode == Result.Ok)
            {
                // Every lookup returns its choice in the "id" and "value" extras.
                string lookupid = data.GetStringExtra("id");
                string lookupvalue = data.GetStringExtra("value");
                switch (requestCode)
                {
                    // A new type invalidates the item and problem chosen under the old one, so
                    // both are cleared in currTask and on screen; ValidateData then asks for them
                    // again.
                    case TYPE_LOOKUP_REQUEST:
                        currTask.TypeKey = lookupid;
                        currTask.TypeValue = lookupvalue;
                        currTask.ItemKey = null;
                        currTask.ItemValue = null;
                        currTask.ProblemKey = null;
                        currTask.ProblemValue = null;

                        CommonFunctions.SetFieldValue(this, Resource.Id.typeLookupValue, this.currTask.TypeValue, "textview");
                        CommonFunctions.SetFieldValue(this, Resource.Id.itemLookupValue, "", "textview");
                        CommonFunctions.SetFieldValue(this, Resource.Id.probLookupValue, "", "textview");

                        break;
                    // A new item clears only the problem and keeps the type.
                    case ITEM_LOOKUP_REQUEST:
                        currTask.ItemKey = lookupid;
                        currTask.ItemValue = lookupvalue;
                        currTask.ProblemKey = null;
                        currTask.ProblemValue = null;

                        CommonFunctions.SetFieldValue(this, Resource.Id.itemLookupValue, this.currTask.ItemValue, "textview");
                        CommonFunctions.SetFieldValue(this, Resource.Id.probLookupValue, "", "textview");

                        break;
                    case PROBLEM_LOOKUP_REQUEST:
                        currTask.ProblemKey = lookupid;
                        currTask.ProblemValue = lookupvalue;

                        CommonFunctions.SetFieldValue(this, Resource.Id.probLookupValue, this.currTask.ProblemValue, "textview");
                        break;
                    // Assigned-to is outside the type, item and problem chain and clears nothing.
                    case ASSIGNEDTO_LOOKUP_REQUEST:
                        currTask.AssignedToKey = lookupid;
                        currTask.AssignedToValue = lookupvalue;
                        CommonFunctions.SetFieldValue(this, Resource.Id.assignedTo, this.currTask.AssignedToValue, "textview");
                        break;
                    // Unknown request codes are ignored.
                    default:
                        break;
                }
            }
        }
        #endregion

        #endregion
    }
}

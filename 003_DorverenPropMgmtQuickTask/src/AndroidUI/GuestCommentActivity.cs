/*
 * Edits one guest comment passed in as JSON and sends it back as JSON to the calling activity.
 * OnCreate reads the comment, its index and the add/edit flag from the Intent. InitializeScreen
 * then wires the controls and, for "edit", fills them from the comment. The description box and
 * the date picker write straight into the shared currComment, so saving only has to serialize that
 * object. Saving runs ValidateData first; on success it sets Result.Ok with the comment and its
 * unchanged index, then finishes.
 */
using System;
using System.Globalization;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using Dorveren.PropMgmt.QuickTask.Shared;

namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
    [Activity(Label = "")]
    public partial class GuestCommentActivity : QuickTaskBaseActivity
    {
        #region  //    Variable Declartions

        private LinearLayout llBusyView;
        private LinearLayout guestcommentscreen;
        /// <summary>
        /// Read from the Intent and sent back untouched with the saved comment; stays -1 when the
        /// caller sent no index.
        /// </summary>
        int CurrentCommentIndex = -1;
        /// <summary>
        /// Replaced in OnCreate by the Intent value. Only the exact string "edit" loads stored
        /// values; anything else, including a missing extra, opens the blank add view.
        /// </summary>
        string AddEditView = "A";

        Dorveren.PropMgmt.QuickTask.Model.GCComment currComment;

        /// <summary>
        /// Dialog id used by ShowDialog, OnCreateDialog, OnDateDialogDone, UpdateDate and
        /// RemoveDialog; they match on this one value.
        /// </summary>
        const int COMMENT_DATE = 0;

        #endregion

        protected override void OnCreate(Bundle bundle)
        {

            base.OnCreate(bundle);

            SetContentView(Resource.Layout.GuestComment);

            CurrentCommentIndex = Intent.GetIntExtra("currentcommentindex", -1);
            AddEditView = Intent.GetStringExtra("AddEditView");
            string comment = Intent.GetStringExtra("guestcommentobject");

            var DCS = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(Dorveren.PropMgmt.QuickTask.Model.GCComment));
            var mstream = new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(comment));
            // The JSON is deserialized into a fresh object, so edits made here reach the caller
            // only through the returned extra.
            currComment = (Dorveren.PropMgmt.QuickTask.Model.GCComment)DCS.ReadObject(mstream);
            // Any mode but "i" is set to "e", so the object sent back carries one of these two
            // values.
            if (currComment.mode != "i") { currComment.mode = "e"; }

            InitializeScreen();

            ActionBar.SetIcon(Android.Resource.Color.Transparent);

        }

        private void InitializeScreen()
        {
            //to load busy circle animation
            llBusyView = null;
            llBusyView = FindViewById<LinearLayout>(Resource.Id.llBusy);
            guestcommentscreen = FindViewById<LinearLayout>(Resource.Id.guestcommentscreen);


            llBusyView.Visibility = ViewStates.Visible;

            // Controls are wired and the label is given today's or the stored date first; in edit
            // mode SetupScreen then overwrites them. The busy view stays up until one of the
            // branches reveals the form.
            SetupScreenControls();
            CommonFunctions.CustomizeActionBar(this, "Comment Details", false);
            if (AddEditView == "edit")
            {
                SetupScreen();
            }
            else
            {
                guestcommentscreen.Visibility = ViewStates.Visible;
                llBusyView.Visibility = ViewStates.Gone;
                CommonFunctions.CustomizeActionBar(this, "Comment Details(*new*)", false);
            }


        }

        void SetupScreen()
        {

            try
            {
                // An empty CommentDate keeps today's date that SetupScreenControls put in the label.
                // A stored date must parse here; a failure falls into the catch, which hides the
                // busy view but leaves the form hidden.
                if ((currComment.CommentDate ?? "") != "")
                    CommonFunctions.SetFieldValue(this, Resource.Id.tvcommentdate, GuestCardsCommon.ParseStoredDate(currComment.CommentDate).ToString("D"), "textview");
                CommonFunctions.SetFieldValue(this, Resource.Id.etcommentdesc, currComment.CommentDesc, "edittext");

                guestcommentscreen.Visibility = ViewStates.Visible;
                llBusyView.Visibility = ViewStates.Gone;
            }
            catch (Exception ex)
            {
                llBusyView.Visibility = ViewStates.Gone;
                bool gotologin = false;
                var message = CommonFunctions.GetErrorMessage(ex, ref gotologin);
                // GetErrorMessage sets gotologin, and the redirect waits until the user closes the
                // message.
                CommonFunctions.ShowMessage(message, this, false).DismissEvent += (sender, e) =>
                {
                    if (gotologin)
                    {
                        CommonFunctions.RedirectToLogin(this, "");
                    }
                };
            }
        }

        #region Screen Events


        private void SetupScreenControls()
        {

            // Every keystroke copies the text into currComment, so saveGuestComment and
            // ValidateData read the object rather than the field.
            FindViewById<EditText>(Resource.Id.etcommentdesc).TextChanged += (sender, e) =>
            {
                currComment.CommentDesc = ((EditText)sender).Text;
            };


            var btncommentdate = FindViewById<LinearLayout>(Resource.Id.lldate);
            btncommentdate.SetBackgroundResource(Resource.Drawable.LLBorderBottom);
            btncommentdate.Click += (sender, e) =>
            {
                ShowDialog(GuestCommentActivity.COMMENT_DATE);
            };
            //If the GuestCommentDate is null, set the CommentDate to SysDate
            string assignDateTime = "";
            // The label shows the stored date in long form, or today when CommentDate is null or
            // empty. CommentDate itself stays empty until a date is picked.
            if ((currComment.CommentDate ?? "") != "")
            {
                DateTime currdt;
                currdt = GuestCardsCommon.ParseStoredDate(currComment.CommentDate.ToString());
                assignDateTime = currdt.ToString("D");
            }

            if (assignDateTime == "")
            {
                DateTime currdt;
                currdt = System.DateTime.Now;
                // Round-trips the current time through a string in the current culture before it
                // is formatted as a long date.
                currdt = DateTime.Parse(currdt.ToString());
                assignDateTime = currdt.ToString("D");
            }
            CommonFunctions.SetFieldValue(this, Resource.Id.tvcommentdate, assignDateTime, "textview");



            var btnsave = FindViewById<Button>(Resource.Id.btnsavecomment);
            btnsave.Click += new EventHandler(saveGuestComment);

        }
        protected override Dialog OnCreateDialog(int id)
        {
            string selDate = "";
            // Only COMMENT_DATE picks up a stored date. The picker takes a zero-based month, so a
            // parsed month 3 is passed as 2.
            if (id == COMMENT_DATE) { selDate = currComment.CommentDate; }
            // With no date set the picker opens on today, formatted MM/dd/yyyy so ParseStoredDate
            // below reads it back month first.
            selDate = (selDate ?? "") == "" ? string.Format(CultureInfo.InvariantCulture, "{0:MM/dd/yyyy}", System.DateTime.Now) : selDate;

            //instantiate a new date dialog
            DatePickerDialog dpdialog = new DatePickerDialog(this, OnDateSet, GuestCardsCommon.ParseStoredDate(selDate).Year, GuestCardsCommon.ParseStoredDate(selDate).Month - 1, GuestCardsCommon.ParseStoredDate(selDate).Day);
            //set both done and cancel buttons implicitly
            dpdialog.SetButton("Done", (sender, e) => { OnDateDialogDone(sender, id); });
            dpdialog.SetButton2("Cancel", OnDateDialogCancel);

            return dpdialog;
        }

        // This function will be called when an item in the DatePicker is selected
        void OnDateSet(object sender, DatePickerDialog.DateSetEventArgs e)
        {
        }
        void OnDateDialogDone(object sender, int dialogId)
        {
            if (dialogId == GuestCommentActivity.COMMENT_DATE)
            {
                // Stores the picked day as MM/dd/yyyy in the invariant culture, the form that
                // OnCreateDialog and UpdateDate read back with ParseStoredDate.
                currComment.CommentDate = string.Format(CultureInfo.InvariantCulture, "{0:MM/dd/yyyy}", ((DatePickerDialog)sender).DatePicker.DateTime);
            }

            UpdateDate(dialogId);
        }

        void OnDateDialogCancel(object sender, DialogClickEventArgs e)
        {
            ((Dialog)sender).Cancel();
            // Android keeps a dialog built by OnCreateDialog for reuse; removing it makes the next
            // ShowDialog rebuild the picker from CommentDate.
            RemoveDialog(GuestCommentActivity.COMMENT_DATE);
        }

        void UpdateDate(int dialogId)
        {
            if (dialogId == GuestCommentActivity.COMMENT_DATE)
            {
                CommonFunctions.SetFieldValue(this, Resource.Id.tvcommentdate, GuestCardsCommon.ParseStoredDate(currComment.CommentDate).ToString("D"), "textview");
            }
        }

        void saveGuestComment(object sender, EventArgs e)
        {
            if (ValidateData())
            {
                Intent returnIntent = new Intent();

                var mstream = new System.IO.MemoryStream();
                var DCS = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(Dorveren.PropMgmt.QuickTask.Model.GCComment));
                DCS.WriteObject(mstream, currComment);
                // Rewinds the stream that WriteObject left at its end; without this the reader
                // would return an empty string.
                mstream.Position = 0;
                string result = (new System.IO.StreamReader(mstream)).ReadToEnd();

                returnIntent.PutExtra("guestcommentobject", result);
                // The index goes back exactly as it arrived in OnCreate.
                returnIntent.PutExtra("currentcommentindex", CurrentCommentIndex);

                SetResult(Result.Ok, returnIntent);
                Finish();
            }
        }

        bool ValidateData()
        {
            string validate = "";

            // Only the description is checked; an empty CommentDate passes.
            if (currComment.CommentDesc == null || currComment.CommentDesc == "")
            {
                validate = "Please specify the comment description.";
            }



            if (validate != "")
            {
                CommonFunctions.ShowMessage(validate, this, false);

                return false;
            }

            return true;
        }

        #endregion                     

    }
}

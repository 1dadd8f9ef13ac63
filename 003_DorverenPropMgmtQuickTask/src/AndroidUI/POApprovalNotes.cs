/*
 * Collects sign-off notes for one purchase order and sends an approve, deny or revise decision for
 * it to the server. OnCreate reads the PO key and a one-letter action ("a", "d" or "r") from
 * intent extras. Each time the screen starts, SetupScreen sets the title and button from that
 * action. A tap goes through a yes/no confirmation before ActAfterConfirmation saves by one of two
 * routes chosen by CommonFunctions.UseMingle: PostAuthorizedData or a request built by
 * PELDEVIOWebRequest. Both routes end in a Process method that shows the server's reply, and the
 * progress dialog and message text are fields shared by these steps.
 */
using System;
using Dorveren.PropMgmt.QuickTask.Shared;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System.Threading.Tasks;

namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
    [Activity(Label = "")]
    public class POApprovalNotes : QuickTaskBaseActivity
    {
        /// <summary>
        /// Spinner shown while saving. ActAfterConfirmation creates it, and resetscreen or a
        /// Process method dismisses it, so it stays null until the first confirmed save.
        /// </summary>
        ProgressDialog pb;
        /// <summary>
        /// Key of the PO being acted on, read from the "pokeyguid" extra and sent as POKeyGUID in
        /// both save routes.
        /// </summary>
        string SelectedPOKeyGUID = "";
        /// <summary>
        /// One-letter decision from the "action" extra. It picks the labels here and is sent
        /// unchanged as sApproveDeny. Any other value, or a missing extra, matches no case and
        /// leaves the default title and button text.
        /// </summary>
        string action     = "";
        /// <summary>
        /// Text for the next dialog: the server reply after a save, or the text from
        /// GetErrorMessage when a save throws.
        /// </summary>
        string sMessage   = "";

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.poapprovalnote_layout);
            SelectedPOKeyGUID = Intent.GetStringExtra("pokeyguid");
            action = Intent.GetStringExtra("action");
            ActionBar.SetIcon(Android.Resource.Color.Transparent);
        }
        protected override void OnStart()
        {
            base.OnStart();
            SetupScreen();
        }
        private void SetupScreen()
        {
            string sTitle = "Notes";
            var btnApprove = (Button)FindViewById(Resource.Id.confirm_button);

            // Example: action "d" gives the title "Deny Notes", the button text "Deny PO" and the
            // red button background. Action "a" sets no background, so the button keeps the one it
            // already has.
            switch (action)
            {
                case "a":
                    sTitle = "Approve " + sTitle;
                    btnApprove.Text = "Approve PO";
                    break;
                case "d":
                    sTitle = "Deny " + sTitle;
                    btnApprove.Text = "Deny PO";
                    btnApprove.SetBackgroundResource(Resource.Drawable.rounded_corners_button_red);
                    break;
                case "r":
                    sTitle = "Revise " + sTitle;
                    btnApprove.Text = "Revise PO";
                    btnApprove.SetBackgroundResource(Resource.Drawable.rounded_corners_button_red);
                    break;
            }

            CommonFunctions.CustomizeActionBar(this, sTitle, false);
            // OnStart can run more than once, so the handler is removed before it is added again.
            btnApprove.Click -= ActOnPO;
            btnApprove.Click += ActOnPO;
        }
        public void ActOnPO(object sender, EventArgs e)
        {
            string waitmessage = "";
            // The leading and trailing spaces let the same text sit inside two sentences. For "r",
            // the confirmation reads "Are you sure you want to Revise PO?" after TrimEnd, and the
            // spinner title reads "Saving Revise PO Data.".
            switch (action)
            {
                case "a":
                    waitmessage = " Approve PO ";
                    break;
                case "d":
                    waitmessage = " Deny PO ";
                    break;
                case "r":
                    waitmessage = " Revise PO ";
                    break;
            }

            // confirmation first.
            Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(this);
            builder.SetTitle(Resource.String.saveconfirm);
            builder.SetCancelable(false);
            builder.SetMessage("Are you sure you want to" + waitmessage.TrimEnd() + "?");
            // No does nothing further. The dialog is not cancelable, so only these two buttons
            // close it.
            builder.SetNegativeButton("No", (a, d) => { return;});
            builder.SetPositiveButton("Yes", (a, d) => { ActAfterConfirmation(waitmessage); });
            builder.Create().Show();
        }
        /// <summary>
        /// Declared async void because it is started from the dialog's button callback. The awaited
        /// save methods catch exceptions inside their own try blocks and report failure through a
        /// false result.
        /// </summary>
        public async void ActAfterConfirmation(string waitmessage)
        {
            pb = new ProgressDialog(this);
            pb.Indeterminate = true;
            pb.SetProgressStyle(ProgressDialogStyle.Spinner);
            pb.SetTitle("Saving" + waitmessage + "Data.");
            pb.SetMessage("Please wait...");
            pb.Show();

            // A false result from either route sends control to resetscreen, which shows whatever
            // sMessage holds at that point.
            if (CommonFunctions.UseMingle(this))
            {
                bool success = await SavePOActionIONAPI();
                if (!success)
                {
                    resetscreen();
                }
            }
            else
            {
                bool success = await SavePOAction();
                if (!success)
                {
                    resetscreen();
                }
            }
        }
        /// <summary>
        /// Dismisses the spinner if one was created and shows sMessage. The confirm button is left
        /// as it was, so it can be tapped again.
        /// </summary>
        public void resetscreen()
        {
            if (pb != null)
            {
                pb.Dismiss();
            }

            Dialog errormessage = CommonFunctions.ShowMessage(sMessage, this, false);
        }
        public async Task<bool> SavePOActionIONAPI()
        {
            try
            {
                // The notes are read only now, after the user has confirmed, and are sent as the
                // sNotes query value.
                EditText etSignOffNotes = FindViewById<EditText>(Resource.Id.etSignOffNotes);
                // The notes text is escaped, so "&", "#" and spaces reach the server whole.
                string url = "/PO" + "?" + "POKeyGUID=" + SelectedPOKeyGUID + "&" + "sNotes=" + Uri.EscapeDataString(etSignOffNotes.Text) + "&" + "sApproveDeny=" + action;

                // PUT /PO
                var Result = await XPlatCommon.PostAuthorizedData(url, XPlatCommon.HttpContentTypes.JSON, "", "PUT");
                // A null result returns false with sMessage unchanged, so resetscreen shows the
                // value it held before.
                if (Result != null)
                {
                    return ProcessResponseIONAPI(Result.ToString());
                }
                return false;
            }
            catch (Exception exe)
            {
                bool gotologin = false;
                this.sMessage = CommonFunctions.GetErrorMessage(exe, ref gotologin);
                return false;
            }
        }
        /// <summary>
        /// Treats any reply string as the outcome. The string becomes sMessage, the spinner closes
        /// and the confirm button is hidden so it cannot be tapped again. Dismissing the message
        /// then returns to the PO list. This method returns true from its catch as well, so
        /// ActAfterConfirmation does not call resetscreen after an error here.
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
                var btnApprove = FindViewById<Button>(Resource.Id.confirm_button);
                btnApprove.Visibility = ViewStates.Invisible;

                Dialog Dialogview = CommonFunctions.ShowMessage(sMessage, this, false);
                Dialogview.DismissEvent += HandleDismissEvent;
                return true;
            }
            catch (Exception exe)
            {
                bool gotologin = false;
                this.sMessage = CommonFunctions.GetErrorMessage(exe, ref gotologin);
                return true;
            }
        }
        public async Task<bool> SavePOAction()
        {
            try
            {
                EditText etSignOffNotes = FindViewById<EditText>(Resource.Id.etSignOffNotes);

                System.Net.HttpWebRequest request = XPlatCommon.PELDEVIOWebRequest("PUT", "PO",
                                                                                        "POKeyGUID=" + SelectedPOKeyGUID + "&" +
                                                                                        "sNotes=" + Uri.EscapeDataString(etSignOffNotes.Text) + "&" +
                                                                                        "sApproveDeny=" + action,
                                                                                        "application/json",
                                                                                        CommonFunctions.GetCookies(),
                                                                                        CommonFunctions.AMSIURL(this));

                // The request sends no body, so its length is set to zero before the response is
                // awaited.
                request.ContentLength = 0;
                System.Net.HttpWebResponse response = (System.Net.HttpWebResponse) await request.GetResponseAsync();

                // On an invalid session, the login redirect waits until the message is dismissed.
                // Returning false also leads ActAfterConfirmation to call resetscreen.
                if (CommonFunctions.SessionIsNotValid(response))
                {
                    Dialog Dialogview = CommonFunctions.ShowMessage("Invalid session.", this, false);
                    Dialogview.DismissEvent += (sender, e) => { CommonFunctions.RedirectToLogin(this, ""); };
                    return false;
                }
                else
                {
                    return ProcessResponse(response); 
                }
            }
            catch (Exception exe)
            {
                bool gotologin = false;
                this.sMessage = CommonFunctions.GetErrorMessage(exe, ref gotologin);
                return false;
            }
        }
        /// <summary>
        /// Reads the whole response body as text and closes the response. It then follows the same
        /// steps as ProcessResponseIONAPI: show the text, hide the button and go to the PO list
        /// when the message is dismissed.
        /// </summary>
        public bool ProcessResponse(System.Net.HttpWebResponse httpRes)
        {
            try
            {
                var rep = httpRes.GetResponseStream();
                var reader = new System.IO.StreamReader(rep);
                var responsemessage = reader.ReadToEnd();
                httpRes.Close();
                sMessage = responsemessage;
                if (pb != null)
                {
                    pb.Dismiss();
                }
                var btnApprove = FindViewById<Button>(Resource.Id.confirm_button);
                btnApprove.Visibility = ViewStates.Invisible;

                Dialog Dialogview = CommonFunctions.ShowMessage(sMessage, this, false);
                Dialogview.DismissEvent += HandleDismissEvent;
                return true;
            }
            catch (Exception exe)
            {
                bool gotologin = false;
                this.sMessage = CommonFunctions.GetErrorMessage(exe, ref gotologin);
                return true;
            }   
        }
        /// <summary>
        /// Opens POsList. If that activity is already in the task, ReorderToFront brings the
        /// existing instance forward.
        /// </summary>
        private void HandleDismissEvent(object sender, EventArgs e)
        {
            Intent intent = new Intent(this, typeof(POsList));
            //When back button is clicked, it reloads the screen -- the following two lines prevents that
            intent.AddFlags(ActivityFlags.ReorderToFront);
            this.StartActivity(intent);
        }
    }
}

/*
 * Shows an approval menu whose two buttons depend on the approval roles the current session holds.
 * When CommonFunctions.UseMingle is true, two authorized session queries set the GlobalDataStorage
 * role flags before the buttons are wired or hidden. Otherwise the flags keep whatever values they
 * already hold. The purchase-order button opens POsList. The invoice button first fetches a setup
 * answer from InvoiceApi by the same two routes, keeps it in simpleSetup, and hands it to
 * InvoiceAuthActivity. Failures show a message and, when the error handling asks for it, send the
 * user back to login once the message is dismissed.
 */
using System;
using System.Json;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Widget;
using Android.Content.PM;
using Android.Content;
using Android.Views;
using Dorveren.PropMgmt.QuickTask.Shared;

namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
    [Activity(Label = "")]
    public class ApprovalMenu : QuickTaskBaseActivity
    {
        /// <summary>
        /// Busy overlay shown while the screen waits on the server; the error paths check it for
        /// null before hiding it.
        /// </summary>
        private LinearLayout llBusyView;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Create your application here
            SetContentView(Resource.Layout.approvalmenu);
            ActionBar.SetIcon(Android.Resource.Color.Transparent);

            // ProgressBar is displayed when communicating with the server
            llBusyView = null;
            this.llBusyView = FindViewById(Resource.Id.llboxviewbusy) as LinearLayout;

            SetupScreen();
        }

        protected override void OnStart()
        {
            base.OnStart();
            CommonFunctions.CustomizeActionBar(this, "Approve", true);
        }

        /// <summary>
        /// Asks for the two roles one after the other. A "true" answer sets a flag, any other
        /// non-null answer clears it, and a null answer leaves it unchanged. "unauthorized" only
        /// posts a message to the UI thread and does not stop the second query. The method always
        /// returns true.
        /// </summary>
        private async Task<bool> getPermissionsIONAPI()
        {
            var resText = await XPlatCommon.GetAuthorizedData("/session?role=Mobile.Apps.approvepo");
            if (resText != null)
            {
                if (resText == "unauthorized")
                {
                    this.RunOnUiThread(HandleAction);
                }
                GlobalDataStorage.ApprovePOApprovePO = resText == "true" ? true : false;
                // Clearing the invoice flag here means that if the second query then answers null,
                // invoice authorization stays off rather than keeping an older value.
                GlobalDataStorage.ApprovePOAuthorizeInvoice = false;
            }

            resText = await XPlatCommon.GetAuthorizedData("/session?role=Mobile.Apps.authorizeinvoice");
            if (resText != null)
            {
                if (resText == "unauthorized")
                {
                    this.RunOnUiThread(HandleAction);
                }
                GlobalDataStorage.ApprovePOAuthorizeInvoice = resText == "true" ? true : false;
            }

            return true;
        }

        /// <summary>
        /// Runs through RunOnUiThread, because the role queries may resume off the UI thread.
        /// </summary>
        private void HandleAction()
        {
            CommonFunctions.ShowMessage("Not authorized. Invalid session.", this, true);
        }


        /// <summary>
        /// This is async void, so nothing awaits it; any exception from the role queries must be
        /// caught here or it escapes the activity.
        /// </summary>
        private async void SetupScreen()
        {
            llBusyView.Visibility = ViewStates.Visible;
            try
            {
                var rslt = false;
                if (CommonFunctions.UseMingle(this))
                {
                    rslt = await getPermissionsIONAPI();
                }
                else
                {
                    rslt = true;
                }

                if (rslt)
                {
                    // Servers below API version 5 get the purchase-order button regardless of the
                    // role flag. For example, at version 4 with the flag false, the click is wired
                    // and the hide step below is skipped, because it requires version 5 or higher.
                    if (GlobalDataStorage.ApprovePOApprovePO || GlobalDataStorage.PeldevioWebAPIVersion <= 4)
                    {
                        this.FindViewById<LinearLayout>(Resource.Id.approvepomenubtn).Click += ApprovePOClick;
                    }
                    if (GlobalDataStorage.ApprovePOAuthorizeInvoice)
                    {
                        this.FindViewById<LinearLayout>(Resource.Id.approveauthbtn).Click += AuthorizeInvoiceClick;
                    }

                    if (!GlobalDataStorage.ApprovePOApprovePO && GlobalDataStorage.PeldevioWebAPIVersion >= 5)
                    {
                        this.FindViewById<LinearLayout>(Resource.Id.approvepomenubtn).Visibility = ViewStates.Gone;
                        FindViewById(Resource.Id.lblapprove1).Visibility = ViewStates.Gone;
                    }
                    if (!GlobalDataStorage.ApprovePOAuthorizeInvoice)
                    {
                        this.FindViewById<LinearLayout>(Resource.Id.approveauthbtn).Visibility = ViewStates.Gone;
                        FindViewById(Resource.Id.lblapprove2).Visibility = ViewStates.Gone;
                    }

                    // The explanatory panel appears only when neither role is granted on a version
                    // 5 or higher server, which is exactly when both buttons have just been
                    // hidden.
                    if (!GlobalDataStorage.ApprovePOApprovePO && !GlobalDataStorage.ApprovePOAuthorizeInvoice && GlobalDataStorage.PeldevioWebAPIVersion >= 5)
                    {
                        this.FindViewById<LinearLayout>(Resource.Id.approvepomsgpanel).Visibility = ViewStates.Visible;
                        FindViewById(Resource.Id.lblapproveerrormsg).Visibility = ViewStates.Visible;
                    }

                    llBusyView.Visibility = ViewStates.Gone;
                }
            }
            catch (System.Exception ex)
            {
                llBusyView.Visibility = ViewStates.Gone;
                bool gotologin = false;
                var message = CommonFunctions.GetErrorMessage(ex, ref gotologin);
                var alert = CommonFunctions.ShowMessage(message, this, false);
                alert.DismissEvent += (object sender, System.EventArgs e) =>
                {
                    if (gotologin)
                    {
                        CommonFunctions.RedirectToLogin(this, "");
                    }
                };
            }
        }

        private void ApprovePOClick(object sender, EventArgs e)
        {
            // ClearTop reuses an existing POsList instance in the back stack instead of stacking a
            // new copy; "approvepo" tells that screen which caller opened it.
            Intent activity3 = new Intent(this, typeof(POsList));
            activity3.PutExtra("CalledFrom", "approvepo");
            activity3.AddFlags(ActivityFlags.ClearTop);
            this.StartActivity(activity3);

        }

        /// <summary>
        /// Last simplified-setup answer, either "y" or "n", and "n" until one arrives. The error
        /// paths return "" without touching it, so it can keep an earlier answer.
        /// </summary>
        string simpleSetup = "n";

        /// <summary>
        /// Turns an authorized-route body into "y", "n" or "". An "unauthorized" body shows a
        /// message, redirects to login on dismiss, and returns "". A body that fails to parse or
        /// cast lands in the catch and also returns "".
        /// </summary>
        private string HandleResponse(string responsemessage)
        {
            try
            {
                if (responsemessage != null)
                {
                    if (responsemessage == "unauthorized")
                    {
                        var alert = CommonFunctions.ShowMessage("Invalid session.", this, false);
                        alert.DismissEvent += (object sender, System.EventArgs e) =>
                        {
                            CommonFunctions.RedirectToLogin(this, "");
                        };

                        return "";
                    }
                }

                var json = JsonValue.Parse(responsemessage);
                // For example, the body "Y" in JSON quotes parses to the string Y and gives "y";
                // "N" or any other string gives "n".
                simpleSetup = (string)json == "Y" ? "y" : "n";
                return simpleSetup;
            }
            catch (System.Exception ex)
            {
                bool gotologin = false;
                if (this.llBusyView != null)
                {
                    llBusyView.Visibility = ViewStates.Gone;
                }

                var message = CommonFunctions.GetErrorMessage(ex, ref gotologin);
                var alert = CommonFunctions.ShowMessage(message, this, false);
                alert.DismissEvent += (object sender, System.EventArgs e) =>
                {
                    if (gotologin)
                    {
                        CommonFunctions.RedirectToLogin(this, "");
                    }
                };
            }
            return "";
        }
        /// <summary>
        /// Every failure path returns "" after showing a message; "y" or "n" comes only from an
        /// answer.
        /// </summary>
        public async Task<string> GetSimplifiedSetupValue()
        {
            try
            {
                // Direct request to the InvoiceApi endpoint, sent with the stored cookies to the
                // server address CommonFunctions.AMSIURL gives for this context.
                var request = XPlatCommon.PELDEVIOWebRequest("GET", "InvoiceApi", "",
                               "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(this));

                HttpWebResponse response = (HttpWebResponse)await request.GetResponseAsync();

                // An expired session is answered with "" and a redirect to login after the
                // message, before the body is read.
                if (CommonFunctions.SessionIsNotValid(response))
                {
                    var alert = CommonFunctions.ShowMessage("Invalid session.", this, false);
                    alert.DismissEvent += (object sender, System.EventArgs e) =>
                    {
                        CommonFunctions.RedirectToLogin(this, "");
                    };
                    return "";
                }
                // Reads the whole body before the response is closed, so the parse below works on
                // a complete string.
                string responseText = new StreamReader(response.GetResponseStream()).ReadToEnd();
                response.Close();

                var json = JsonValue.Parse(responseText);
                simpleSetup = (string)json == "Y" ? "y" : "n";
                return simpleSetup;
            }
            catch (System.Exception ex)
            {
                bool gotologin = false;
                if (this.llBusyView != null)
                {
                    llBusyView.Visibility = ViewStates.Gone;
                }

                var message = CommonFunctions.GetErrorMessage(ex, ref gotologin);
                var alert = CommonFunctions.ShowMessage(message, this, false);
                alert.DismissEvent += (object sender, System.EventArgs e) =>
                {
                    if (gotologin)
                    {
                        CommonFunctions.RedirectToLogin(this, "");
                    }
                };
            }
            return "";
        }
        /// <summary>
        /// Authorized-route twin of GetSimplifiedSetupValue. A non-null body is handled by
        /// HandleResponse.
        /// </summary>
        public async Task<string> GetSimplifiedSetupValueIONAPI()
        {
            try
            {
                var resText = await XPlatCommon.GetAuthorizedData("/InvoiceApi");
                if (resText != null)
                    return HandleResponse(resText);
                // A null body yields "n" without updating simpleSetup, so the caller still
                // proceeds, using whatever value the field already holds.
                return "n";
            }
            catch (System.Exception ex)
            {
                bool gotologin = false;
                if (this.llBusyView != null)
                {
                    llBusyView.Visibility = ViewStates.Gone;
                }

                var message = CommonFunctions.GetErrorMessage(ex, ref gotologin);
                var alert = CommonFunctions.ShowMessage(message, this, false);
                alert.DismissEvent += (object sender, System.EventArgs e) =>
                {
                    if (gotologin)
                    {
                        CommonFunctions.RedirectToLogin(this, "");
                    }
                };
                return "";
            }
        }

        /// <summary>
        /// Fetches the setup answer by the active route only for its side effect on simpleSetup;
        /// the returned string is discarded.
        /// </summary>
        private async void IsSimplifiedSetup()
        {
            if (CommonFunctions.UseMingle(this))
            {
                await this.GetSimplifiedSetupValueIONAPI();
            }
            else
            {
                await this.GetSimplifiedSetupValue();
            }
        }

        /// <summary>
        /// Opens the invoice authorization screen once a setup answer is in hand; an empty result
        /// means a message was already shown and nothing opens.
        /// </summary>
        private async void AuthorizeInvoiceClick(object sender, EventArgs e)
        {

            string restext = "";
            if (CommonFunctions.UseMingle(this))
            {
                restext = await GetSimplifiedSetupValueIONAPI();
            }
            else
            {
                restext = await GetSimplifiedSetupValue();
            }

            // The methods above return "" after an error message, so the invoice screen opens
            // only on a "y" or "n" answer.
            if (restext != "")
            {
                Intent activity3 = new Intent(this, typeof(InvoiceAuthActivity));
                activity3.PutExtra("CalledFrom", "approvepo");
                // Passes the field rather than restext. After a null authorized-route body,
                // restext is "n" while the field may hold an earlier "y".
                activity3.PutExtra("simplesetup", simpleSetup);
                activity3.AddFlags(ActivityFlags.ClearTop);
                // The invoice screen needs API version 5 or higher; older servers get a message
                // instead.
                if (GlobalDataStorage.PeldevioWebAPIVersion >= 5)
                    this.StartActivity(activity3);
                else
                    CommonFunctions.ShowMessage("Dorveren PELDEVIO application needs to be version 10.2.0 SU6 or higher.", this, false);
            }
        }

        protected override void OnResume()
        {

            base.OnResume();
        }


    }
}

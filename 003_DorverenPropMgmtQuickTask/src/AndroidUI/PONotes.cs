/*
 * Loads the notes of one purchase order, chosen by a key GUID from the starting Intent, and shows
 * them as plain text in the txtNotes view. On each start, OnStart picks one of two fetch paths
 * depending on CommonFunctions.UseMingle: an authorized data call or a direct web request. Both
 * paths show the busy panel, then hide it, write the cleaned text and set the action bar title.
 * Failures and rejected sessions end in an alert, and closing that alert can send the user to the
 * login screen.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using Dorveren.PropMgmt.QuickTask.Shared;
using System;
using System.IO;
using System.Net;

namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
    [Activity(Label = "")]
    public class PONotes : QuickTaskBaseActivity
    {
        /// <summary>
        /// Read in OnCreate from the "pokeyguid" extra and placed unchanged into the query string
        /// of both fetch paths.
        /// </summary>
        private string SelectedPOKeyGUID = "";  // passed from previous activity
        /// <summary>
        /// Set by whichever Setup method runs, so HandleResponseIONAPI relies on it already being
        /// assigned.
        /// </summary>
        private LinearLayout llBusyView;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.PONotes);
            SelectedPOKeyGUID = Intent.GetStringExtra("pokeyguid");
            // A transparent color resource is passed as the icon, so no visible icon appears in
            // the action bar.
            ActionBar.SetIcon(Android.Resource.Color.Transparent);
        }

        /// <summary>
        /// OnStart runs each time the activity comes to the foreground, so the notes are fetched
        /// again on every return, not only after OnCreate.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            if (CommonFunctions.UseMingle(this))
            {
                SetupScreenIONAPI();
            }
            else
            {
                SetupScreen();
            }
        }

        #region ion api methods
        /// <summary>
        /// Shared tail of the authorized path that turns the returned body into display text. The
        /// exact string "unauthorized" counts as a rejected session and returns before any view is
        /// touched.
        /// </summary>
        private void HandleResponseIONAPI(string responsemessage)
        {
            string sResponse = responsemessage;
            try
            {
                if (sResponse != null)
                {
                    if (sResponse == "unauthorized")
                    {
                        var alert = CommonFunctions.ShowMessage("Invalid session.", this, false);
                        alert.DismissEvent += (sender, e) =>
                        {
                            CommonFunctions.RedirectToLogin(this, "");
                        };
                        return;
                    }
                }
                // The verbatim pattern matches the four characters backslash, r, backslash, n, not
                // a real line break. For example, a body a\r\nb written with literal backslashes
                // becomes a, newline, b, and outer whitespace is trimmed.
                sResponse = sResponse.Replace(@"\r\n", "\n").Trim();
                llBusyView.Visibility = Android.Views.ViewStates.Gone;
                var txtResponse = FindViewById<TextView>(Resource.Id.txtNotes);
                txtResponse.Text = sResponse;
                CommonFunctions.CustomizeActionBar(this, "Notes", false);
            }
            catch (Exception ex)
            {
                var gotologin = false;
                if (llBusyView != null)
                {
                    llBusyView.Visibility = Android.Views.ViewStates.Gone;
                }
                // GetErrorMessage may set gotologin through ref, and the dismiss handler captures
                // that same local, so it sees the value when the alert closes.
                var alert = CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(ex, ref gotologin), this, false);

                alert.DismissEvent += (sender, e) =>
                {
                    if (gotologin)
                    {
                        CommonFunctions.RedirectToLogin(this);
                    }
                };
            }
        }

        /// <summary>
        /// async void: nothing awaits this method, so its own catch must handle every failure; none
        /// reaches OnStart.
        /// </summary>
        private async void SetupScreenIONAPI()
        {
            llBusyView = null;
            llBusyView = FindViewById(Resource.Id.llBusyView) as LinearLayout;
            llBusyView.Visibility = Android.Views.ViewStates.Visible;

            try
            {
                // Same KeyGUID and notes=Y query as the direct path, sent through the authorized
                // data helper, which hands back the body as a string.
                var sResponse = await XPlatCommon.GetAuthorizedData("/PO?KeyGUID=" + SelectedPOKeyGUID + "&notes=Y");
                if (sResponse != null)
                {
                    HandleResponseIONAPI(sResponse);
                }
            }
            catch (Exception ex)
            {
                llBusyView.Visibility = Android.Views.ViewStates.Gone;
                var gotologin = false;
                var alert = CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(ex, ref gotologin), this, false);

                alert.DismissEvent += (sender, e) =>
                {
                    if (gotologin)
                    {
                        CommonFunctions.RedirectToLogin(this);
                    }
                };
            }
        }

        #endregion

        /// <summary>
        /// Direct path: builds a GET request for the PO resource from the session cookies and the
        /// base URL in CommonFunctions, and checks the session before reading the body.
        /// </summary>
        private async void SetupScreen()
        {
            llBusyView = null;
            llBusyView = FindViewById(Resource.Id.llBusyView) as LinearLayout;
            llBusyView.Visibility = Android.Views.ViewStates.Visible;

            try
            {
                var webReq = XPlatCommon.PELDEVIOWebRequest("GET", "PO",
                            "KeyGUID=" + SelectedPOKeyGUID + "&notes=Y",
                            "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(this));
                var webResponse = (HttpWebResponse)await webReq.GetResponseAsync();
                // Checked before the body is read, so an expired session shows the login prompt
                // instead of rendering whatever the server sent.
                if (CommonFunctions.SessionIsNotValid(webResponse))
                {
                    var alert = CommonFunctions.ShowMessage("Invalid session.", this, false);
                    alert.DismissEvent += (sender, e) =>
                    {
                        CommonFunctions.RedirectToLogin(this, "");
                    };
                    return;
                }

                var responseReader = new StreamReader(webResponse.GetResponseStream());
                string sResponse = responseReader.ReadToEnd();
                // The whole body is already in memory, so the response can be closed before the
                // views are updated.
                webResponse.Close();
                // Same cleanup as the authorized path, so notes display identically whichever path
                // ran.
                sResponse = sResponse.Replace(@"\r\n", "\n").Trim();
                llBusyView.Visibility = Android.Views.ViewStates.Gone;
                var txtResponse = FindViewById<TextView>(Resource.Id.txtNotes);
                txtResponse.Text = sResponse;
                CommonFunctions.CustomizeActionBar(this, "Notes", false);
            }
            catch (Exception ex)
            {
                // Hidden first so the busy panel does not stay visible behind the error alert.
                llBusyView.Visibility = Android.Views.ViewStates.Gone;
                var gotologin = false;                
                var alert = CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(ex, ref gotologin), this, false);

                alert.DismissEvent += (sender, e) =>
                {
                    if (gotologin)
                    {
                        CommonFunctions.RedirectToLogin(this);
                    }
                };
            }
        }
    }
}

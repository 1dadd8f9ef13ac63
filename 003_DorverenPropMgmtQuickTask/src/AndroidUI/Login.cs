/*
 * Signs the user in either with a user name and password sent to the configured server, or through
 * an OAuth2 identity provider chosen by tenant profile, and then opens MainActivity. The password
 * path runs ValidateLogin, which logs in and then, in ProcessResponse, asks the server about one
 * role per feature; ApplySecurity stores each answer as a flag in GlobalDataStorage. The OAuth
 * path runs IdPAuthenticate, which reuses a saved Xamarin.Auth account for the current tenant or
 * shows the provider's login UI. When login completes, OnAuthCompleted saves the new account and
 * calls IdPAuthenticate again to move on. The fields pb and sMessage hold the progress dialog and
 * the error text, which resetscreen dismisses and shows.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Dorveren.IPM.QuickTask.DataAccess;
using Dorveren.PropMgmt.QuickTask.Model;
using Dorveren.PropMgmt.QuickTask.Shared;
using Newtonsoft.Json;
using Xamarin.Auth;
using Xamarin.Auth.Presenters;
using Xamarin.Auth.Presenters.XamarinAndroid;


namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{

    [Activity(Label = "QuickTask")]
    public class Login : Activity
    {
        /// <summary>
        /// The Xamarin.Auth account found or saved under XPlatCommon.CurrentTenantID.
        /// OnAuthCompleted deletes the old account before it saves a replacement.
        /// </summary>
        private Account account;
        /// <summary>
        /// The account store is opened by IdPAuthenticate and reused by OnAuthCompleted, so
        /// IdPAuthenticate must run first.
        /// </summary>
        private AccountStore store;
        /// <summary>
        /// Progress dialog created by ProgressDisplay. It is dismissed in resetscreen,
        /// SetupScreenControls and OnStop.
        /// </summary>
        private ProgressDialog pb;
        /// <summary>
        /// Error text that resetscreen shows. ValidateLogin, ProcessResponse, ProcessAuthentication
        /// and OnAuthCompleted set it before they call resetscreen.
        /// </summary>
        private string sMessage = "";
        /// <summary>
        /// Bound in SetupScreenControls during OnStart. OnResume fills them, which works because
        /// OnStart always runs before OnResume.
        /// </summary>
        private EditText userid;
        private EditText passw;
        private bool settingsClickSet;



        /// <summary>
        /// Request code for the tenant picker started from ProcessAuthentication. OnActivityResult
        /// selects a tenant only for this code.
        /// </summary>
        const int LOOKUP_TENANT_ID = 1;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Handle Authentication Error.
            string authMsg = Intent.GetStringExtra("authMessage");
            // OnAuthError relaunches this activity with an authMessage extra. The message is shown
            // once and then removed from the intent so the same message does not appear again.
            if (authMsg != null)
            {
                CommonFunctions.ShowMessage(authMsg, this, false);
                Intent.RemoveExtra("authMessage");
            }

            // Initialises Xamarin.Auth with this activity before IdPAuthenticate creates any
            // authenticator.
            AuthenticationConfiguration.Init(this, bundle);

            SetContentView(Resource.Layout.Login);

            var btnSignIn = this.FindViewById<Button>(Resource.Id.authenticate_button);
            var btnMingleSignIn = this.FindViewById<Button>(Resource.Id.mingleauthenticate_button);

            // Password sign-in keeps the spinner up while ValidateLogin runs. On success
            // MainActivity starts with ClearTop; otherwise resetscreen dismisses the spinner and
            // shows sMessage.
            btnSignIn.Click += async (sender, e) =>
            {
                ProgressDisplay();
                if (await ValidateLogin())
                {
                    Intent activity1 = new Intent(this, typeof(MainActivity));
                    activity1.AddFlags(ActivityFlags.ClearTop);
                    this.StartActivity(activity1);
                }
                else
                {
                    resetscreen();
                }
            };

            // OAuth sign-in clears any old message first, so resetscreen shows only text from this
            // attempt.
            btnMingleSignIn.Click += (sender, e) =>
            {
                ProgressDisplay();
                sMessage = "";
                ProcessAuthentication();
            };
        }

        protected override void OnStart()
        {
            base.OnStart();
            // Runs on every start, so control visibility follows the current UseMingle setting,
            // for example after returning from settings.
            SetupScreenControls();
        }

        private void SetupScreenControls()
        {
            if (pb != null)
            {
                pb.Dismiss();
            }

            var btnSignIn = this.FindViewById<Button>(Resource.Id.authenticate_button);

            // Keeps the keyboard hidden until a field is tapped, and resizes the layout when the
            // keyboard opens.
            Window.SetSoftInputMode(SoftInput.AdjustResize | SoftInput.StateHidden);
            ActionBar.Hide();

            userid = FindViewById<EditText>(Resource.Id.usernametext);
            userid.SetHint(Resource.String.labelusername);
            userid.SetHintTextColor(this.Resources.GetColor(Resource.Color.log_edit_hint));
            userid.SetMaxLines(1);
            // The user name is capped at 15 characters here and the password at 20 below.
            userid.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(15) });
            userid.SetCompoundDrawablesWithIntrinsicBounds(Resource.Drawable.user, 0, 0, 0);
            userid.CompoundDrawablePadding = 20;

            passw = FindViewById<EditText>(Resource.Id.passwordtext);
            passw.SetHint(Resource.String.labelpassword);
            passw.SetHintTextColor(this.Resources.GetColor(Resource.Color.log_edit_hint));
            passw.SetMaxLines(1);
            passw.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(20) });
            passw.SetCompoundDrawablesWithIntrinsicBounds(Resource.Drawable.lock1, 0, 0, 0);
            passw.CompoundDrawablePadding = 20;

            // In UseMingle mode the credential fields are hidden because the OAuth path never
            // reads them.
            if (!CommonFunctions.UseMingle(this))
            {
                userid.Visibility = ViewStates.Visible;
                passw.Visibility = ViewStates.Visible;
            }
            else
            {
                userid.Visibility = ViewStates.Gone;
                passw.Visibility = ViewStates.Gone;
            }


            var tvApplicationOptions = FindViewById<TextView>(Resource.Id.applicationoptions);
            // A long press on this label opens the menu built in OnCreateContextMenu.
            RegisterForContextMenu(tvApplicationOptions);

            var btnMingleSignIn = this.FindViewById<Button>(Resource.Id.mingleauthenticate_button);
            var btnSettings = this.FindViewById<Button>(Resource.Id.settings_button);
            // Only one sign-in button is visible. The password button shows normally; in UseMingle
            // mode the OAuth button and the settings button show instead.
            if (!CommonFunctions.UseMingle(this))
            {
                btnSettings.Visibility = ViewStates.Gone;
                btnSignIn.Visibility = ViewStates.Visible;
                btnMingleSignIn.Visibility = ViewStates.Gone;
            }
            else
            {
                btnMingleSignIn.Text = "Sign In";

                btnMingleSignIn.Visibility = ViewStates.Visible;
                btnSettings.Visibility = ViewStates.Visible;
                btnSignIn.Visibility = ViewStates.Gone;
            }

            // This runs on every OnStart, so the handler is attached only the first time.
            if (!settingsClickSet)
            {
                settingsClickSet = true;
                btnSettings.Click += (sender, e) =>
                {
                    Intent activity1 = new Intent(this, typeof(SettingsList));
                    activity1.AddFlags(ActivityFlags.ClearTop);
                    this.StartActivity(activity1);
                };
            }

            FindViewById<TextView>(Resource.Id.appversion).SetText("© Dorveren " + DateTime.Now.Year.ToString(), TextView.BufferType.Normal);
        }

        private void ProcessAuthentication()
        {
            // An empty result means IdPAuthenticate has already navigated or shown the login UI.
            // The value _chooseone means several profiles exist and no tenant is selected, so the
            // tenant picker opens for a result. Any other text is an error shown through
            // resetscreen.
            string ret = IdPAuthenticate();
            if (ret != "")
            {
                switch (ret.ToLower())
                {
                    case "_chooseone":
                        Intent activity1 = new Intent(this, typeof(SettingsList));
                        activity1.PutExtra("CalledFrom", "_login");
                        activity1.AddFlags(ActivityFlags.ClearTop);
                        this.StartActivityForResult(activity1, LOOKUP_TENANT_ID);
                        break;
                    default:
                        sMessage = ret;
                        resetscreen();
                        break;
                }
            }
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            // Check which request we're responding to
            if (resultCode == Result.Ok)
            {
                var tid = data.GetStringExtra("tenantid");
                if (requestCode == LOOKUP_TENANT_ID && tid != string.Empty)
                {
                    XPlatCommon.CurrentTenantID = tid;
                    IdPAuthenticate();
                }
            }
        }

        public string IdPAuthenticate()
        {
            // This local variable hides the field of the same name. The text is returned rather
            // than stored, and ProcessAuthentication copies it into the field.
            string sMessage = "No tenant connection profiles found. Use 'Configure...' to add a profile or to scan connection details from QR code.";

            store = AccountStore.Create();
            // Accounts are stored per tenant ID, and the first match is used.
            account = store.FindAccountsForService(XPlatCommon.CurrentTenantID).FirstOrDefault();

            if (account == null)
            {
                QTProfileData qtpd = null;

                // With no saved account, the profile count decides what happens. With one profile,
                // that profile is used whatever tenant is current, and its TenantID becomes
                // current. With three profiles and no tenant selected, _chooseone is returned so
                // the picker opens.
                switch (DataAccess.CountOfRecords())
                {
                    case 0:
                        return sMessage;
                    case 1:
                        qtpd = DataAccess.Get("");
                        XPlatCommon.CurrentTenantID = qtpd.TenantID;
                        break;
                    default:
                        if (XPlatCommon.CurrentTenantID != "")
                        {
                            qtpd = DataAccess.Get(XPlatCommon.CurrentTenantID);
                        }
                        else
                        {
                            return "_chooseone";
                        }
                        break;
                }

                if (qtpd != null)
                {
                    // The profile's AuthJSONData is deserialised into a ProfileSetting and kept as
                    // the current tenant's profile setting.
                    ProfileSetting tempProfileSetting = JsonConvert.DeserializeObject<ProfileSetting>(qtpd.AuthJSONData);
                    XPlatCommon.CurrentTenantProfileSetting = tempProfileSetting;

                    OAuth2Authenticator authenticator = null;

                    // If the user is not authenticated, present the OAuth
                    // login UI to authenticate them.

                    string scope = null;
                    string redirectUrl = null;

                    if (account == null)
                    {
                        var clientId = tempProfileSetting.ci;
                        redirectUrl = tempProfileSetting.ru;
                        scope = tempProfileSetting.cs;

                        // Browser cookies and any earlier authenticator are cleared so the
                        // provider shows a fresh login page.
                        WebAuthenticator.ClearCookies();
                        AuthenticationState.Authenticator = null;
                        // The authorize and token URIs are formed by joining pu with oa and with
                        // ot. The values ci, cs and ru supply the client ID, scope and redirect
                        // URI.
                        authenticator = new OAuth2Authenticator(
                            clientId,
                            scope,
                            "openid",
                            new Uri(tempProfileSetting.pu + tempProfileSetting.oa),
                            new Uri(redirectUrl),
                            new Uri(tempProfileSetting.pu + tempProfileSetting.ot),
                            null, true);

                        // Both handlers detach themselves when either one fires, so repeated
                        // logins do not leave handlers stacked on old authenticators.
                        authenticator.Completed += OnAuthCompleted;
                        authenticator.Error += OnAuthError;

                        AuthenticationState.Authenticator = null;
                        authenticator.ClearCookiesBeforeLogin = true;
                        AuthenticationState.Authenticator = authenticator;

                        var presenter = new OAuthLoginPresenter();

                        // The presenter returns before login finishes; the outcome arrives later
                        // in OnAuthCompleted or OnAuthError, so an empty string is returned now.
                        presenter.Login(authenticator);
                        return "";

                    }
                    else
                    {
                        return "";
                    }
                }
                else
                {
                    return sMessage;
                }
            }
            else
            {
                if (XPlatCommon.CurrentTenantID != "")
                {
                    // With a saved account, the profile setting is reloaded only when none is
                    // loaded or it belongs to another tenant. For example, a setting with ti A is
                    // replaced by B's setting when tenant B is current.
                    if (XPlatCommon.CurrentTenantProfileSetting == null || (XPlatCommon.CurrentTenantProfileSetting?.ti ?? "") != XPlatCommon.CurrentTenantID)
                    {
                        XPlatCommon.CurrentTenantProfileSetting = JsonConvert.DeserializeObject<ProfileSetting>(DataAccess.Get(XPlatCommon.CurrentTenantID).AuthJSONData);
                    }
                }

                // Dismisses the spinner and shows sMessage before opening MainActivity with
                // ClearTop.
                resetscreen();
                Intent activity1 = new Intent(this, typeof(MainActivity));
                activity1.AddFlags(ActivityFlags.ClearTop);
                this.StartActivity(activity1);
                return "";
            }
        }

        void OnAuthError(object sender, AuthenticatorErrorEventArgs e)
        {
            // On a provider error, the handlers are detached, the tenant and session are cleared,
            // and Login restarts with ClearTop. The error text travels in authMessage for OnCreate
            // to show.
            var authenticator = sender as OAuth2Authenticator;
            if (authenticator != null)
            {
                authenticator.Completed -= OnAuthCompleted;
                authenticator.Error -= OnAuthError;
            }

            XPlatCommon.CurrentTenantID = "";
            XPlatCommon.X_IPM_SessionId = "";

            var launchActivity = new Intent(this, new Login().Class);
            launchActivity.AddFlags(ActivityFlags.ClearTop);
            launchActivity.PutExtra("authMessage", "\nAuthentication Error: \n\nClear device browser cookies and try again. \n\n" + e.Message);
            this.StartActivity(launchActivity);
        }

        private void OnAuthCompleted(object sender, AuthenticatorCompletedEventArgs e)
        {
            // The handlers are detached first, so this authenticator triggers nothing more here.
            var authenticator = sender as OAuth2Authenticator;
            if (authenticator != null)
            {
                authenticator.Completed -= OnAuthCompleted;
                authenticator.Error -= OnAuthError;
            }

            if (e.IsAuthenticated)
            {
                try
                {
                    // Any earlier account for the tenant is replaced by the new one.
                    // IdPAuthenticate then runs again, finds the saved account and opens
                    // MainActivity.
                    if (account != null)
                    {
                        store.Delete(account, XPlatCommon.CurrentTenantID);
                    }

                    account = e.Account;

                    store.Save(account, XPlatCommon.CurrentTenantID);

                    var ret = IdPAuthenticate();

                }
                catch (Exception x)
                {
                    sMessage = x.Message;
                    resetscreen();
                }
                finally
                {
                    authenticator = null;
                }
            }
            else
            {
                // When not authenticated, for example after a cancel, any stored account for the
                // tenant is removed so the next attempt shows the login UI again. The tenant and
                // session are then reset.
                account = store.FindAccountsForService(XPlatCommon.CurrentTenantID).FirstOrDefault();
                if (account != null)
                {
                    store.Delete(account, XPlatCommon.CurrentTenantID);
                }
                CommonFunctions.ShowMessage("\nAuthentication Error: Unable to authenticate via Dorveren Ming.le IFS. \n\n Possible Causes: \n1. User cancelled authentication. \n2. Verify that the tenant has QuickTask configured within Dorveren ION API Authorized Apps.", this, false);
                XPlatCommon.CurrentTenantID = "";
                XPlatCommon.X_IPM_SessionId = "";
            }
        }


        private void ProgressDisplay()
        {
            // pb is overwritten on each call. resetscreen, SetupScreenControls and OnStop dismiss
            // whichever dialog pb refers to at that time.
            pb = null;
            pb = new ProgressDialog(this);
            pb.Indeterminate = true;
            pb.SetCancelable(false);
            pb.SetProgressStyle(ProgressDialogStyle.Spinner);
            pb.SetTitle("Dorveren Property Management");
            pb.SetMessage("Logging in...");
            pb.Show();
        }

        public void resetscreen()
        {
            // Callers set sMessage before calling this method, because it is shown as is after the
            // spinner is dismissed.
            if (pb != null)
            {
                pb.Dismiss();
            }

            CommonFunctions.ShowMessage(sMessage, this, false);

        }


        public async Task<bool> ValidateLogin()
        {
            // The user name is saved as LoggedInUser before the request, so it is recorded even if
            // login fails.
            var userid = FindViewById<EditText>(Resource.Id.usernametext).Text;
            var password = FindViewById<EditText>(Resource.Id.passwordtext).Text;
            GlobalDataStorage.LoggedInUser = userid;
            HttpWebResponse webResponse;

            try
            {
                // The login response is awaited, then ProcessResponse runs on a worker thread
                // because its role requests block. Any exception returns false, with sMessage
                // holding a settings hint plus the error details.
                webResponse = (HttpWebResponse)await XPlatCommon.LoginWebRequest(CommonFunctions.AMSIURL(this), userid, password, CommonFunctions.PELDEVIOPortfolio(this)).GetResponseAsync();
                return await Task.Run(() => ProcessResponse(webResponse));
            }
            catch (Exception x)
            {
                bool gotologin = false;
                sMessage = "Please verify Settings. Long click on the QuickTask label to access Settings.";
                sMessage = sMessage + "\n\nInternal Error Details: \n" + CommonFunctions.GetErrorMessage(x, ref gotologin);
                return false;
            }




        }

        public bool ProcessResponse(HttpWebResponse httpRes)
        {
            // Saves the login response's cookies. If the status is OK, it sends one blocking GET
            // to the session endpoint per role, each carrying those cookies, and then a GET to the
            // version endpoint. ApplySecurity reads each body and sets the matching flag. Any
            // exception outside the version request puts the error text in sMessage and returns
            // false; otherwise the method returns true.
            HttpWebRequest httpReq = null;
            HttpWebResponse webResponse = null;
            try
            {
                // The status name is compared as a string, so only HttpStatusCode.OK yields "OK".
                string status = httpRes.StatusCode.ToString();
                // Cookies must be saved before the role requests below, because each request sends
                // them through GetCookies.
                CommonFunctions.SaveCookies(httpRes);
                if (status == "OK")
                {
                    // ApplySecurity picks the flag from the request's own query, so the order of
                    // these blocks does not decide which flag gets set.
                    httpReq = XPlatCommon.PELDEVIOWebRequest("GET", "session", "role=Mobile.Apps.poapproval", "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(this));
                    WebResponse webresponse = httpReq.GetResponse();
                    if (webresponse != null)
                    {
                        webResponse = (HttpWebResponse)webresponse;
                        ApplySecurity(webResponse, httpReq);
                    }
                }

                // Manage
                if (status == "OK")
                {
                    httpReq = null;
                    webResponse = null;
                    httpReq = XPlatCommon.PELDEVIOWebRequest("GET", "session", "role=Mobile.Apps.manageapp", "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(this));
                    WebResponse webresponse = httpReq.GetResponse();
                    if (webresponse != null)
                    {
                        webResponse = (HttpWebResponse)webresponse;
                        ApplySecurity(webResponse, httpReq);
                    }
                }

                // Inquire
                if (status == "OK")
                {
                    httpReq = null;
                    webResponse = null;
                    httpReq = XPlatCommon.PELDEVIOWebRequest("GET", "session", "role=Mobile.Apps.inquire", "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(this));
                    WebResponse webresponse = httpReq.GetResponse();
                    if (webresponse != null)
                    {
                        webResponse = (HttpWebResponse)webresponse;
                        ApplySecurity(webResponse, httpReq);
                    }
                }

                // InquireAvailability
                if (status == "OK")
                {
                    httpReq = null;
                    webResponse = null;
                    httpReq = XPlatCommon.PELDEVIOWebRequest("GET", "session", "role=Mobile.Apps.inquireavailability", "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(this));
                    WebResponse webresponse = httpReq.GetResponse();
                    if (webresponse != null)
                    {
                        webResponse = (HttpWebResponse)webresponse;
                        ApplySecurity(webResponse, httpReq);
                    }
                }

                // MO Walk Through
                if (status == "OK")
                {
                    httpReq = null;
                    webResponse = null;
                    httpReq = XPlatCommon.PELDEVIOWebRequest("GET", "session", "role=Mobile.Apps.mowalkthrough", "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(this));
                    WebResponse webresponse = httpReq.GetResponse();
                    if (webresponse != null)
                    {
                        webResponse = (HttpWebResponse)webresponse;
                        ApplySecurity(webResponse, httpReq);
                    }
                }

                // Prospect
                if (status == "OK")
                {
                    httpReq = null;
                    webResponse = null;
                    httpReq = XPlatCommon.PELDEVIOWebRequest("GET", "session", "role=Mobile.Apps.prospectapp", "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(this));
                    WebResponse webresponse = httpReq.GetResponse();
                    if (webresponse != null)
                    {
                        webResponse = (HttpWebResponse)webresponse;
                        ApplySecurity(webResponse, httpReq);
                    }
                }

                // Physical Counts
                if (status == "OK")
                {
                    httpReq = null;
                    webResponse = null;
                    httpReq = XPlatCommon.PELDEVIOWebRequest("GET", "session", "role=Mobile.Apps.physicalcounts", "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(this));
                    WebResponse webresponse = httpReq.GetResponse();
                    if (webresponse != null)
                    {
                        webResponse = (HttpWebResponse)webresponse;
                        ApplySecurity(webResponse, httpReq);
                    }
                }

                // Receipts
                if (status == "OK")
                {
                    httpReq = null;
                    webResponse = null;
                    httpReq = XPlatCommon.PELDEVIOWebRequest("GET", "session", "role=Mobile.Apps.receipts", "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(this));
                    WebResponse webresponse = httpReq.GetResponse();
                    if (webresponse != null)
                    {
                        webResponse = (HttpWebResponse)webresponse;
                        ApplySecurity(webResponse, httpReq);
                    }
                }

                // Get PELDEVIOWebAPI Version
                if (status == "OK")
                {
                    httpReq = null;
                    webResponse = null;
                    try
                    {
                        // The version request has an empty query, which ApplySecurity maps to
                        // PeldevioWebAPIVersion.
                        httpReq = XPlatCommon.PELDEVIOWebRequest("GET", "version", "", "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(this));
                        WebResponse webresponse = httpReq.GetResponse();
                        if (webresponse != null)
                        {
                            webResponse = (HttpWebResponse)webresponse;
                            ApplySecurity(webResponse, httpReq);
                        }
                    }
                    catch (WebException webEx)
                    {

                        // this should only happen during testing and development
                        if (((HttpWebResponse)webEx.Response).StatusCode == HttpStatusCode.NotFound && httpReq.Address.AbsolutePath.Contains("version"))
                        {
                            // A 404 from the version path is treated as API version 1.
                            GlobalDataStorage.PeldevioWebAPIVersion = 1;
                        }
                    }
                }

            }
            catch (Exception x)
            {
                bool gotologin = false;
                sMessage = CommonFunctions.GetErrorMessage(x, ref gotologin);
                return false;
            }
            return true;
        }

        private void ApplySecurity(HttpWebResponse httpRes, HttpWebRequest httpReq)
        {
            // Reads the whole body, closes the response, and picks the flag by the request's
            // lowercased query. A flag is true only when the body is exactly "true", so "True" or
            // "true" followed by a newline gives false.
            StreamReader responseReader = new StreamReader(httpRes.GetResponseStream());
            string responseData = responseReader.ReadToEnd();
            httpRes.Close();

            switch (httpReq.Address.Query.ToLower())
            {
                case "?role=mobile.apps.poapproval":
                    GlobalDataStorage.ApprovePO = responseData == "true" ? true : false;
                    break;
                case "?role=mobile.apps.manageapp":
                    GlobalDataStorage.Manage = responseData == "true" ? true : false;
                    break;
                case "?role=mobile.apps.inquire":
                    GlobalDataStorage.Inquire = responseData == "true" ? true : false;
                    break;
                case "?role=mobile.apps.inquireavailability":
                    GlobalDataStorage.InquireAvailability = responseData == "true" ? true : false;
                    break;
                case "?role=mobile.apps.mowalkthrough":
                GlobalDataStorage.Inspect = responseData == "true" ? true : false;
                break;
                case "?role=mobile.apps.prospectapp":
                    GlobalDataStorage.Prospect = responseData == "true" ? true : false;
                    // Prospect is turned off whatever the server said, unless DeviceIs7InchPlus
                    // returns true.
                    if (!CommonFunctions.DeviceIs7InchPlus(this))
                    {
                        // Too tight a fit for smaller devices...
                        GlobalDataStorage.Prospect = false;
                    }
                    break;
                case "?role=mobile.apps.physicalcounts":
                    GlobalDataStorage.Count = responseData == "true" ? true : false;
                    break;
                case "?role=mobile.apps.receipts":
                    GlobalDataStorage.Receive = responseData == "true" ? true : false;
                    break;
                case "":
                    // A version body that is not an integer throws here. ProcessResponse's outer
                    // catch then turns that into a failed login.
                    GlobalDataStorage.PeldevioWebAPIVersion = Convert.ToInt32(responseData);
                    break;
            }
        }


        protected override void OnResume()
        {
            base.OnResume();

            // Refills both fields from the stored default user and password each time the screen
            // returns, replacing anything typed.
            userid.Text = CommonFunctions.PELDEVIODefaultUser(this);
            passw.Text = CommonFunctions.PELDEVIODefaultPassword(this);

            OverridePendingTransition(Resource.Animation.FadeInDelayed, Resource.Animation.FadeOut);
        }

        public override void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
        {
            base.OnCreateContextMenu(menu, v, menuInfo);

            MenuInflater inflater = new MenuInflater(this);
            // Builds the profile_settings menu for the long-pressed label.
            inflater.Inflate(Resource.Menu.profile_settings, menu);
        }

        public override bool OnContextItemSelected(IMenuItem item)
        {
            // Only ss_settings is handled here; other items go to the base class.
            switch (item.ItemId)
            {
                case Resource.Id.ss_settings:
                    ShowSettings();
                    return true;

            }
            return base.OnContextItemSelected(item);
        }

        public void ShowSettings()
        {
            // Opens UserPreferences with request code 0, which OnActivityResult does not treat as
            // a tenant lookup.
            Intent intent = new Intent(this, typeof(UserPreferences));
            StartActivityForResult(intent, 0);
        }

        protected override void OnStop()
        {
            base.OnStop();

            // Dismisses the spinner when the activity leaves the screen, for example after
            // MainActivity starts.
            if (pb != null)
            {
                pb.Dismiss();
            }
        }

    }
}

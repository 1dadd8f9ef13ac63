/*
 * Shows the app's launcher screen: a set of module tiles, each shown or hidden by a flag in the
 * static GlobalDataStorage, which open a feature only after a permission check on the server.
 * OnCreate picks one of two paths with CommonFunctions.UseMingle. On the first, the flags are used
 * as they already stand, SetupScreen builds the tiles at once, and clicks run blocking checks
 * through PELDEVIOWebRequest. On the second, a busy overlay stays up while ProcessSetup fetches a
 * session id, the server version and each role flag through the async XPlatCommon calls, and then
 * SetupScreenIONAPI wires async click handlers. Both paths register the Firebase token with the
 * server through AllAboutGCM, and both share XPlatCommon.X_IPM_SessionId and the GlobalDataStorage
 * flags with the rest of the app.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using System;
using Firebase.Iid;
using System.Net;
using Android.Views;
using Android.Runtime;
using System.Threading.Tasks;
using System.IO;

namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
    /// <summary>
    /// The label is left empty here, and OnStart passes "QuickTask" to
    /// CommonFunctions.CustomizeActionBar on every start.
    /// </summary>
    [Activity(Label = "")]
    public class MainActivity : QuickTaskBaseActivity
    {
        /// <summary>
        /// Overlay that covers the screen while the async setup path runs. The error handlers test
        /// it for null before hiding it.
        /// </summary>
        private LinearLayout llBusyView;
        /// <summary>
        /// Cached once in OnCreate. AdjustIconLayout reads it to pick icon and spacer sizes, so it
        /// must be set before any tile is built.
        /// </summary>
        private bool DeviceIs7InchPlus;
        /// <summary>
        /// Sent as the AppId field of the JSON body in both device registration paths.
        /// </summary>
        private const string FCM_APP_ID = "YOUR_FCM_APP_ID";
        
        /// <summary>
        /// The steps run in a fixed order: the base call, the device size check, then the layout,
        /// which has to be inflated before FindViewById can find the busy view and the tiles.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            Console.WriteLine("OnCreate MainActivity");
            // Must come before SetupScreen, whose calls to AdjustIconLayout read this value.
            DeviceIs7InchPlus = CommonFunctions.DeviceIs7InchPlus(this);
            SetContentView(Resource.Layout.main);
            llBusyView = null;
            llBusyView = FindViewById(Resource.Id.llBusyView) as LinearLayout;

            // In the synchronous path nothing is fetched here, so the tiles follow whatever flags
            // GlobalDataStorage already holds and the overlay is hidden at once.
            if (!CommonFunctions.UseMingle(this))
            {
                llBusyView.Visibility = ViewStates.Gone;
                AllAboutGCM(this);
                SetupScreen();
            }

            else
            {
                llBusyView.Visibility = ViewStates.Visible;
                // ProcessSetup is async void, so OnCreate returns before it finishes. The overlay
                // stays visible until ProcessSetup hides it.
                ProcessSetup();
            }    
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        /// <summary>
        /// Its text is placed inside the failure message that ProcessSetup shows when the
        /// post-authorization step fails.
        /// </summary>
        private string msg = "";

        /// <summary>
        /// Runs the async setup chain: session id, then role flags, then token registration, tile
        /// wiring, a menu rebuild and hiding the overlay. When SetIPMSessionId returns false this
        /// method does nothing more, and any message for that case comes from SetIPMSessionId or
        /// HandleResponse.
        /// </summary>
        async private void ProcessSetup()
        {
            if (await SetIPMSessionId())
            {
                if (await ProcessPostAuthTasks())
                {
                    // Registration runs here only after both server steps succeed, so the device
                    // is registered for an established session.
                    AllAboutGCM(this);
                    SetupScreenIONAPI();
                    // Makes Android run the options menu callbacks again, now that the role flags
                    // are set.
                    InvalidateOptionsMenu();
                    llBusyView.Visibility = ViewStates.Gone;
                }
                else {
                    // Both failure outcomes hide the overlay. Here it happens after the dialog is
                    // shown, and the tiles stay unwired.
                    CommonFunctions.ShowMessage("Unable to process post authorization tasks. \n\n" + msg + "\n\nPotential Issues:\n1. Review portfolio name. \n2. Make sure user has logged on to the browser based application at least once prior to using the mobile app.", this);
                    llBusyView.Visibility = ViewStates.Gone;
                }
            }            
        }
         
        /// <summary>
        /// Turns a /session reply into a result. The text "unauthorized" shows a dialog that
        /// redirects to login when dismissed and returns false. "internalservererror" hides the
        /// overlay, shows a 500 message and returns false. Any other text is parsed as JSON and its
        /// sessionId is stored for later XPlatCommon calls: the reply {"sessionId":"abc"} stores
        /// "abc" and returns true. A parse failure falls into the catch and returns false.
        /// </summary>
        private bool HandleResponse(string responsemessage)
        {
            try
            {
                switch (responsemessage)
                {
                    case "unauthorized":
                        CommonFunctions.ShowMessage("Invalid session.", this).DismissEvent += new EventHandler((sender, e) =>
                        {
                            CommonFunctions.RedirectToLogin(this, "");
                        });
                        return false;

                    case "internalservererror":

                        if (llBusyView != null)
                            llBusyView.Visibility = ViewStates.Gone;

                        CommonFunctions.ShowMessage("IPM APIs are not responding. Internal Server Error 500. Logout and try again.", this);
                        return false;

                    default:
                        // Text that is not JSON throws here and is handled by the catch below.
                        var json = System.Json.JsonValue.Parse(responsemessage);
                        if (json != null)
                        {
                            Dorveren.PropMgmt.QuickTask.Shared.XPlatCommon.X_IPM_SessionId = (string)json["sessionId"];
                        }
                        return true;
                }
            }
            catch (Exception fe)
            {
                // GetErrorMessage sets this through ref. The dismiss lambda captures the variable,
                // so it reads the value set during that call.
                bool gotologin = false;
                if (llBusyView != null)
                    llBusyView.Visibility = ViewStates.Gone;

                CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(fe, ref gotologin), this).DismissEvent += new EventHandler((sender, e) =>
                {
                    if (gotologin)
                        CommonFunctions.RedirectToLogin(this, "");
                });
                return false;
            }
        }

        /// <summary>
        /// GETs "/session". A null reply returns false with no message. "unauthorized" shows the
        /// HandleAction dialog and returns false before HandleResponse runs, so its own
        /// "unauthorized" case is not reached from here. Any other reply goes to HandleResponse,
        /// whose result is returned.
        /// </summary>
        private async Task<bool> SetIPMSessionId()
        {
            bool gotologin;

            try
            {
                var result = await Dorveren.PropMgmt.QuickTask.Shared.XPlatCommon.GetAuthorizedData("/session");

                if (result != null)
                {
                    if (result == "unauthorized") //problem '..is unauthorized/unauthenticated..'
                    {
                        //it doesn't throw an exception for me
                        RunOnUiThread(() => HandleAction());
                        return false;
                    }
                    return HandleResponse(result);
                }
                else
                {
                    return false;
                }
            }
            catch (Exception fe)
            {
                // The same handling as HandleResponse's catch: hide the overlay, then show the
                // error text, and redirect to login after dismissal when GetErrorMessage asked for
                // it.
                gotologin = false;
                if (llBusyView != null)
                    llBusyView.Visibility = ViewStates.Gone;

                CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(fe, ref gotologin), this).DismissEvent += new EventHandler((sender, e) =>
                {
                    if (gotologin)
                        CommonFunctions.RedirectToLogin(this, "");
                }
                );
                return false;
            }
        }

        /// <summary>
        /// Shows the session message with a third argument of true. This is the same message for
        /// the session call and for every role call in ProcessPostAuthTasks.
        /// </summary>
        private void HandleAction()
        {
            CommonFunctions.ShowMessage("Not authorized. Invalid session.", this, true);
        }

        /// <summary>
        /// Resets every flag to its default first, so a role call that returns null leaves that
        /// feature off instead of holding a value from an earlier session. It then queries the
        /// version and each role in a fixed sequence. A role is on only when the reply is exactly
        /// "true". Any exception ends the method with false, and flags set before the throw keep
        /// their values.
        /// </summary>
        private async Task<bool> ProcessPostAuthTasks()
        {
            try
            {
                // Version 1 is the fallback when the /Version call returns null.
                GlobalDataStorage.PeldevioWebAPIVersion = 1;
                GlobalDataStorage.ApprovePO = false;
                GlobalDataStorage.Count = false;
                GlobalDataStorage.Inspect = false;
                GlobalDataStorage.Inquire = false;
                GlobalDataStorage.InquireAvailability = false;
                GlobalDataStorage.Manage = false;
                GlobalDataStorage.Receive = false;
                GlobalDataStorage.Prospect = false;

                //server version
                var csres = await Dorveren.PropMgmt.QuickTask.Shared.XPlatCommon.GetAuthorizedData("/Version");
                if (csres != null)
                {
                    if (csres == "unauthorized") //problem '..is unauthorized/unauthenticated..'
                    {
                        //it doesn't throw an exception for me
                        RunOnUiThread(() => HandleAction());
                    }
                    // A reply of "3" gives version 3. Text that Convert.ToInt32 can't parse
                    // throws, which makes the method return false with every later role still off.
                    GlobalDataStorage.PeldevioWebAPIVersion = Convert.ToInt32(csres);
                }

                csres = await Dorveren.PropMgmt.QuickTask.Shared.XPlatCommon.GetAuthorizedData("/session?role=Mobile.Apps.poapproval");
                if (csres != null)
                {
                    if (csres == "unauthorized") //problem '..is unauthorized/unauthenticated..'
                    {
                        //it doesn't throw an exception for me
                        RunOnUiThread(() => HandleAction());
                    }
                    GlobalDataStorage.ApprovePO = csres == "true";
                }
                // These two approval sub-flags are not fetched here. GetApprovalPermissionsIONAPI
                // fills them when the Approve tile is clicked.
                GlobalDataStorage.ApprovePOApprovePO = false;
                GlobalDataStorage.ApprovePOAuthorizeInvoice = false;


                csres = await Dorveren.PropMgmt.QuickTask.Shared.XPlatCommon.GetAuthorizedData("/session?role=Mobile.Apps.manageapp");
                if (csres != null)
                {
                    if (csres == "unauthorized") //problem '..is unauthorized/unauthenticated..'
                    {
                        //it doesn't throw an exception for me
                        RunOnUiThread(() => HandleAction());
                    }
                    // The manageapp role drives the Manage tile.
                    GlobalDataStorage.Manage = csres == "true";
                }

                csres = await Dorveren.PropMgmt.QuickTask.Shared.XPlatCommon.GetAuthorizedData("/session?role=Mobile.Apps.physicalcounts");
                if (csres != null)
                {
                    if (csres == "unauthorized") //problem '..is unauthorized/unauthenticated..'
                    {
                        //it doesn't throw an exception for me
                        RunOnUiThread(() => HandleAction());
                    }
                    GlobalDataStorage.Count = csres == "true";
                }

                csres = await Dorveren.PropMgmt.QuickTask.Shared.XPlatCommon.GetAuthorizedData("/session?role=Mobile.Apps.inquire");
                if (csres != null)
                {
                    if (csres == "unauthorized") //problem '..is unauthorized/unauthenticated..'
                    {
                        //it doesn't throw an exception for me
                        RunOnUiThread(() => HandleAction());
                    }
                    GlobalDataStorage.Inquire = csres == "true";
                }

                csres = await Dorveren.PropMgmt.QuickTask.Shared.XPlatCommon.GetAuthorizedData("/session?role=Mobile.Apps.inquireavailability");
                if (csres != null)
                {
                    if (csres == "unauthorized") //problem '..is unauthorized/unauthenticated..'
                    {
                        //it doesn't throw an exception for me
                        RunOnUiThread(() => HandleAction());
                    }
                    GlobalDataStorage.InquireAvailability = csres == "true";
                }

                csres = await Dorveren.PropMgmt.QuickTask.Shared.XPlatCommon.GetAuthorizedData("/session?role=Mobile.Apps.mowalkthrough");
                if (csres != null)
                {
                    if (csres == "unauthorized") //problem '..is unauthorized/unauthenticated..'
                    {
                        //it doesn't throw an exception for me
                        RunOnUiThread(() => HandleAction());
                    }
                    // The mowalkthrough role drives the Inspect tile.
                    GlobalDataStorage.Inspect = csres == "true";
                }

                csres = await Dorveren.PropMgmt.QuickTask.Shared.XPlatCommon.GetAuthorizedData("/session?role=Mobile.Apps.prospectapp");
                if (csres != null)
                {
                    if (csres == "unauthorized") //problem '..is unauthorized/unauthenticated..'
                    {
                        //it doesn't throw an exception for me
                        RunOnUiThread(() => HandleAction());
                    }
                    GlobalDataStorage.Prospect = csres == "true";

                    // On devices below the 7-inch check, Prospect is forced off even when the
                    // server grants the role.
                    if(!CommonFunctions.DeviceIs7InchPlus(this)) //it's a phone
                        GlobalDataStorage.Prospect = false; //!! Prospect feature is not activated for phones yet
                }

                csres = await Dorveren.PropMgmt.QuickTask.Shared.XPlatCommon.GetAuthorizedData("/session?role=Mobile.Apps.receipts");
                if (csres != null)
                {
                    if (csres == "unauthorized") //problem '..is unauthorized/unauthenticated..'
                    {
                        //it doesn't throw an exception for me
                        RunOnUiThread(() => HandleAction());
                    }
                    GlobalDataStorage.Receive = csres == "true";
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds the tiles for the async path. Each block finds a module layout and its icon. When
        /// the flag is true it attaches a click handler, sizes the icon and shows the tile and its
        /// spacer. When the flag is false it hides all three. Handlers are added with +=, and this
        /// runs once per created layout from ProcessSetup.
        /// </summary>
        private void SetupScreenIONAPI()
        {
            // A transparent color resource used as the icon leaves the action bar with no visible
            // icon.
            ActionBar.SetIcon(Android.Resource.Color.Transparent);
         
            ImageView icon;
            LinearLayout module;
            icon = FindViewById<ImageView>(Resource.Id.IconApprover);
            module = FindViewById<LinearLayout>(Resource.Id.ModuleApprover);

            if (GlobalDataStorage.ApprovePO)
            {
                module.Click += delegate { ApproveIONAPI(); };
                // On large devices AdjustIconLayout also resizes every spacer, not only this
                // tile's.
                AdjustIconLayout(icon);
                module.Visibility = ViewStates.Visible;
                icon.Visibility = ViewStates.Visible;
                FindViewById<Space>(Resource.Id.vspace_approveapprover).Visibility = ViewStates.Visible;
            }
            else
            {
                module.Visibility = ViewStates.Gone;
                icon.Visibility = ViewStates.Gone;
                FindViewById<Space>(Resource.Id.vspace_approveapprover).Visibility = ViewStates.Gone;
            }
            // The locals are cleared and looked up again for each tile, so no block acts on the
            // previous tile's views.
            icon = null;
            module = null;
            
            module = FindViewById<LinearLayout>(Resource.Id.ModuleInquirer);
            icon = FindViewById<ImageView>(Resource.Id.IconInquirer);
            if (GlobalDataStorage.Inquire)
            {
                module.Click += delegate { InquireIONAPI(); };
                AdjustIconLayout(icon);
                module.Visibility = ViewStates.Visible;
                icon.Visibility = ViewStates.Visible;
                FindViewById<Space>(Resource.Id.vspace_inquireinquirer).Visibility = ViewStates.Visible;
            }
            else
            {
                module.Visibility = ViewStates.Gone;
                icon.Visibility = ViewStates.Gone;
                FindViewById<Space>(Resource.Id.vspace_inquireinquirer).Visibility = ViewStates.Gone;
            }
            icon = null;
            module = null;

            module = FindViewById<LinearLayout>(Resource.Id.ModuleInspector);
            icon = FindViewById<ImageView>(Resource.Id.IconInspector);
            if (GlobalDataStorage.Inspect)
            {
                module.Click += delegate { InspectIONAPI(); };
                AdjustIconLayout(icon);
                module.Visibility = ViewStates.Visible;
                icon.Visibility = ViewStates.Visible;
                FindViewById<Space>(Resource.Id.vspace_inspectinspector).Visibility = ViewStates.Visible;
            }
            else
            {
                module.Visibility = ViewStates.Gone;
                icon.Visibility = ViewStates.Gone;
                FindViewById<Space>(Resource.Id.vspace_inspectinspector).Visibility = ViewStates.Gone;
            }
            icon = null;

            icon = FindViewById<ImageView>(Resource.Id.IconManager);
            module = FindViewById<LinearLayout>(Resource.Id.ModuleManager);
            if (GlobalDataStorage.Manage)
            {
                module.Click += delegate { ManageIONAPI(); };
                AdjustIconLayout(icon);
                FindViewById<Space>(Resource.Id.vspace_managemanager).Visibility = ViewStates.Visible;
                module.Visibility = ViewStates.Visible;
                icon.Visibility = ViewStates.Visible;
            }
            else
            {
                FindViewById<Space>(Resource.Id.vspace_managemanager).Visibility = ViewStates.Gone;
                module.Visibility = ViewStates.Gone;
                icon.Visibility = ViewStates.Gone;
            }
            icon = null;

            icon = FindViewById<ImageView>(Resource.Id.IconProspector);
            module = FindViewById<LinearLayout>(Resource.Id.ModuleProspector);
            if (GlobalDataStorage.Prospect)
            {
                module.Click += delegate { ProspectIONAPI(); };
                AdjustIconLayout(icon);
                // DO PROSPECT SPACE LAST BECAUSE OF DECENDING ORDER
                FindViewById<Space>(Resource.Id.vspace_prospectprospector).Visibility = ViewStates.Visible;
                module.Visibility = ViewStates.Visible;
                icon.Visibility = ViewStates.Visible;
            }
            else
            {
                // DO PROSPECT SPACE LAST BECAUSE OF DECENDING ORDER
                FindViewById<Space>(Resource.Id.vspace_prospectprospector).Visibility = ViewStates.Gone;
                module.Visibility = ViewStates.Gone;
                icon.Visibility = ViewStates.Gone;
            }
            icon = null;
            module = null;

            module = FindViewById<LinearLayout>(Resource.Id.ModuleCounter);
            icon = FindViewById<ImageView>(Resource.Id.IconCounter);
            if (GlobalDataStorage.Count)
            {
                module.Click += delegate { CountIONAPI(); };
                AdjustIconLayout(icon);
                FindViewById<Space>(Resource.Id.vspace_countcounter).Visibility = ViewStates.Visible;
                module.Visibility = ViewStates.Visible;
                icon.Visibility = ViewStates.Visible;
            }
            else
            {
                FindViewById<Space>(Resource.Id.vspace_countcounter).Visibility = ViewStates.Gone;
                module.Visibility = ViewStates.Gone;
                icon.Visibility = ViewStates.Gone;
            }
            icon = null;
            module = null;

            module = FindViewById<LinearLayout>(Resource.Id.ModuleReceiver);
            icon = FindViewById<ImageView>(Resource.Id.IconReceiver);
            if (GlobalDataStorage.Receive)
            {
                module.Click += delegate { ReceiveIONAPI(); };
                AdjustIconLayout(icon);
                FindViewById<Space>(Resource.Id.vspace_receivereceiver).Visibility = ViewStates.Visible;
                module.Visibility = ViewStates.Visible;
                icon.Visibility = ViewStates.Visible;
            }
            else
            {
                FindViewById<Space>(Resource.Id.vspace_receivereceiver).Visibility = ViewStates.Gone;
                module.Visibility = ViewStates.Gone;
                icon.Visibility = ViewStates.Gone;
            }
            icon = null;
            module = null;

            module = FindViewById<LinearLayout>(Resource.Id.ModuleShipper);
            icon = FindViewById<ImageView>(Resource.Id.IconShipper);
            // The Shipper tile has no spacer to toggle. Its flag is read as GlobalDataStorage
            // already holds it, because ProcessPostAuthTasks does not set it.
            if (GlobalDataStorage.Ship)
            {
                module.Click += delegate { ShipIONAPI(); };
                AdjustIconLayout(icon);
                module.Visibility = ViewStates.Visible;
                icon.Visibility = ViewStates.Visible;
            }
            else
            {
                module.Visibility = ViewStates.Gone;
                icon.Visibility = ViewStates.Gone;
            }
            icon = null;
        }
        
        /// <summary>
        /// Access is granted by either base module. eFinancials is checked first, and ePO is
        /// checked only when eFinancials is denied. A WebException in either check shows its own
        /// dialog and returns false, so the path goes on to the next check or to NotifyUser.
        /// </summary>
        async private void ApproveIONAPI()
        {
            bool? result = false;

            result = await CheckPermissionIONAPI("role=eFinancials.MainMenu.eFinancials");
            if (result != null)
            {
                if (result == true)
                {
                    // The two sub-permission flags are awaited before GoToApprove, so the
                    // approval screen reads them as fetched.
                    await GetApprovalPermissionsIONAPI();
                    GoToApprove();
                }
                else
                {
                    result = await CheckPermissionIONAPI("role=ePO.MainMenu.ePO");
                    if (result != null)
                    {
                        if (result == true)
                        {
                            await GetApprovalPermissionsIONAPI();
                            GoToApprove();
                        }
                        else
                        {
                            // Reached only when both base checks are false.
                            NotifyUser("eFinancials or ePO");
                        }
                    };
                }
            };
        }

        /// <summary>
        /// Two requests run one after the other, and each stores its true or false result in its
        /// approval sub-flag.
        /// </summary>
        async private Task GetApprovalPermissionsIONAPI()
        {
            GlobalDataStorage.ApprovePOApprovePO = await CheckPermissionIONAPI("role=Mobile.Apps.approvepo");
            GlobalDataStorage.ApprovePOAuthorizeInvoice = await CheckPermissionIONAPI("role=Mobile.Apps.authorizeinvoice");
        }

        /// <summary>
        /// Count, Receive and Ship all require the Inventory role. A false result shows the
        /// permission message naming that module.
        /// </summary>
        async private void CountIONAPI()
        {
            bool? result = false;
            result = await CheckPermissionIONAPI("role=Inventory.Inventory");
            if (result != null)
            {
                if (result == true)
                {
                    GoToCount();
                }
                else
                {
                    NotifyUser("Inventory");
                }
            };
        }

        async private void ReceiveIONAPI()
        {
            bool? result = false;
            result = await CheckPermissionIONAPI("role=Inventory.Inventory");
            if (result != null)
            {
                if (result == true)
                {
                    GoToReceive();
                }
                else
                {
                    NotifyUser("Inventory");
                }
            };
        }

        async private void ShipIONAPI()
        {
            bool? result = false;
            result = await CheckPermissionIONAPI("role=Inventory.Inventory");
            if (result != null)
            {
                if (result == true)
                {
                    GoToShip();
                }
                else
                {
                    NotifyUser("Inventory");
                }
            };
        }

        /// <summary>
        /// Inquire and Prospect require eSite. Inspect and Manage require eService.
        /// </summary>
        async private void InquireIONAPI()
        {
            bool? result = false;
            result = await CheckPermissionIONAPI("role=eSite.eSite");
            if (result != null)
            {
                if (result == true)
                {
                    GoToInquire();
                }
                else
                {
                    NotifyUser("eSite");
                }
            };
        }

        async private void InspectIONAPI()
        {
            bool? result = false;
            result = await CheckPermissionIONAPI("role=eService.eService");
            if (result != null)
            {
                if (result == true)
                {
                    GoToInspect();
                }
                else
                {
                    NotifyUser("eService");
                }
            };
        }

        async private void ManageIONAPI()
        {
            bool? result = false;
            result = await CheckPermissionIONAPI("role=eService.eService");
            if (result != null)
            {
                if (result == true)
                {
                    GoToManage();
                }
                else
                {
                    NotifyUser("eService");
                }
            };
        }

        async private void ProspectIONAPI()
        {
            bool? result = false;
            result = await CheckPermissionIONAPI("role=eSite.eSite");
            if (result != null)
            {
                if (result == true)
                {
                    GoToProspect();
                }
                else
                {
                    NotifyUser("eSite");
                }
            };
        }

        /// <summary>
        /// Builds the query by appending the role to "/session?": "role=eSite.eSite" becomes
        /// "/session?role=eSite.eSite". The result is true only when the reply is exactly "true". A
        /// reply of "unauthorized" gives false and a dialog that redirects to login when dismissed.
        /// Because false is returned, the caller also shows its own permission message. Exceptions
        /// other than WebException show the error text and return false.
        /// </summary>
        async private Task<bool> CheckPermissionIONAPI(string role)
        {
            bool bResult = false;
            
            try
            {
                var result = await Dorveren.PropMgmt.QuickTask.Shared.XPlatCommon.GetAuthorizedData("/session?" + role);

                if (result != null)
                {
                    bResult = result == "true";
                    // GetAuthorizedData hands an HTTP 401 back as the text "unauthorized" instead
                    // of throwing, so it is shown here as the WebException catch below would.
                    if (result == "unauthorized")
                    {
                        CommonFunctions.ShowMessage("Invalid session", this).DismissEvent += new EventHandler((sender, e) =>
                        {
                            CommonFunctions.RedirectToLogin(this, "");
                        }
                        );
                    }
                }
                
            }
            catch (WebException wfe)
            {
                bResult = false; // tell the user the subsequent individual message about no permission.
                // Only an HTTP 401 leads to the login redirect. Any other WebException returns
                // false silently, and the caller then shows NotifyUser.
                if ((wfe.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.Unauthorized)
                {
                    CommonFunctions.ShowMessage("Invalid session", this).DismissEvent += new EventHandler((sender, e) =>
                    {
                        CommonFunctions.RedirectToLogin(this, "");
                    }
                    );
                }
            }
            catch (Exception fe)
            {
                bool gotologin = false;
                CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(fe, ref gotologin), this).DismissEvent += new EventHandler((sender, e) =>
                {
                    if (gotologin)
                        CommonFunctions.RedirectToLogin(this, "");
                }
                );
                return false;
            }
            return bResult;
        }

        /// <summary>
        /// Follows the same steps as SetupScreenIONAPI, but wires the blocking handlers (Approve,
        /// Inquire and the rest) that call CheckPermission.
        /// </summary>
        private void SetupScreen()
        {
            ActionBar.SetIcon(Android.Resource.Color.Transparent);

            ImageView icon;
            LinearLayout module;
            icon = FindViewById<ImageView>(Resource.Id.IconApprover);
            module = FindViewById<LinearLayout>(Resource.Id.ModuleApprover);

            if (GlobalDataStorage.ApprovePO)
            {
                module.Click += delegate { Approve(); };
                AdjustIconLayout(icon);
                module.Visibility = ViewStates.Visible;
                icon.Visibility = ViewStates.Visible;
                FindViewById<Space>(Resource.Id.vspace_approveapprover).Visibility = ViewStates.Visible;
            }
            else
            {
                module.Visibility = ViewStates.Gone;
                icon.Visibility = ViewStates.Gone;
                FindViewById<Space>(Resource.Id.vspace_approveapprover).Visibility = ViewStates.Gone;
            }
            // The locals are reset before each tile's lookup, so each block works only on its own
            // views.
            icon = null;
            module = null;

            module = FindViewById<LinearLayout>(Resource.Id.ModuleInquirer);
            icon = FindViewById<ImageView>(Resource.Id.IconInquirer);
            if (GlobalDataStorage.Inquire)
            {
                module.Click += delegate { Inquire(); };
                AdjustIconLayout(icon);
                module.Visibility = ViewStates.Visible;
                icon.Visibility = ViewStates.Visible;
                FindViewById<Space>(Resource.Id.vspace_inquireinquirer).Visibility = ViewStates.Visible;
            }
            else
            {
                module.Visibility = ViewStates.Gone;
                icon.Visibility = ViewStates.Gone;
                FindViewById<Space>(Resource.Id.vspace_inquireinquirer).Visibility = ViewStates.Gone;
            }
            icon = null;
            module = null;

            module = FindViewById<LinearLayout>(Resource.Id.ModuleInspector);
            icon = FindViewById<ImageView>(Resource.Id.IconInspector);
            if (GlobalDataStorage.Inspect)
            {
                module.Click += delegate { Inspect(); };
                AdjustIconLayout(icon);
                module.Visibility = ViewStates.Visible;
                icon.Visibility = ViewStates.Visible;
                FindViewById<Space>(Resource.Id.vspace_inspectinspector).Visibility = ViewStates.Visible;
            }
            else
            {
                module.Visibility = ViewStates.Gone;
                icon.Visibility = ViewStates.Gone;
                FindViewById<Space>(Resource.Id.vspace_inspectinspector).Visibility = ViewStates.Gone;
            }
            icon = null;

            icon = FindViewById<ImageView>(Resource.Id.IconManager);
            module = FindViewById<LinearLayout>(Resource.Id.ModuleManager);
            if (GlobalDataStorage.Manage)
            {
                module.Click += delegate { Manage(); };
                AdjustIconLayout(icon);
                FindViewById<Space>(Resource.Id.vspace_managemanager).Visibility = ViewStates.Visible;
                module.Visibility = ViewStates.Visible;
                icon.Visibility = ViewStates.Visible;
            }
            else
            {
                FindViewById<Space>(Resource.Id.vspace_managemanager).Visibility = ViewStates.Gone;
                module.Visibility = ViewStates.Gone;
                icon.Visibility = ViewStates.Gone;
            }
            icon = null;

            icon = FindViewById<ImageView>(Resource.Id.IconProspector);
            module = FindViewById<LinearLayout>(Resource.Id.ModuleProspector);
            if (GlobalDataStorage.Prospect)
            {
                module.Click += delegate { Prospect(); };
                AdjustIconLayout(icon);
                // DO PROSPECT SPACE LAST BECAUSE OF DECENDING ORDER
                FindViewById<Space>(Resource.Id.vspace_prospectprospector).Visibility = ViewStates.Visible;
                
                module.Visibility = ViewStates.Visible;
                icon.Visibility = ViewStates.Visible;
            }
            else
            {
                // DO PROSPECT SPACE LAST BECAUSE OF DECENDING ORDER
                FindViewById<Space>(Resource.Id.vspace_prospectprospector).Visibility = ViewStates.Gone;
                module.Visibility = ViewStates.Gone;
                icon.Visibility = ViewStates.Gone;
            }
            icon = null;
            module = null;

            module = FindViewById<LinearLayout>(Resource.Id.ModuleCounter);
            icon = FindViewById<ImageView>(Resource.Id.IconCounter);
            if (GlobalDataStorage.Count)
            {
                module.Click += delegate { Count(); };
                AdjustIconLayout(icon);
                // GET THE SPACE DONE EARLIER IN CASE PROSPECT WAS FALSE
                FindViewById<Space>(Resource.Id.vspace_countcounter).Visibility = ViewStates.Visible;
                module.Visibility = ViewStates.Visible;
                icon.Visibility = ViewStates.Visible;
            }
            else
            {
                // GET THE SPACE DONE EARLIER IN CASE PROSPECT WAS FALSE
                FindViewById<Space>(Resource.Id.vspace_countcounter).Visibility = ViewStates.Gone;
                module.Visibility = ViewStates.Gone;
                icon.Visibility = ViewStates.Gone;
            }
            icon = null;
            module = null;

            module = FindViewById<LinearLayout>(Resource.Id.ModuleReceiver);
            icon = FindViewById<ImageView>(Resource.Id.IconReceiver);
            if (GlobalDataStorage.Receive)
            {
                module.Click += delegate { Receive(); };
                AdjustIconLayout(icon);
                // GET THE SPACE DONE EARLIER IN CASE PROSPECT WAS FALSE
                FindViewById<Space>(Resource.Id.vspace_receivereceiver).Visibility = ViewStates.Visible;
                module.Visibility = ViewStates.Visible;
                icon.Visibility = ViewStates.Visible;
            }
            else
            {
                // GET THE SPACE DONE EARLIER IN CASE PROSPECT WAS FALSE
                FindViewById<Space>(Resource.Id.vspace_receivereceiver).Visibility = ViewStates.Gone;
                module.Visibility = ViewStates.Gone;
                icon.Visibility = ViewStates.Gone;
            }
            icon = null;
            module = null;

            module = FindViewById<LinearLayout>(Resource.Id.ModuleShipper);
            icon = FindViewById<ImageView>(Resource.Id.IconShipper);
            // The Ship flag is read as it stands, and this tile has no spacer to toggle.
            if (GlobalDataStorage.Ship)
            {
                module.Click += delegate { Ship(); };
                AdjustIconLayout(icon);
                module.Visibility = ViewStates.Visible;
                icon.Visibility = ViewStates.Visible;
            }
            else
            {
                module.Visibility = ViewStates.Gone;
                icon.Visibility = ViewStates.Gone;
            }
            icon = null;
        }

        /// <summary>
        /// Blocking version of ApproveIONAPI. CheckPermission returns null when the request throws,
        /// after its own error dialog, and in that case nothing else happens.
        /// </summary>
        private void Approve()
        {
            bool? result = false;

            result = CheckPermission("role=eFinancials.MainMenu.eFinancials");
            if (result != null)
            {
                if (result == true)
                {
                    GetApprovalPermissions();
                    GoToApprove();
                }
                else
                {
                    result = CheckPermission("role=ePO.MainMenu.ePO");
                    if (result != null)
                    {
                        if (result == true)
                        {
                            GetApprovalPermissions();
                            GoToApprove();
                        }
                        else
                        {
                            NotifyUser("eFinancials or ePO");
                        }
                    };
                };
            };
        }

        /// <summary>
        /// Comparing to true turns a null result (a failed request) into false.
        /// </summary>
        private void GetApprovalPermissions()
        {
            GlobalDataStorage.ApprovePOApprovePO = CheckPermission("role=Mobile.Apps.approvepo") == true;
            GlobalDataStorage.ApprovePOAuthorizeInvoice = CheckPermission("role=Mobile.Apps.authorizeinvoice") == true;
        }
        
        /// <summary>
        /// CheckPermission runs on the UI thread inside the click handler, so the screen waits for
        /// the reply. A null result skips both navigation and the permission message.
        /// </summary>
        private void Count()
        {
            bool? result = false;
            result = CheckPermission("role=Inventory.Inventory");
            if (result != null)
            {
                if (result == true)
                {
                    GoToCount();
                }
                else
                {
                    NotifyUser("Inventory");
                }
            };
        }

        private void Receive()
        {
            bool? result = false;
            result = CheckPermission("role=Inventory.Inventory");
            if (result != null)
            {
                if (result == true)
                {
                    GoToReceive();
                }
                else
                {
                    NotifyUser("Inventory");
                }
            };
        }

        private void Ship()
        {
            bool? result = false;
            result = CheckPermission("role=Inventory.Inventory");
            if (result != null)
            {
                if (result == true)
                {
                    GoToShip();
                }
                else
                {
                    NotifyUser("Inventory");
                }
            };
        }

        private void Inquire()
        {
            bool? result = false;
            result = CheckPermission("role=eSite.eSite");
            if (result != null)
            {
                if (result == true)
                {
                    GoToInquire();
                }
                else
                {
                    NotifyUser("eSite");
                }
            };
        }

        private void Inspect()
        {
            bool? result = false;
            result = CheckPermission("role=eService.eService");
            if (result != null)
            {
                if (result == true)
                {
                    GoToInspect();
                }
                else
                {
                    NotifyUser("eService");
                }
            };
        }

        private void Manage()
        {
            bool? result = false;
            result = CheckPermission("role=eService.eService");
            if (result != null)
            {
                if (result == true)
                {
                    GoToManage();
                }
                else
                {
                    NotifyUser("eService");
                }
            };
        }

        private void Prospect()
        {
            bool? result = false;
            result = CheckPermission("role=eSite.eSite");
            if (result != null)
            {
                if (result == true)
                {
                    GoToProspect();
                }
                else
                {
                    NotifyUser("eSite");
                }
            };
        }

        /// <summary>
        /// Sets the icon to 80x80 dp on devices that pass the 7-inch check and 60x60 dp on others,
        /// converted to pixels by Pixels_From_DIPs. On large devices every tile spacer is also set
        /// to 50 dp, which is repeated for each visible tile with the same result. The icon's
        /// LayoutParameters object is changed in place and is not assigned back.
        /// </summary>
        private void AdjustIconLayout(ImageView icon)
        {
            int targetv = 80;
            int targeth = 80;

            if (!DeviceIs7InchPlus)
            {
                targetv = 60;
                targeth = 60;
            }
            else
            {
                // These run only on large devices. Smaller devices keep the spacer heights from
                // the layout file.
                FindViewById<Space>(Resource.Id.vspace_approveapprover).LayoutParameters.Height = CommonFunctions.Pixels_From_DIPs(this, 50);
                FindViewById<Space>(Resource.Id.vspace_countcounter).LayoutParameters.Height = CommonFunctions.Pixels_From_DIPs(this, 50);
                FindViewById<Space>(Resource.Id.vspace_inquireinquirer).LayoutParameters.Height = CommonFunctions.Pixels_From_DIPs(this, 50);
                FindViewById<Space>(Resource.Id.vspace_inspectinspector).LayoutParameters.Height = CommonFunctions.Pixels_From_DIPs(this, 50);
                FindViewById<Space>(Resource.Id.vspace_managemanager).LayoutParameters.Height = CommonFunctions.Pixels_From_DIPs(this, 50);
                FindViewById<Space>(Resource.Id.vspace_prospectprospector).LayoutParameters.Height = CommonFunctions.Pixels_From_DIPs(this, 50);
                FindViewById<Space>(Resource.Id.vspace_receivereceiver).LayoutParameters.Height = CommonFunctions.Pixels_From_DIPs(this, 50);
            }

            ViewGroup.LayoutParams myP = icon.LayoutParameters;
            myP.Height = CommonFunctions.Pixels_From_DIPs(this, targetv);
            myP.Width = CommonFunctions.Pixels_From_DIPs(this, targeth);
        }
        
        /// <summary>
        /// Makes a blocking GET for the session endpoint with the role as its query, passing the
        /// cookies and base URL from CommonFunctions. The whole reply is read as text. A reply
        /// containing "object moved", checked in lower case, is treated as an invalid session.
        /// Otherwise the result is true only for exactly "true". Any exception shows its message
        /// and returns null, so callers take neither branch.
        /// </summary>
        private bool? CheckPermission(string role)
        {
            bool bResult = false;

            try
            {
                var request = Dorveren.PropMgmt.QuickTask.Shared.XPlatCommon.PELDEVIOWebRequest("GET", "session", role, "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(this));
                var response = request.GetResponse();

                if (response != null)
                {
                    string csres = new StreamReader(response.GetResponseStream()).ReadToEnd();

                    if (csres.ToLower().Contains("object moved"))
                    {
                        // THIS HAPPENS WHEN YOU DELETE A USER
                        DoNotNotify = true;
                        CommonFunctions.ShowMessage("Invalid Session", this).DismissEvent += new EventHandler((sender, e) =>
                        {
                            CommonFunctions.RedirectToLogin(this, "");
                        }
                        );
                    }
                    else
                    {
                        bResult = csres == "true";
                    }
                    
                }
            }
            catch (Exception fe)
            {
                bool gotologin = false;
                CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(fe, ref gotologin), this).DismissEvent += new EventHandler((sender, e) =>
                {
                    if (gotologin)
                        CommonFunctions.RedirectToLogin(this, "");
                }
                );
                return null;

            }
            return bResult;
            
        }

        /// <summary>
        /// Set only by CheckPermission's invalid session branch, and read only by NotifyUser.
        /// </summary>
        private bool DoNotNotify;
        /// <summary>
        /// Shows "To access this feature, you need permission to the " followed by the module name,
        /// unless DoNotNotify is set.
        /// </summary>
        private void NotifyUser(string module)
        {
            if (DoNotNotify)
                return;

            CommonFunctions.ShowMessage("To access this feature, you need permission to the " + module + " module. ", this);
        }

        protected override void OnStart()
        {
            base.OnStart();
            Console.WriteLine("OnStart MainActivity");
            CommonFunctions.CustomizeActionBar(this, "QuickTask", false);
        }

        /// <summary>
        /// Reads the current Firebase instance token, which can be null or empty if no token has
        /// been generated yet.
        /// </summary>
        private static string getFCMToken()
        {
            string fcmtoken = FirebaseInstanceId.Instance.Token;
            return fcmtoken;
        }

        /// <summary>
        /// Static and internal, so other code that holds a Context can trigger registration. With
        /// no token nothing is sent. Otherwise UseMingle chooses the async XPlatCommon PUT or the
        /// direct web request.
        /// </summary>
        internal static void AllAboutGCM(Android.Content.Context ctx)
        {
            string fcmtoken = getFCMToken();

            if (!string.IsNullOrEmpty(fcmtoken))
            {
                if (CommonFunctions.UseMingle(ctx))
                {
                    SaveRegistrationIONAPI(ctx, fcmtoken.ToString());
                }
                else {
                    SaveRegistration(ctx, fcmtoken.ToString());
                }

            }
        }

        /// <summary>
        /// Builds the JSON body by concatenation: the token "t1" becomes
        /// {"AppId":…,"DeviceToken":"t1","DeviceType":"android"}. It is sent with PUT to "/Device"
        /// through PostAuthorizedData. Because this is async void, any failure is caught here and
        /// shown as a message on ctx.
        /// </summary>
        async private static void SaveRegistrationIONAPI(Android.Content.Context ctx, string regid)
        {
            if (regid != null)
            {
                string postData = "{\"AppId\":\"" + FCM_APP_ID + "\",\"DeviceToken\":\"" + regid + "\",\"DeviceType\":\"android\"}";

                try
                {
                    await Dorveren.PropMgmt.QuickTask.Shared.XPlatCommon.PostAuthorizedData("/Device", Dorveren.PropMgmt.QuickTask.Shared.XPlatCommon.HttpContentTypes.JSON, postData, "PUT");
                }
                catch (Exception fe)
                {
                    CommonFunctions.ShowMessage(fe.Message, ctx);
                }
            }
        }

        /// <summary>
        /// Sends the same device JSON with PUT to the "device" endpoint through PELDEVIOWebRequest,
        /// using the stored cookies and base URL. The result of ProcessResponse is not used, and
        /// failures are only written to the console.
        /// </summary>
        async private static void SaveRegistration(Android.Content.Context ctx, string regid)
        {
            try
            {
                if (regid != null)
                {
                    var request = Dorveren.PropMgmt.QuickTask.Shared.XPlatCommon.PELDEVIOWebRequest("PUT", "device", "", "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(ctx));
                    // The body has to be fully written and the stream closed before
                    // GetResponseAsync, which completes and sends the request.
                    using (var writer = new StreamWriter(request.GetRequestStream()))
                    {
                        string postData = "{\"AppId\":\"" + FCM_APP_ID + "\",\"DeviceToken\":\"" + regid + "\",\"DeviceType\":\"android\"}";
                        writer.Write(postData);
                        writer.Close();
                    }

                    HttpWebResponse response = (HttpWebResponse)await request.GetResponseAsync();
                    ProcessResponse(response);
                }
            }
            catch (Exception fe)
            {
                Console.Write(fe.Message);
            }
        }

        /// <summary>
        /// Finish runs after the base handling so the activity closes when Back is pressed.
        /// </summary>
        public override void OnBackPressed()
        {
            Console.WriteLine("MainActivity OnBackPressed");
            base.OnBackPressed();
            Finish();
        }

        /// <summary>
        /// Compares the status enum's name with "OK", so only HTTP 200 gives true. A 204 reply
        /// gives "NoContent" and returns false.
        /// </summary>
        public static bool ProcessResponse(HttpWebResponse httpRes)
        {
            return (httpRes.StatusCode.ToString() == "OK");
        }
    }
}

/*
 * Base activity for the app's screens. It fixes portrait orientation and slide transitions, builds
 * the shared main menu with items shown according to the module flags in GlobalDataStorage, and
 * routes menu selections. Each module item first checks the user's role on the server, through
 * async XPlatCommon.GetAuthorizedData when UseMingle is on, otherwise through a blocking
 * cookie-based session request. It then starts the target activity with ClearTop or shows a
 * no-permission message. Log off follows the same split: one path deletes the stored account and
 * clears tenant and session ids, the other sends a Delete session request and drops the cookies.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Dorveren.PropMgmt.QuickTask.AndroidUI;
using Dorveren.PropMgmt.QuickTask.Shared;
using System.Net;
using System.IO;
using Dorveren.PropMgmt.QuickTask.Model;

namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
    [Activity(Label = "QuickTaskBaseActivity")]
    public class QuickTaskBaseActivity : Activity
    {

        /// <summary>
        /// account and store are used only by LogOffIONAPI, which creates store on first use.
        /// </summary>
        private Xamarin.Auth.Account account;
        private Xamarin.Auth.AccountStore store;
        /// <summary>
        /// Set once a blocking permission check finds the session has expired, and never reset in
        /// this class, so NotifyUser stays silent for this activity from then on.
        /// </summary>
        private Boolean DoNotNotify;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            OverridePendingTransition(Resource.Animation.slide_in_left, Resource.Animation.slide_out_left);
            RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;
        }

        protected override void OnResume()
        {
            base.OnResume();
            // OnResume repeats the slide transition set in OnCreate.
            OverridePendingTransition(Resource.Animation.slide_in_left, Resource.Animation.slide_out_left);
        }

        /// <summary>
        /// Inflates mainmenu for every subclass and shows each module item only if its
        /// GlobalDataStorage flag is set. mm_gettoqt and mm_usesso are always hidden.
        /// </summary>
        public override bool OnCreateOptionsMenu(Android.Views.IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.mainmenu, menu);

            menu.FindItem(Resource.Id.mm_approve).SetVisible(GlobalDataStorage.ApprovePO);
            
            menu.FindItem(Resource.Id.mm_inquire).SetVisible(GlobalDataStorage.Inquire);
            menu.FindItem(Resource.Id.mm_inspect).SetVisible(GlobalDataStorage.Inspect);
            menu.FindItem(Resource.Id.mm_manage).SetVisible(GlobalDataStorage.Manage);
            menu.FindItem(Resource.Id.mm_prospect).SetVisible(GlobalDataStorage.Prospect);
            menu.FindItem(Resource.Id.mm_count).SetVisible(GlobalDataStorage.Count);
            menu.FindItem(Resource.Id.mm_receive).SetVisible(GlobalDataStorage.Receive);
            menu.FindItem(Resource.Id.mm_gettoqt).SetVisible(false);
            menu.FindItem(Resource.Id.mm_usesso).SetVisible(false);
            return true;

        }


        /// <summary>
        /// This method is async but contains no await, so it runs to completion synchronously on
        /// the caller's thread.
        /// </summary>
        private async void LogOffIONAPI()
        {

            // Determine accounts
            if (store == null)
            {
                store = Xamarin.Auth.AccountStore.Create();
            }

           

            // The tenant id serves as the service name for both lookup and delete, so it must be
            // read here before it is blanked below. Only the first matching account is removed.
            account = store.FindAccountsForService(XPlatCommon.CurrentTenantID).FirstOrDefault();

            string refreshtoken = "";
            if (account != null)
            {
                refreshtoken = account.Properties["refresh_token"];
                store.Delete(account, XPlatCommon.CurrentTenantID);
                // remove the refresh token
            }


          Dorveren.PropMgmt.QuickTask.Shared.XPlatCommon.CurrentTenantID = "";
            Dorveren.PropMgmt.QuickTask.Shared.XPlatCommon.X_IPM_SessionId = "";

            AuthenticationState.Authenticator = null;

            Intent i = new Intent(this, typeof(Login));
            i.AddFlags(ActivityFlags.ClearTop);
            StartActivity(i);

        }


        /// <summary>
        /// Cookies are cleared only after the request, because GetCookies supplies them to
        /// authenticate the Delete. Any failure of that request is swallowed, so Login opens either
        /// way.
        /// </summary>
        public void GoToLoginScreen()
        {

            if (CommonFunctions.UseMingle(this))
            {
                LogOffIONAPI();
                return;
            }
            HttpWebRequest oReq = Dorveren.PropMgmt.QuickTask.Shared.XPlatCommon.PELDEVIOWebRequest("Delete", "session", "", "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(this));


            try
            {


                // Reading and closing the response completes the request before the stored cookies
                // are dropped.
                HttpWebResponse oResp = (HttpWebResponse)oReq.GetResponse();
                StreamReader readStream = new StreamReader(oResp.GetResponseStream());
                string jsonResult = readStream.ReadToEnd();
                string httpStatus = oResp.StatusCode.ToString();
                oResp.Close();

            }

            catch (Exception ex) {
            }



            GlobalDataStorage.CookieStorage = null;
            Intent i = new Intent(this, typeof(Login));
            i.AddFlags(ActivityFlags.ClearTop);
            StartActivity(i);
        }




        /// <summary>
        /// Each navigation helper starts one screen with ClearTop, so activities above an existing
        /// instance of the target are finished rather than stacked again. Count and Ship both open
        /// WarehouseList.
        /// </summary>
        public void GoToCount()
        {
            Intent i = new Intent(this, typeof(WarehouseList));
            i.AddFlags(ActivityFlags.ClearTop);
            StartActivity(i);
        }

        public void GoToReceive()
        {
            Intent i = new Intent(this, typeof(InvReceiptList));
            i.AddFlags(ActivityFlags.ClearTop);
            StartActivity(i);

        }

        public void GoToShip()
        {
            Intent i = new Intent(this, typeof(WarehouseList));
            i.AddFlags(ActivityFlags.ClearTop);
            StartActivity(i);

        }

        public void GoToApprove()
        {
            Intent i = new Intent(this, typeof(ApprovalMenu));
            i.AddFlags(ActivityFlags.ClearTop);
            StartActivity(i);
        }


        public void GoToManage()
        {
            Intent i = new Intent(this, typeof(ManageTasks));
            i.AddFlags(ActivityFlags.ClearTop);
            StartActivity(i);
        }


        /// <summary>
        /// Started for result with request code 0 and UseMingle set to "n". No ClearTop flag is
        /// added, so the settings screen opens on top of the current one.
        /// </summary>
        public void ShowSettings()
        {
            Intent i = new Intent(this, typeof(UserPreferences));
            i.PutExtra("UseMingle", "n");
            StartActivityForResult(i, 0);
        }


        /// <summary>
        /// Prospect and Inspect both open PropertyList and differ only in the CalledFrom extra they
        /// pass.
        /// </summary>
        public void GoToProspect()
        {
            Intent i = new Intent(this, typeof(PropertyList));
            i.PutExtra("CalledFrom", "prospect");
            i.AddFlags(ActivityFlags.ClearTop);
            StartActivity(i);
        }


        public void GoToInspect()
        {
            Intent i = new Intent(this, typeof(PropertyList));
            i.PutExtra("CalledFrom", "inspect");
            i.AddFlags(ActivityFlags.ClearTop);
            StartActivity(i);
        }

        public void GoToInquire()
        {
            Intent i = new Intent(this, typeof(InquireTypes));
            i.AddFlags(ActivityFlags.ClearTop);
            StartActivity(i);
        }


        /// <summary>
        /// Because this is async void, the call in OnOptionsItemSelected returns at once.
        /// Navigation or the message happens when the role check completes.
        /// </summary>
        private async void ValidateAndGoToInspectIONAPI()
        {
            if (await CheckPermissionIONAPI("role=eService.eService"))
            {
                GoToInspect();
            }
            else
            {
                NotifyUser("eService");
            }
        }

        private async void ValidateAndGoToInquireIONAPI()
        {
            if (await CheckPermissionIONAPI("role=eSite.eSite"))
            {
                GoToInquire();
            }
            else
            {
                NotifyUser("eSite");
            }
        }

        private async void ValidateAndGoToManageIONAPI()
        {
            if (await CheckPermissionIONAPI("role=eService.eService"))
            {
                GoToManage();
            }
            else
            {
                NotifyUser("eService");
            }
        }

        private async void ValidateAndGoToProspectIONAPI()
        {
            if (await CheckPermissionIONAPI("role=eSite.eSite"))
            {
                GoToProspect();
            }
            else
            {
                NotifyUser("eSite");
            }
        }

        private async void ValidateAndGoToCountIONAPI()
        {
            if (await CheckPermissionIONAPI("role=Inventory.Inventory"))
            {
                GoToCount();
            }
            else
            {
                NotifyUser("Inventory");
            }
        }

        private async void ValidateAndGoToReceiveIONAPI()
        {
            if (await CheckPermissionIONAPI("role=Inventory.Inventory"))
            {
                GoToReceive();
            }
            else
            {
                NotifyUser("Inventory");
            }
        }

        /// <summary>
        /// Either role grants access. ePO is requested only when eFinancials is denied, so a user
        /// with neither role causes two requests.
        /// </summary>
        private async void ValidateAndGoToApproveIONAPI()
        {
            if (await CheckPermissionIONAPI("role=eFinancials.MainMenu.eFinancials"))
            {
                GoToApprove();
            }
            else if (await CheckPermissionIONAPI("role=ePO.MainMenu.ePO"))
            {
                GoToApprove();
            }

            else
            {
                NotifyUser("eFinancials or ePO");
            }
        }


        /// <summary>
        /// The role query is appended to /Session. Only the exact reply "true" grants access, and a
        /// null reply counts as denied.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> CheckPermissionIONAPI(string role )
        {

            bool bResult = false;


        string returnstring = await XPlatCommon.GetAuthorizedData("/Session?" + role);
            if (returnstring != null)
            {
                bResult = (returnstring == "true");
            }


            return bResult;
        }



        /// <summary>
        /// The blocking variants below call CheckPermission directly, so the menu tap waits for the
        /// HTTP round trip before anything opens.
        /// </summary>
        private void ValidateAndGoToInspect()
        {
            if (CheckPermission("role=eService.eService"))
            {
                GoToInspect();
            }
            else
            {
                NotifyUser("eService");
            }
        }

        private void ValidateAndGoToInquire()
        {
            if (CheckPermission("role=eSite.eSite"))
            {
                GoToInquire();
            }
            else
            {
                NotifyUser("eSite");
            }


        }



        private void ValidateAndGoToManage()
        {
            if (CheckPermission("role=eService.eService"))
            {
                GoToManage();
            }
            else
            {
                NotifyUser("eService");
            }


        }

        private void ValidateAndGoToProspect()
        {
            if (CheckPermission("role=eSite.eSite"))
            {
                GoToProspect();
            }
            else
            {
                NotifyUser("eSite");
            }
        }

        private void ValidateAndGoToCount()
        {
            if (CheckPermission("role=Inventory.Inventory"))
            {
                GoToCount();
            }
            else
            {
                NotifyUser("Inventory");
            }
        }

        private void ValidateAndGoToReceive()
        {
            if (CheckPermission("role=Inventory.Inventory"))
            {
                GoToReceive();
            }
            else
            {
                NotifyUser("Inventory");
            }
        }

        private void ValidateAndGoToApprove()
        {
            // As in the async path, ePO is checked only after eFinancials is denied. Each granted
            // branch refreshes the approval sub-flags before opening ApprovalMenu.
            if (CheckPermission("role=eFinancials.MainMenu.eFinancials"))
            {
                GetApprovalPermissions();
                GoToApprove();
            }
            else if (CheckPermission("role=ePO.MainMenu.ePO"))
            {
                GetApprovalPermissions();
                GoToApprove();
            }
            else
            {
                NotifyUser("eFinancials or ePO");
            }
        }

        /// <summary>
        /// The approval sub-permissions, fetched as the Approve tile does, so that ApprovalMenu
        /// reads current flags when it is reached from this menu.
        /// </summary>
        private void GetApprovalPermissions()
        {
            // Each flag stores the raw check result, so a failed or expired request leaves it
            // false.
            GlobalDataStorage.ApprovePOApprovePO = CheckPermission("role=Mobile.Apps.approvepo");
            GlobalDataStorage.ApprovePOAuthorizeInvoice = CheckPermission("role=Mobile.Apps.authorizeinvoice");
        }


        /// <summary>
        /// Makes a blocking request. A reply containing "object moved" is treated as an expired
        /// session: DoNotNotify silences NotifyUser, and closing the dialog opens the login screen.
        /// A failed request shows its error and counts as no permission.
        /// </summary>
        private bool CheckPermission(string role)
        {
            bool bResult = false;

            // GetCookies throws when no session is stored, before any request is made.
            HttpWebRequest oReq = Dorveren.PropMgmt.QuickTask.Shared.XPlatCommon.PELDEVIOWebRequest("GET", "session", role, "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(this));

            WebResponse response;
            try
            {
                response = oReq.GetResponse();
            }
            catch (Exception ex)
            {
                bool gotologin = false;
                // GetErrorMessage sets gotologin before the dialog appears. The DismissEvent
                // delegate reads it later, when Ok closes the dialog.
                CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(ex, ref gotologin), this).DismissEvent += delegate
                {
                    if (gotologin)
                        CommonFunctions.RedirectToLogin(this);
                };
                return false;
            }
            if (response != null)
            {
                StreamReader readStream = new StreamReader(response.GetResponseStream());
                string jsonResult = readStream.ReadToEnd();

                // The body match ignores case. bResult stays false in this branch, so the caller
                // also takes its denied path, where NotifyUser is now silenced.
                if (jsonResult.ToLower().Contains("object moved"))
                {
                    DoNotNotify = true;
                    // bLoginScreen is false here because the redirect is attached to DismissEvent
                    // instead.
                    var dialogMsg = CommonFunctions.ShowMessage("Invalid Session", this, false);
                    dialogMsg.DismissEvent += delegate
                    {
                        CommonFunctions.RedirectToLogin(this);
                    };
                }
                else
                {
                    // This is an exact comparison, so "true" wrapped in quotes or surrounded by
                    // whitespace counts as denied.
                    bResult = (jsonResult == "true");
                }
            }
            return bResult;

        }

        /// <summary>
        /// module is the display name inserted into the message, for example "eFinancials or ePO".
        /// </summary>
        private void NotifyUser(string module)
        {
            if (DoNotNotify) { return; }
            CommonFunctions.ShowMessage("To access this feature, you need permission to the " + module + " module. ", this);
        }

        /// <summary>
        /// Hook for subclasses, run for mm_gettoqt (hidden in OnCreateOptionsMenu) and for the
        /// right-hand item each screen shows from mainmenu. SearchView items are not routed here.
        /// </summary>
        public virtual void QTRightItemClicked()
        {

        }

        /// <summary>
        /// Module items choose the async or the blocking check by the UseMingle preference read at
        /// tap time. Every handled item returns true to consume the event, and unknown ids go to
        /// the base Activity.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {

                case (Resource.Id.mm_manage):
                    {
                     
                        if (CommonFunctions.UseMingle(this))
                        {
                            ValidateAndGoToManageIONAPI();
                        } else
                        {
                            ValidateAndGoToManage();
                        }
                        return true;
                    }

                case (Resource.Id.mm_inspect):
                    {
                        if (CommonFunctions.UseMingle(this))
                        {
                            ValidateAndGoToInspectIONAPI();
                        }
                        else
                        {
                            ValidateAndGoToInspect();
                        }
                        return true;
                    }

                case (Resource.Id.mm_inquire):
                    {
                        if (CommonFunctions.UseMingle(this))
                        {
                            ValidateAndGoToInquireIONAPI();
                        }
                        else
                        {
                            ValidateAndGoToInquire();
                        }
                        return true;
                    }

                case (Resource.Id.mm_prospect):
                    {
                        if (CommonFunctions.UseMingle(this))
                        {
                            ValidateAndGoToProspectIONAPI();
                        }
                        else
                        {
                            ValidateAndGoToProspect();
                        }
                        return true;
                    }

                case (Resource.Id.mm_approve):
                    {
                        if (CommonFunctions.UseMingle(this))
                        {
                            ValidateAndGoToApproveIONAPI();
                        }
                        else
                        {
                            ValidateAndGoToApprove();
                        }
                        return true;
                    }

                case (Resource.Id.mm_count):
                    {
                        if (CommonFunctions.UseMingle(this))
                        {
                            ValidateAndGoToCountIONAPI();
                        }
                        else
                        {
                            ValidateAndGoToCount();
                        }
                        return true;
                    }
                case (Resource.Id.mm_receive):
                    {
                        if (CommonFunctions.UseMingle(this))
                        {
                            ValidateAndGoToReceiveIONAPI();
                        }
                        else
                        {
                            ValidateAndGoToReceive();
                        }
                        return true;
                    }
                case (Resource.Id.mm_preferences):
                    {
                        ShowSettings();
                        return true;
                    }

                case (Resource.Id.mm_logoff):
                    {
                        GoToLoginScreen();
                        return true;
                    }

                // These ids belong to screen-specific menus and all funnel into the single
                // QTRightItemClicked hook. The hook receives no item id, so a subclass must know
                // which of its items it showed.
                case (Resource.Id.mm_gettoqt):
                case (Resource.Id.menuActionRefresh):
                case (Resource.Id.action_logout):
                case (Resource.Id.action_add):
                case (Resource.Id.mnuRight):
                case (Resource.Id.menu_qtright):
                case (Resource.Id.menu_right):
                case (Resource.Id.notes_id):
                case (Resource.Id.menu_release):
                case (Resource.Id.quicktaskAdd):
                case (Resource.Id.action_overflow):
                case (Resource.Id.quicktasknavmenu_right):
                case (Resource.Id.action_settings):
                    {
                        QTRightItemClicked();
                        return true;
                    }





                default:
                    {
                        return base.OnOptionsItemSelected(item);
                    }
            }
        }
    }

}

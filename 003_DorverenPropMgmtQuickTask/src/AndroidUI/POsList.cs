/*
 * Shows the list of purchase orders and opens the items of the one tapped. OnStart shows the busy
 * panel, sets the title and calls CreateListViewAdapter. That method fetches through
 * GetPOsListIONAPI or GetPOsList, depending on CommonFunctions.UseMingle. Both fetch paths parse
 * the body into PO objects with PurchaseOrders.GetPOData, and both return null after showing an
 * alert when anything fails. A non-null result becomes thislist and the adapter's data, and
 * HandleItemClick indexes thislist by row position, so the two must stay the same list.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Dorveren.PropMgmt.QuickTask.Model;
using Dorveren.PropMgmt.QuickTask.Shared;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
    [Activity(Label = "")]
    public class POsList : QuickTaskBaseActivity
    {
        /// <summary>
        /// Same instance handed to POsListAdapter, so ListView row positions index straight into
        /// it.
        /// </summary>
        List<PO> thislist;
        LinearLayout llBusyView;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.POsList);
            ActionBar.SetIcon(Android.Resource.Color.Transparent);
        }

        protected override void OnStart()
        {
            base.OnStart();
            llBusyView = null;
            llBusyView = FindViewById(Resource.Id.llBusyView) as LinearLayout;
            llBusyView.Visibility = Android.Views.ViewStates.Visible;

            CommonFunctions.CustomizeActionBar(this, "Approve PO", false);
            CreateListViewAdapter();
        }

        /// <summary>
        /// Direct path: an unfiltered GET of the PO resource. Instead of throwing, it returns null
        /// after an alert when the session is invalid or any step fails, and CreateListViewAdapter
        /// treats null as "keep what is shown".
        /// </summary>
        public async Task<List<PO>> GetPOsList()
        {
            try
            {
                var webReq = XPlatCommon.PELDEVIOWebRequest("GET", "PO",
                        "", "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(this));
                var webResponse = (HttpWebResponse)await webReq.GetResponseAsync();

                // Checked before the body is read, so a rejected session never reaches the parser.
                if (CommonFunctions.SessionIsNotValid(webResponse))
                {
                    var alert = CommonFunctions.ShowMessage("Invalid session.", this, false);
                    alert.DismissEvent += (sender, e) =>
                    {
                        CommonFunctions.RedirectToLogin(this, "");
                    };
                    return null;
                }

                var responseReader = new StreamReader(webResponse.GetResponseStream());
                string sResponse = responseReader.ReadToEnd();
                webResponse.Close();

                PurchaseOrders podata = new PurchaseOrders();
                return podata.GetPOData(sResponse);
            }
            catch (Exception ex)
            {
                var gotologin = false;
                // Guarded because this public method does not assign the busy panel itself.
                if (llBusyView != null)
                {
                    llBusyView.Visibility = Android.Views.ViewStates.Gone;
                }
                var alert = CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(ex, ref gotologin), this, false);

                alert.DismissEvent += (sender, e) =>
                {
                    if (gotologin)
                    {
                        CommonFunctions.RedirectToLogin(this);
                    }
                };
                return null;
            }
        }

        /// <summary>
        /// Authorized path: fetches /PO as a string and passes it to HandleResponse. A null body
        /// yields null without an alert.
        /// </summary>
        public async Task<List<PO>> GetPOsListIONAPI()
        {
            try
            {
                var sResponse = await XPlatCommon.GetAuthorizedData("/PO");
                if (sResponse != null)
                {
                    return HandleResponse(sResponse);
                }
                return null;
            }
            catch (Exception ex)
            {
                var gotologin = false;
                if (llBusyView != null)
                {
                    llBusyView.Visibility = Android.Views.ViewStates.Gone;
                }
                var alert = CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(ex, ref gotologin), this, false);

                alert.DismissEvent += (sender, e) =>
                {
                    if (gotologin)
                    {
                        CommonFunctions.RedirectToLogin(this);
                    }
                };
                return null;
            }
        }

        /// <summary>
        /// Opens the items screen for the tapped order, passing its KeyGUID as the "pokeyguid"
        /// extra. ClearTop finishes any activities above an existing POItemsList in the back stack
        /// instead of stacking another copy.
        /// </summary>
        private void HandleItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            string POKeyGUID = thislist[e.Position].KeyGUID;
            var pageToShow = new Intent(this, typeof(POItemsList));
            pageToShow.PutExtra("pokeyguid", POKeyGUID.ToString());
            pageToShow.AddFlags(ActivityFlags.ClearTop);
            StartActivity(pageToShow);
        }

        /// <summary>
        /// String-body form of the session check: the exact text "unauthorized" shows the
        /// invalid-session alert and yields null. Any other body goes to the parser, and parse
        /// errors are caught and reported here.
        /// </summary>
        private List<PO> HandleResponse(string responsemessage)
        {
            try
            {
                if (responsemessage != null)
                {
                    if (responsemessage == "unauthorized")
                    {
                        var alert = CommonFunctions.ShowMessage("Invalid session.", this, false);
                        alert.DismissEvent += (sender, e) =>
                        {
                            CommonFunctions.RedirectToLogin(this, "");
                        };
                        return null;
                    }
                }

                PurchaseOrders podata = new PurchaseOrders();
                return podata.GetPOData(responsemessage);
            }
            catch (Exception ex)
            {
                var gotologin = false;
                if (llBusyView != null)
                {
                    llBusyView.Visibility = Android.Views.ViewStates.Gone;
                }
                var alert = CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(ex, ref gotologin), this, false);

                alert.DismissEvent += (sender, e) =>
                {
                    if (gotologin)
                    {
                        CommonFunctions.RedirectToLogin(this);
                    }
                };
                return null;
            }
        }

        /// <summary>
        /// Started from OnStart as async void, so it catches its own exceptions. The fetch methods
        /// hide the busy panel in their own error paths; this method hides it on success or in its
        /// catch.
        /// </summary>
        private async void CreateListViewAdapter()
        {
            try
            {
                // A failed reload returns null; thislist keeps the rows the list still shows.
                List<PO> list;
                if (CommonFunctions.UseMingle(this))
                {
                    list = await GetPOsListIONAPI();
                }
                else
                {
                    list = await GetPOsList();
                }

                if (list != null)
                {
                    thislist = list;
                    var lvPOs = FindViewById(Resource.Id.fastscrollalist) as ListView;
                    lvPOs.Adapter = new POsListAdapter(this, thislist);
                    lvPOs.FastScrollEnabled = true;
                    // OnStart runs this on every start while the same ListView persists, so the
                    // handler is removed before being added again; without that, HandleItemClick
                    // would run more than once per tap.
                    lvPOs.ItemClick -= HandleItemClick;
                    lvPOs.ItemClick += HandleItemClick;
                    llBusyView.Visibility = Android.Views.ViewStates.Gone;
                }
            }
            catch (Exception ex)
            {
                llBusyView.Visibility = Android.Views.ViewStates.Gone;
                // Reached only by failures outside the fetch methods, which catch their own; these
                // are only logged, with no alert.
                System.Console.WriteLine(ex.Message);
            }
        }
    }
}

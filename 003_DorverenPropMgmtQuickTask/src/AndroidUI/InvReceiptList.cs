/*
 * Shows a list of inventory receipts fetched from a server and lets the user open one for editing,
 * add a new one, or delete one from a long-press menu, with a fast-scroll letter index built from
 * the receipts' document IDs. Each network step has two paths chosen by CommonFunctions.UseMingle:
 * an authorized-data path through XPlatCommon, and a legacy HttpWebRequest path with its own
 * session checks. OnStart shows the busy view and loads the list, which is bound to a fresh
 * InvReceiptListAdapter after each load. A delete posts the receipt key and then reloads the list.
 * Opening the detail screen first loads inventory settings, whose flags travel as intent extras.
 * The sMessage field carries error or response text between the request methods and the code that
 * shows it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Dorveren.PropMgmt.QuickTask.Model;
using Dorveren.PropMgmt.QuickTask.Shared;

namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
    /// <summary>
    /// The label is empty here because OnStart sets the visible title through
    /// CommonFunctions.CustomizeActionBar.
    /// </summary>
    [Activity(Label = "")]
    public class InvReceiptList : QuickTaskBaseActivity
    {
        /// <summary>
        /// Shared with the adapter made in SetupListView. The load methods clear this same list
        /// before parsing into it, so the rows on screen and the click and context-menu lookups all
        /// index into one list.
        /// </summary>
        List<InvReceipt> InvReceipts = new List<InvReceipt>();
        /// <summary>
        /// Filled by GetInvSettings or HandleResponseSettings before each add or edit, and read by
        /// AddEditReceipt to build the intent extras.
        /// </summary>
        Dorveren.PropMgmt.QuickTask.Model.InventorySettings InvSettings = new Dorveren.PropMgmt.QuickTask.Model.InventorySettings();
        /// <summary>
        /// Taken from the launching intent's "CalledFrom" extra; every value leads to the same
        /// "Receive" title.
        /// </summary>
        string CalledFrom = "";
        /// <summary>
        /// Error or response text passed from the request methods to DeleteSelectedInvReceipt and
        /// resetscreen. It is cleared once a delete failure is shown, and reset at the start of
        /// each ION API load.
        /// </summary>
        string sMessage = string.Empty;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            //set the title for the actionbar
            CalledFrom = Intent.GetStringExtra("CalledFrom");

            // The layout must be set before SetupListView, which looks up the list view in it.
            // This first binding uses the still empty receipt list.
            SetContentView(Resource.Layout.invreceiptlist);

            // A transparent color resource stands in for the icon, so no action bar icon shows.
            this.ActionBar.SetIcon(Android.Resource.Color.Transparent);


            SetupListView();
        }

        /// <summary>
        /// Busy overlay shown while loading. The load paths hide it on success or when they catch
        /// an error.
        /// </summary>
        LinearLayout llBusyView;
        /// <summary>
        /// Progress dialog dismissed by resetscreen and the response handlers, but only when it is
        /// set.
        /// </summary>
        ProgressDialog pb;
        ListView invreceiptslistview;

        /// <summary>
        /// Binds a new adapter over InvReceipts on every call, so the section index is rebuilt from
        /// the current rows.
        /// </summary>
        void SetupListView()
        {
            if (InvReceipts != null)
            {
                invreceiptslistview = (ListView)FindViewById(Resource.Id.invreceiptslistview);
                invreceiptslistview.Adapter = new InvReceiptListAdapter(this, InvReceipts);
                invreceiptslistview.FastScrollEnabled = true;
                // Detaching before attaching keeps exactly one click handler however often this
                // runs. Without it, each reload would add another handler and one tap would open
                // the detail screen several times.
                invreceiptslistview.ItemClick -= HandleItemClick;
                invreceiptslistview.ItemClick += HandleItemClick;

                // Above 15 rows, the fast-scroll thumb stays visible even when the list is not
                // scrolling.
                if (InvReceipts.Count > 15)
                {
                    invreceiptslistview.FastScrollAlwaysVisible = true;
                }
            }
        }

        protected override void OnStart()
        {
            // Runs each time the activity becomes visible, so returning from the detail screen
            // reloads the list.
            base.OnStart();
            llBusyView = null;
            llBusyView = FindViewById(Resource.Id.llBusyView) as LinearLayout;
            // The busy view is shown before the async load starts, and CreateListViewAdapter hides
            // it when the load ends or fails.
            llBusyView.Visibility = ViewStates.Visible;

            string sTitle = "Receive";

            // Every branch yields "Receive", so CalledFrom does not change the title.
            if (CalledFrom == "Line") sTitle = "Receive";
            else if (CalledFrom == "New") sTitle = "Receive";

            CommonFunctions.CustomizeActionBar(this, sTitle, false);

            // CreateListViewAdapter is async void, so OnStart returns before the receipts arrive.
            CreateListViewAdapter();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);

            // Relies on the base call leaving menu_qtright in the menu; otherwise FindItem returns
            // null and the chained call throws.
            menu.FindItem(Resource.Id.menu_qtright).SetVisible(true);
            menu.FindItem(Resource.Id.menu_qtright).SetIcon(Resource.Drawable.quicktaskadd).SetTitle("Add");

            return true;
        }

        public override void QTRightItemClicked()
        {
            // An empty key makes AddEditReceipt open the detail screen in add mode ("A").
            AddEditReceipt("");
        }

        public override void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
        {
            base.OnCreateContextMenu(menu, v, menuInfo);

            var inflater = new MenuInflater(this);
            // Only the receipt list, which CreateListViewAdapter registers, gets the delete menu.
            if (v.Id == Resource.Id.invreceiptslistview)
            {
                inflater.Inflate(Resource.Menu.contextdeletemenu, menu);
            }
        }

        public override bool OnContextItemSelected(IMenuItem item)
        {
            // The position comes from the long-pressed row and indexes InvReceipts, which is the
            // adapter's own list.
            var info = (AdapterView.AdapterContextMenuInfo)item.MenuInfo;
            switch (item.ItemId)
            {
                case Resource.Id.delete:
                    {
                        // A delete request is sent only when AllowDelete is exactly "Y" and POID
                        // is null or empty. Any other receipt falls through to a message.
                        if (InvReceipts[info.Position].AllowDelete == "Y")
                        {
                            if ((InvReceipts[info.Position].POID ?? "") == "")
                            {
                                DeleteSelectedInvReceipt(InvReceipts[info.Position].Key);
                                return true;
                            }
                        }

                        var message = "";

                        if (InvReceipts[info.Position].AllowDelete != "Y")
                        {
                            message = "Receipt transaction cannot be deleted. It is either in an approved batch or received item(s) have been drop shipped.";
                        }

                        // This is checked after the AllowDelete message, so when both conditions
                        // fail the PO message wins. For example, AllowDelete "N" with POID "PO7"
                        // shows the PO text.
                        if ((InvReceipts[info.Position].POID ?? "") != "")
                        {
                            message = "Receipt transaction cannot be deleted. It is linked to a PO.";
                        }

                        CommonFunctions.ShowMessage(message, this, false);
                        // No item was consumed here, so the base handler gets the selection.
                        return base.OnContextItemSelected(item);
                    }

                default:
                    return base.OnContextItemSelected(item);
            }
        }

        /// <summary>
        /// Picks the request path by UseMingle and shows sMessage only when the delete returns
        /// false and left a message; success text is not shown here. The message is cleared after
        /// display so a later failure does not repeat it.
        /// </summary>
        async void DeleteSelectedInvReceipt(string keyguid)
        {
            if (CommonFunctions.UseMingle(this))
            {
                
                    if (await DeleteInvReceiptIONAPI(keyguid) == false && sMessage != "")
                    {
                        CommonFunctions.ShowMessage(sMessage, this, false);
                        sMessage = "";
                    }
                    return;

            }
            else
            {
              
                    if (await DeleteInvReceipt(keyguid) == false && sMessage != "")
                    {
                        CommonFunctions.ShowMessage(sMessage, this, false);
                        sMessage = "";
                    }

            }
        }

        /// <summary>
        /// Sends a JSON body holding only the receipt key and, when a response arrives, hands its
        /// text to ProcessResponseIONAPI. A null response returns false without setting sMessage.
        /// </summary>
        private async Task<bool> DeleteInvReceiptIONAPI(string keyguid)
        {
            try
            {
                MemoryStream memstream = new MemoryStream();
                // DataContractJsonSerializer writes the InvReceipt with only Key set; every other
                // member keeps its default value.
                DataContractJsonSerializer serializerreceipt = new DataContractJsonSerializer(typeof(InvReceipt));

                InvReceipt invreceiptpayload = new InvReceipt();
                invreceiptpayload.Key = keyguid;

                serializerreceipt.WriteObject(memstream, invreceiptpayload);
                // Rewinds the stream so the reader sees the JSON just written. Left at the end
                // position, ReadToEnd would return an empty string.
                memstream.Position = 0;

                StreamReader sr = new StreamReader(memstream);
                string messagebody = sr.ReadToEnd();

                var s = await XPlatCommon.PostAuthorizedData("/InvReceipt?action=delete", XPlatCommon.HttpContentTypes.JSON, messagebody, "POST");
                if (s != null)
                {
                    return ProcessResponseIONAPI(s.ToString());
                }
            }
            catch (WebException webex)
            {
                // XPlatCommon turns web errors into text, which the caller shows.
                sMessage = XPlatCommon.GetCustomWebResponseExceptionNew(webex);
                return false;
            }
            catch (Exception e)
            {
                bool gotologin = false;
                sMessage = CommonFunctions.GetErrorMessage(e, ref gotologin);
                return false;
            }

            return false;
        }

        /// <summary>
        /// Legacy path that posts the same key-only JSON through an HttpWebRequest built with the
        /// session cookies and server URL from CommonFunctions. It checks the session before
        /// processing the response.
        /// </summary>
        private async Task<bool> DeleteInvReceipt(string keyguid)
        {
            try
            {
                MemoryStream memstream = new MemoryStream();
                DataContractJsonSerializer serializerreceipt = new DataContractJsonSerializer(typeof(InvReceipt));

                InvReceipt invreceiptpayload = new InvReceipt();
                invreceiptpayload.Key = keyguid;

                serializerreceipt.WriteObject(memstream, invreceiptpayload);
                memstream.Position = 0;

                StreamReader sr = new StreamReader(memstream);
                string messagebody = sr.ReadToEnd();

                HttpWebRequest req = null;

                req = XPlatCommon.PELDEVIOWebRequest("POST", "InvReceipt", "action=delete", "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(this));


                // The body is written and the stream closed before the response is requested.
                using (var streamWriter = new StreamWriter(req.GetRequestStream()))
                {
                    streamWriter.Write(messagebody);
                    streamWriter.Close();
                }

                // Awaited so the UI thread stays free while the server responds. Error status
                // codes surface as a WebException in the catch below.
                var httpRes = (HttpWebResponse)await req.GetResponseAsync();
                // An invalid session shows a dialog whose dismissal redirects to login; sMessage
                // is not set on this path.
                if (CommonFunctions.SessionIsNotValid(httpRes))
                {
                    CommonFunctions.ShowMessage("Invalid session.", this, false).DismissEvent += delegate
                    {
                        CommonFunctions.RedirectToLogin(this);
                    };
                    return false;
                }
                return ProcessResponse(httpRes);
            }
            catch (WebException webex)
            {
                sMessage = XPlatCommon.GetCustomWebResponseExceptionLegacy(webex);
                return false;
            }
            catch (Exception e)
            {
                bool gotologin = false;
                sMessage = CommonFunctions.GetErrorMessage(e, ref gotologin);
                return false;
            }
        }

        /// <summary>
        /// Loads receipts through the chosen path, rebinds the list and registers it for the
        /// long-press menu, then hides the busy view. Because it is async void, it catches every
        /// exception itself, since nothing in OnStart would observe one.
        /// </summary>
        async void CreateListViewAdapter()
        {
            try
            {
                // A failed load returns null; the receipts already shown are kept, so a tap on
                // one of their rows still finds it.
                if (CommonFunctions.UseMingle(this))
                {
                    InvReceipts = await GetInvReceiptsListIONAPI() ?? InvReceipts;
                }
                else
                {
                    InvReceipts = await GetInvReceiptsList() ?? InvReceipts;
                }

            if (InvReceipts != null)
            {
               // The list is filled in place without a change notice, so the adapter is bound
               // again to show the loaded rows.
               SetupListView();
               RegisterForContextMenu(invreceiptslistview);
            }
            // Reached whether or not the load returned a list.
            llBusyView.Visibility = ViewStates.Gone;

            }
            catch (Exception ex)
            {
                // Beyond any dialog the loaders already showed, the failure is only written to the
                // console.
                llBusyView.Visibility = ViewStates.Gone;
                System.Console.WriteLine(ex.Message);
            }
        }

        void HandleItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // e.Position indexes InvReceipts directly because the adapter's rows are this same
            // list in the same order. A non-empty key opens the detail screen in edit mode.
            var invreceiptkey = InvReceipts[e.Position].Key;
            AddEditReceipt(invreceiptkey.ToString());
        }

        /// <summary>
        /// Dismisses the progress dialog if one was set and shows whatever sMessage holds, without
        /// clearing it.
        /// </summary>
        public void resetscreen()
        {
            if (pb != null)
            {
                pb.Dismiss();
            }

            CommonFunctions.ShowMessage(sMessage, this, false);
            return;
        }

        /// <summary>
        /// Interprets the ION API settings response: the literal text "unauthorized" means the
        /// session has ended, and anything else is parsed into InvSettings. It returns true only
        /// when parsing succeeds, which AddEditReceipt needs before it opens the detail screen.
        /// </summary>
        private bool HandleResponseSettings(string responsemessage)
        {
            switch (responsemessage)
            {
                case "unauthorized":
                    {
                        CommonFunctions.ShowMessage("Invalid session.", this, false).DismissEvent += delegate
                        {
                            CommonFunctions.RedirectToLogin(this);
                        };

                        return false;
                    }

                default:
                    {
                        try
                        {
                            // GetInvSettings receives the current InvSettings, and its result
                            // replaces the field.
                            InvSettings = new InvReceipts().GetInvSettings(responsemessage, InvSettings);

                            return true;
                        }
                        catch (Exception e)
                        {
                            bool gotologin = false;

                            if (llBusyView != null)
                            {
                                llBusyView.Visibility = ViewStates.Gone;
                            }

                            sMessage = CommonFunctions.GetErrorMessage(e, ref gotologin);

                            // The login redirect happens only after the user dismisses the error,
                            // and only when GetErrorMessage set gotologin.
                            CommonFunctions.ShowMessage(sMessage, this, false).DismissEvent += delegate
                            {
                                if ((gotologin == true))
                                    CommonFunctions.RedirectToLogin(this);
                            };
                            return false;
                        }
                    }
            }
        }

        /// <summary>
        /// Fetches only the configuration part of the inventory settings (configOnly=true) and
        /// passes the text to HandleResponseSettings. A null response returns false with no dialog,
        /// so AddEditReceipt then does nothing.
        /// </summary>
        public async Task<bool> GetInvSettingsIONAPI()
        {
            bool gotologin;
           
            // Cleared so that any message set below belongs to this request.
            sMessage = "";

            try
            {
                var s = await XPlatCommon.GetAuthorizedData("/InvSettingsApi?configOnly=true");
                if (s != null)
                {
                    return HandleResponseSettings(s.ToString());
                }
            }
            catch (Exception ex)
            {
                gotologin = false;

                if (llBusyView != null)
                {
                    llBusyView.Visibility = ViewStates.Gone;
                }

                sMessage = CommonFunctions.GetErrorMessage(ex, ref gotologin);

                CommonFunctions.ShowMessage(sMessage, this, false).DismissEvent += delegate
                {
                    if ((gotologin == true))
                        CommonFunctions.RedirectToLogin(this);
                };
                return false;
            }

            return false;
        }

        /// <summary>
        /// Stores the delete response text in sMessage and returns true. The finally block shows
        /// the busy view and starts ReloadList on every outcome, so the list refreshes after each
        /// delete that got a response.
        /// </summary>
        public bool ProcessResponseIONAPI(string httpRes)
        {
            try
            {
                sMessage = httpRes;
                pb?.Dismiss();

                return true;
            }
            catch (WebException webex)
            {
                sMessage = XPlatCommon.GetCustomWebResponseExceptionNew(webex);
                return false;
            }
            catch (Exception e)
            {
                bool gotologin = false;

                sMessage = CommonFunctions.GetErrorMessage(e, ref gotologin);

                return false;
            }
            finally
            {
                llBusyView = FindViewById(Resource.Id.llBusyView) as LinearLayout;
                llBusyView.Visibility = ViewStates.Visible;
                // ReloadList is async void, so this method returns before the reload finishes.
                ReloadList();
            }
        }

        /// <summary>
        /// Legacy counterpart of GetInvSettingsIONAPI. It GETs InvSettingsApi with configOnly=true,
        /// checks the session, reads and closes the response, and parses it into InvSettings.
        /// Unlike the ION API path, it shows errors directly and does not touch sMessage.
        /// </summary>
        public async Task<bool> GetInvSettings()
        {
            try
            {
                string sTitle = "Receive";

                if (CalledFrom == "Line") sTitle = "Receive";
                else if (CalledFrom == "New") sTitle = "Receive";

                HttpWebResponse response = (HttpWebResponse)await XPlatCommon.PELDEVIOWebRequest("GET", "InvSettingsApi", "configOnly=true", "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(this)).GetResponseAsync();
                if (CommonFunctions.SessionIsNotValid(response))
                {
                    CommonFunctions.ShowMessage("Invalid session.", this, false).DismissEvent += delegate
                    {
                        CommonFunctions.RedirectToLogin(this);
                    };
                    return false;
                }

                string sJson = new StreamReader(response.GetResponseStream()).ReadToEnd();
                // The JSON is read in full before the response is closed.
                response.Close();

                InvSettings = new InvReceipts().GetInvSettings(sJson, InvSettings);
                return true;
            }
            catch (Exception e)
            {
                bool gotologin = false;

                if (llBusyView != null)
                {
                    llBusyView.Visibility = ViewStates.Gone;
                }
                CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(e, ref gotologin), this, false).DismissEvent += delegate
                {
                    if ((gotologin == true))
                        CommonFunctions.RedirectToLogin(this);
                };

                return false;
            }
        }

        /// <summary>
        /// Legacy counterpart of ProcessResponseIONAPI: it reads and closes the response, stores
        /// its text in sMessage and returns true, with the same busy view and reload in finally.
        /// </summary>
        public bool ProcessResponse(HttpWebResponse httpRes)
        {
            try
            {
                string responseText = new StreamReader(httpRes.GetResponseStream()).ReadToEnd();
                httpRes.Close();

                sMessage = responseText;

                pb?.Dismiss();

                return true;
            }
            catch (WebException webex)
            {
                sMessage = XPlatCommon.GetCustomWebResponseExceptionLegacy(webex);
                return false;
            }
            catch (Exception e)
            {
                bool gotologin = false;

                sMessage = CommonFunctions.GetErrorMessage(e, ref gotologin);
                return false;
            }
            finally
            {
                llBusyView = FindViewById(Resource.Id.llBusyView) as LinearLayout;
                llBusyView.Visibility = ViewStates.Visible;
                ReloadList();
            }
        }

        /// <summary>
        /// Reloads receipts after a delete, using the same path choice as CreateListViewAdapter.
        /// The returned list is not stored; SetupListView binds the InvReceipts field, which the
        /// loader cleared and passed to the parser. When the loader returns null, this method
        /// leaves the busy view alone, and only the loaders' exception handlers hide it.
        /// </summary>
        async void ReloadList()
        {
            if (CommonFunctions.UseMingle(this))
            {
                if ((await GetInvReceiptsListIONAPI()) != null)
                {
                    SetupListView();
                    llBusyView.Visibility = ViewStates.Gone;
                }
            }
            else
            {
                if ((await GetInvReceiptsList()) != null)
                {
                    SetupListView();
                    llBusyView.Visibility = ViewStates.Gone;
                }
            }
        }

        /// <summary>
        /// Loads inventory settings first and opens InvReceiptDetailActivity only if they loaded,
        /// passing the mode, key and settings flags as string extras. An empty key gives mode "A"
        /// (add), and any other key, such as a tapped row's, gives "E" (edit).
        /// </summary>
        async void AddEditReceipt(string irkeyguid)
        {
            bool processed = false;
            if (CommonFunctions.UseMingle(this))
            {
                processed = await GetInvSettingsIONAPI();
            }
            else
            {
                processed = await GetInvSettings();
            }

            if (processed == true)
            {
                Intent nextActivity = null;

                nextActivity = new Intent(this, typeof(InvReceiptDetailActivity));

                nextActivity.PutExtra("AddEditView", (irkeyguid != "") ? "E" : "A");
                nextActivity.PutExtra("IRKeyGUID", irkeyguid);
                // Boolean settings travel as the strings "true" and "false".
                nextActivity.PutExtra("valueInventory", (InvSettings.ValueInventory == true ? "true" : "false"));
                nextActivity.PutExtra("trackJobs", (InvSettings.TrackJobs == true ? "true" : "false"));
                nextActivity.PutExtra("IsSimplifiedSetup", (InvSettings.IsSimplifiedSetup == true ? "true" : "false"));
                // Receipts opened from this list are always marked as not PO-based.
                nextActivity.PutExtra("PObasedreceipt", "false");

                // If InvReceiptDetailActivity is already in the task, ClearTop closes the
                // activities above it before it is delivered.
                nextActivity.AddFlags(ActivityFlags.ClearTop);
                StartActivity(nextActivity);
            }
        }

        /// <summary>
        /// Turns the ION API list response into receipts. The text "unauthorized" shows the
        /// invalid-session dialog and returns null; anything else empties InvReceipts and parses
        /// the text into it. A parse error shows a message, hides the busy view and returns null.
        /// </summary>
        List<InvReceipt> HandleResponse(string responsemessage)
        {
            switch (responsemessage)
            {
                case "unauthorized":
                    {
                        CommonFunctions.ShowMessage("Invalid session.", this, false).DismissEvent += delegate
                        {
                            CommonFunctions.RedirectToLogin(this);
                        };

                        return null;
                    }

                default:
                    {
                        try
                        {
                            if (InvReceipts != null && InvReceipts.Count > 0)
                            {
                                // Cleared in place rather than replaced, since the adapter and the
                                // click handlers hold this same list.
                                InvReceipts.RemoveAll(i => true);
                            }

                            return new InvReceipts().GetInvReceiptsList(responsemessage, InvReceipts);
                        }
                        catch (Exception e)
                        {
                            bool gotologin = false;

                            if (llBusyView != null)
                            {
                                llBusyView.Visibility = ViewStates.Gone;
                            }

                            sMessage = CommonFunctions.GetErrorMessage(e, ref gotologin);

                            CommonFunctions.ShowMessage(sMessage, this, false).DismissEvent += delegate
                            {
                                if ((gotologin == true))
                                    CommonFunctions.RedirectToLogin(this);
                            };
                            return null;
                        }
                    }
            }
        }


        /// <summary>
        /// GETs /InvReceipt through XPlatCommon and hands the text to HandleResponse; a null
        /// response also yields null. An exception shows an error, with a login redirect on
        /// dismissal when GetErrorMessage asks for one.
        /// </summary>
        public async Task<List<InvReceipt>> GetInvReceiptsListIONAPI()
        {
            bool gotologin;

            sMessage = "";

            try
            {
                var s = await XPlatCommon.GetAuthorizedData("/InvReceipt");
                if (s != null)
                {
                    return HandleResponse(s.ToString());
                }
            }
            catch (Exception ex)
            {
                gotologin = false;

                if (llBusyView != null)
                {
                    llBusyView.Visibility = ViewStates.Gone;
                }

                sMessage = CommonFunctions.GetErrorMessage(ex, ref gotologin);

                CommonFunctions.ShowMessage(sMessage, this, false).DismissEvent += delegate
                {
                    if ((gotologin == true))
                        CommonFunctions.RedirectToLogin(this);
                };
                return null;
            }
            return null;
        }

        /// <summary>
        /// Legacy list load: GETs InvReceipt with no query through HttpWebRequest. On an invalid
        /// session it shows the redirect dialog and returns null; otherwise it empties InvReceipts
        /// and parses the JSON into it.
        /// </summary>
        public async Task<List<Dorveren.PropMgmt.QuickTask.Model.InvReceipt>> GetInvReceiptsList()
        {
            try
            {
                string sTitle = "Receive";

                if (CalledFrom == "Line") sTitle = "Receive";
                else if (CalledFrom == "New") sTitle = "Receive";

                HttpWebResponse response = (HttpWebResponse)await XPlatCommon.PELDEVIOWebRequest("GET", "InvReceipt", "", "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(this)).GetResponseAsync();
                if (CommonFunctions.SessionIsNotValid(response))
                {
                    CommonFunctions.ShowMessage("Invalid session.", this, false).DismissEvent += delegate
                    {
                        CommonFunctions.RedirectToLogin(this);
                    };
                    return null;
                }

                string sJson = new StreamReader(response.GetResponseStream()).ReadToEnd();
                response.Close();

                // Emptied only after the response has been read, so a request that throws earlier
                // leaves the shown rows untouched.
                if (InvReceipts != null && InvReceipts.Count > 0)
                {
                    InvReceipts.RemoveAll(i => true);
                }

                return new InvReceipts().GetInvReceiptsList(sJson, InvReceipts);
            }
            catch (Exception e)
            {
                bool gotologin = false;

                if (llBusyView != null)
                {
                    llBusyView.Visibility = ViewStates.Gone;
                }

                CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(e, ref gotologin), this, false).DismissEvent += delegate
                {
                    if ((gotologin == true))
                        CommonFunctions.RedirectToLogin(this);
                };
                return null;
            }
        }
    }

    /// <summary>
    /// Binds receipts to row views and serves the fast-scroll index, whose sections are the
    /// distinct first characters of DocumentID.
    /// </summary>
    public class InvReceiptListAdapter : BaseAdapter<InvReceipt>, ISectionIndexer
    {
        Android.App.Activity context;

        public List<InvReceipt> InvReceiptList;
        private Dictionary<string, int> alphaIndex;
        public Java.Lang.Object[] sectionObjects;
        public string[] sections;

        public InvReceiptListAdapter(Android.App.Activity context, List<InvReceipt> allinvreceipts)
        {
            alphaIndex = new Dictionary<string, int>();

            this.context = context;
            this.InvReceiptList = allinvreceipts;

            // Records the first position of each first character. For example, DocumentIDs "A10",
            // "A11" and "B20" give A→0 and B→2. Every DocumentID needs at least one character, or
            // Substring(0, 1) throws while the adapter is built.
            for (int i = 0; i < InvReceiptList.Count; i++)
            {
                if (!alphaIndex.ContainsKey(InvReceiptList[i].DocumentID.Substring(0, 1)))
                    alphaIndex.Add(InvReceiptList[i].DocumentID.Substring(0, 1), i);
            }

            // sections takes the dictionary's key order, and GetPositionForSection relies on
            // sections and alphaIndex holding the same keys.
            sections = new string[alphaIndex.Keys.Count];
            alphaIndex.Keys.CopyTo(sections, 0);

            // The Android section indexer needs Java objects, so each section string is wrapped
            // once here.
            sectionObjects = new Java.Lang.Object[sections.Length];
            for (int i = 0; i < sections.Length; i++)
            {
                sectionObjects[i] = new Java.Lang.String(sections[i]);
            }
        }

        public override int Count
        {
            get { return InvReceiptList.Count; }
        }

        /// <summary>
        /// Rows have no stable id, so the position serves as one.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override InvReceipt this[int position]
        {
            get { return InvReceiptList[position]; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = InvReceiptList[position];

            View view = convertView;
            // A recycled view is reused only when it is a LinearLayout. Otherwise a new row is
            // inflated without attaching it to the parent, since the list view attaches it itself.
            if (view == null || !(view is LinearLayout))
                view = context.LayoutInflater.Inflate(
                           Resource.Layout.invreceiptlistitem,
                           parent,
                           false);


            TextView totalamount = view.FindViewById<TextView>(Resource.Id.totalamount);
            TextView documentid = (TextView)view.FindViewById(Resource.Id.documentid);
            TextView vendorid = (TextView)view.FindViewById(Resource.Id.vendorandpodate);

            // {0:C} formats the amount with the current culture's currency symbol and decimals.
            totalamount.SetText(string.Format("{0:C}", item.TotalAmount), TextView.BufferType.Normal);
            // InventoryID is trimmed before it is joined to DocumentID with " - ".
            documentid.SetText(item.InventoryID.Trim() + " - " + item.DocumentID, TextView.BufferType.Normal);
            // AccountingDate is parsed month first, as the app sends it, whatever the device
            // culture, and an unparseable value throws while the row is drawn.
            vendorid.SetText(String.Format("{0:ddd, MMM dd, yyyy}", DateTime.Parse(item.AccountingDate, System.Globalization.CultureInfo.InvariantCulture)) +

                "\n" +
                "Vendor:" + item.VendorID + "\n" + "PO#:" + (item.POID), TextView.BufferType.Normal);

            return view;
        }

        /// <summary>
        /// Maps a section index to its first row through the dictionary; an index outside sections
        /// throws.
        /// </summary>
        public int GetPositionForSection(int sectionIndex)
        {
            return alphaIndex[sections[sectionIndex]];
        }

        /// <summary>
        /// Returns the last section whose first row is at or before position, stopping at the first
        /// section that starts after it. With A→0 and B→2, positions 0 and 1 give 0, and position 3
        /// gives 1. The early stop assumes sections are in ascending start order.
        /// </summary>
        public int GetSectionForPosition(int position)
        {
            int prevSection = 0;
            for (int i = 0; i < sections.Length; i++)
            {
                if (GetPositionForSection(i) > position)
                {
                    break;
                }
                prevSection = i;
            }
            return prevSection;
        }

        /// <summary>
        /// Returns the same array on each call, built once in the constructor.
        /// </summary>
        public Java.Lang.Object[] GetSections()
        {
            return sectionObjects;
        }
    }
}

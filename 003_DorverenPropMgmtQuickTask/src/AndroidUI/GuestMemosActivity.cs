/*
 * Shows the memos on one guest card and lets the user open, add or delete them. OnCreate reads the
 * property, card number and a JSON guest card from the Intent, and OnStart then calls
 * CreateListViewAdapter. That method fetches the list through one of two back ends chosen by
 * CommonFunctions.UseMingle, refills the shared Memos list and binds it to the list view. Adding
 * goes through the lookup dialog, whose selection opens MemoActivity; tapping a row opens it for
 * editing; the context menu deletes a memo and the list is reloaded afterwards. sMessage carries
 * error text between the network methods and the code that shows it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;
using Dorveren.PropMgmt.QuickTask.AndroidUI;
using Dorveren.PropMgmt.QuickTask.Model;
using Dorveren.PropMgmt.QuickTask.Shared;

namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
    /// <summary>
    /// Implements the lookup listener so LookUpFragment can hand back the memo form the user
    /// picked; OnLookupItemSelected then starts the add flow.
    /// </summary>
    [Activity(Label = "")]
    public class GuestMemosActivity : QuickTaskBaseActivity, LookUpFragment.OnLookupItemSelectedListener
    {
        /// <summary>
        /// One dialog instance is kept for the whole activity and shown again for each lookup.
        /// </summary>
        private LookUpFragment lfm = new LookUpFragment();
        FragmentManager fm;

        /// <summary>
        /// Default title suffix; after each successful load it is replaced by the suffix derived
        /// from the card's MemoTypeNeeded.
        /// </summary>
        string titlesuffix = " (All)";
        public Dorveren.PropMgmt.QuickTask.Model.Guestcards thisGuestcard;
        /// <summary>
        /// autoShowMemoCodes is "y" when the caller wants the memo form lookup opened as soon as
        /// the list first loads; a missing extra gives null, which never matches "y".
        /// </summary>
        string PropertyId, autoShowMemoCodes = "n";
        int GuestCardNo, MemoId;
        LinearLayout llBusyView;
        ListView guestmemoslistview;
        private bool _permitAdd = true;
        /// <summary>
        /// Holds the rows shown in the list. HandleItemClick, OnContextItemSelected and the adapter
        /// all index into it by row position, so it must be the same list the adapter was built on.
        /// </summary>
        public List<Memos> Memos = new List<Memos>();
        public string NewMemoCode = "";
        /// <summary>
        /// Last error text from a fetch or delete; fetches reset it to empty before starting, and
        /// DeleteSelectedMemo clears it after showing it.
        /// </summary>
        private string sMessage = "";

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            PropertyId = Intent.GetStringExtra("propertyid");
            GuestCardNo = Intent.GetIntExtra("guestcardno", 0);
            // Deserialized below as a Guestcards object; a missing extra gives null, and
            // Encoding.UTF8.GetBytes throws on a null string.
            String jsonString = Intent.GetStringExtra("guestcardobject");
            autoShowMemoCodes = Intent.GetStringExtra("showmemos");

            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(Guestcards));
            MemoryStream ms1 = new MemoryStream(Encoding.UTF8.GetBytes(jsonString));
            thisGuestcard = (Guestcards)serializer.ReadObject(ms1);
            SetContentView(Resource.Layout.GuestMemos);

            ActionBar.SetIcon(Android.Resource.Color.Transparent);
        }

        /// <summary>
        /// Runs each time the activity becomes visible, including on return from MemoActivity, so
        /// the list is fetched again after an add or edit; the busy panel stays up until
        /// CreateListViewAdapter binds or fails.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            
            llBusyView = null;
            llBusyView = FindViewById(Resource.Id.loadingPanel1) as LinearLayout;
            llBusyView.Visibility = ViewStates.Visible;          

            CreateListViewAdapter();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);
            // Shows the add item, which the menu built by the base call must already contain,
            // since FindItem returns null for an id it does not find.
            menu.FindItem(Resource.Id.action_add).SetVisible(true);
            menu.FindItem(Resource.Id.action_add).SetIcon(Resource.Drawable.add32).SetTitle("Add");
            return true;
        }

        public override void QTRightItemClicked()
        {
            // Opens the memo form lookup, the same step the auto-show path in
            // CreateListViewAdapter takes.
            ShowLookUp("guestmemos");
        }

        private void ShowLookUp(string lookup)
        {
            // The parameters are written onto this activity's own Intent rather than handed to the
            // fragment; PutExtra replaces earlier values under the same keys, so each call leaves
            // the latest lookup settings there.
            Intent.PutExtra("LookupCode", lookup);
            Intent.PutExtra("propertyid", PropertyId);
            Intent.PutExtra("CallerScreen", "GuestMemosActivity");
            Intent.PutExtra("memotypeneeded", thisGuestcard.MemoTypeNeeded);
            fm = FragmentManager;
            lfm.Show(fm, "dialog");
        }

        public void OnLookupItemSelected(string Id, string Value)
        {
            // Closes the dialog before opening MemoActivity in add mode with memo id "0" and the
            // chosen form's id and description.
            lfm.Dismiss();
            ShowMemoDetailActivity("add", "0", Id, Value);
        }

        private void ShowMemoDetailActivity(string addedit, string memoid, string formcode, string memoformdesc = "")
        {
            // Any addedit other than "add" is sent as "edit"; memoid must be a numeric string,
            // since Convert.ToInt32 throws on other text, and the add path passes "0".
            Intent call_detail_view = new Intent(this, typeof(MemoActivity));

            call_detail_view.PutExtra("propertyid", PropertyId);
            call_detail_view.PutExtra("addeditview", addedit == "add" ? "add" : "edit");
            call_detail_view.PutExtra("guestcardno", GuestCardNo);
            call_detail_view.PutExtra("formcode", formcode);
            call_detail_view.PutExtra("memoid", Convert.ToInt32(memoid));
            call_detail_view.PutExtra("memoformdescription", memoformdesc);
            call_detail_view.PutExtra("occulastname", thisGuestcard.GuestLastName);
            call_detail_view.PutExtra("occufirstname", thisGuestcard.GuestFirstName);

            // ClearTop makes Android finish the activities above an existing MemoActivity in the
            // task instead of stacking a second one.
            call_detail_view.AddFlags(ActivityFlags.ClearTop);
            this.StartActivity(call_detail_view);
        }

        public override void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
        {
            base.OnCreateContextMenu(menu, v, menuInfo);
            MenuInflater inflater = new MenuInflater(this);
            // Only the memo list gets the delete menu; the list is registered for context menus in
            // CreateListViewAdapter.
            if (v.Id == Resource.Id.guestmemoslistview)
            {
                inflater.Inflate(Resource.Menu.guestmemosmenu, menu);
            }
        }

        public override bool OnContextItemSelected(IMenuItem item)
        {
            // info.Position is the long-pressed row, used as an index into Memos, the list behind
            // the adapter.
            AdapterView.AdapterContextMenuInfo info = (AdapterView.AdapterContextMenuInfo)item.MenuInfo;
            if (item.ItemId == Resource.Id.deletememo)
            {
                DeleteSelectedMemo(Memos[info.Position].MemoId);
                return true;
            }
            return base.OnContextItemSelected(item);
        }

        /// <summary>
        /// Each path returns quietly on success, because the list reload happens inside the
        /// response handlers. On failure the stored sMessage is shown once and then cleared. A
        /// false result with an empty sMessage, such as the ION path getting a null result, shows
        /// nothing.
        /// </summary>
        private async void DeleteSelectedMemo(int memoid)
        {
            // UseMingle selects the authorized ION API call; otherwise a cookie-based web request
            // is sent.
            if (CommonFunctions.UseMingle(this))
            {
                if (await DeleteMemoIONAPI(memoid))
                {
                    return;
                }
                else
                {
                    if (sMessage != "")
                    {
                        CommonFunctions.ShowMessage(sMessage, this, false);
                        sMessage = "";
                        return;
                    }
                }
            }
            else
            {
                if (await DeleteMemo(memoid))
                {
                    return;
                }
                else
                {
                    if (sMessage != "")
                    {
                        CommonFunctions.ShowMessage(sMessage, this, false);
                        sMessage = "";
                    }
                }
            }
        }

        private async Task<bool> DeleteMemo(int memoid)
        {
            try
            {
                // Only MemoId is set before the object is serialized; the delete itself is
                // signalled by the AddEdit=delete query.
                GCMemo thisMemo = new GCMemo();
                thisMemo.MemoId = memoid;

                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(GCMemo));
                MemoryStream ms1 = new MemoryStream();
                serializer.WriteObject(ms1, thisMemo);
                // Rewinds the stream so ReadToEnd returns the JSON just written rather than an
                // empty string.
                ms1.Position = 0;
                StreamReader sr = new StreamReader(ms1);
                string MemoJsonString = sr.ReadToEnd();

                System.Net.HttpWebRequest httpWebRequest = null;

                httpWebRequest = XPlatCommon.PELDEVIOWebRequest("POST", "Memos", "AddEdit=delete", "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(this));

                using (StreamWriter streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                {
                    streamWriter.Write(MemoJsonString);
                    streamWriter.Close();
                }

                System.Net.HttpWebResponse httpResponse = (System.Net.HttpWebResponse)await httpWebRequest.GetResponseAsync();

                // On an invalid session the user goes to login once the message is dismissed, and
                // the list is not reloaded.
                if (CommonFunctions.SessionIsNotValid(httpResponse))
                {
                    CommonFunctions.ShowMessage("Invalid session.", this, false).DismissEvent += (sender, e) =>
                    {
                        CommonFunctions.RedirectToLogin(this);
                    };
                    return false;
                }

                // Any other response goes to ProcessResponse, which reloads the list.
                return ProcessResponse(httpResponse);
            }
            catch (Exception ex)
            {
                bool gotologin = false;
                sMessage = CommonFunctions.GetErrorMessage(ex, ref gotologin);
                return false;
            }
        }

        /// <summary>
        /// Reads and discards the body, closes the response, and reloads the list in the finally
        /// block, so the list is fetched again whether or not the read succeeds; both paths return
        /// true, and a read error is kept only in sMessage.
        /// </summary>
        public bool ProcessResponse(System.Net.HttpWebResponse httpRes)
        {
            try
            {
                StreamReader httpResponseStreamReader = new StreamReader(httpRes.GetResponseStream());
                string sResult = httpResponseStreamReader.ReadToEnd();
                httpRes.Close();

                return true;
            }
            catch (Exception ex)
            {
                bool gotologin = false;
                sMessage = CommonFunctions.GetErrorMessage(ex, ref gotologin);
                return true;
            }
            finally
            {
                CreateListViewAdapter();
            }
        }

        private async Task<bool> DeleteMemoIONAPI(int memoid)
        {
            try
            {
                GCMemo thisMemo = new GCMemo();
                thisMemo.MemoId = memoid;

                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(GCMemo));
                MemoryStream ms1 = new MemoryStream();
                serializer.WriteObject(ms1, thisMemo);
                ms1.Position = 0;
                StreamReader sr = new StreamReader(ms1);
                string MemoJsonString = sr.ReadToEnd();
                
                // A null result counts as a failed delete: no reload happens and, with sMessage
                // empty, nothing is shown.
                var result = await XPlatCommon.PostAuthorizedData("/Memos?AddEdit=delete", XPlatCommon.HttpContentTypes.JSON, MemoJsonString, "POST");

                if (result != null)
                {
                    return ProcessResponseIONAPI(result.ToString());
                }
                else{
                    return false;
                }
            }
            catch (Exception ex)
            {
                bool gotologin = false;
                sMessage = CommonFunctions.GetErrorMessage(ex, ref gotologin);
                return false;
            }
        }

        /// <summary>
        /// The body text is not inspected; the call reloads the list through its finally block and
        /// reports true on both paths.
        /// </summary>
        public bool ProcessResponseIONAPI(string httpRes)
        {
            try
            {
                
                return true;
            }
            catch (Exception ex)
            {
                bool gotologin = false;
                sMessage = CommonFunctions.GetErrorMessage(ex, ref gotologin);
                return true;
            }
            finally
            {
                CreateListViewAdapter();
            }
        }

        /// <summary>
        /// Called from OnStart, ProcessResponse and ProcessResponseIONAPI. The fetch methods refill
        /// Memos and return it, so on success loaded and Memos are the same list when binding
        /// happens.
        /// </summary>
        private async void CreateListViewAdapter()
        {
            try
            {
                List<Memos> loaded;
                if (CommonFunctions.UseMingle(this))
                {
                    loaded = await GetGuestMemosListIONAPI();
                }
                else{
                    loaded = await GetGuestMemosList();
                }

                // A null list means the fetch failed or the session expired, and the screen stays
                // as it was with no new binding. Memos keeps the last list, so a later reload and
                // the rows still shown work on it.
                if (loaded != null)
                {
                    //Bind listview
                    guestmemoslistview = FindViewById(Resource.Id.guestmemoslistview) as ListView;
                    // Binds Memos, which after a successful fetch is the list that loaded refers
                    // to.
                    guestmemoslistview.Adapter = new GuestMemosListAdapter(this, Memos);
                    // Removing before adding keeps one handler attached however many times the
                    // list is reloaded.
                    guestmemoslistview.ItemClick -= HandleItemClick;
                    guestmemoslistview.ItemClick += HandleItemClick;

                    FindViewById<LinearLayout>(Resource.Id.detailsContainer).Visibility = ViewStates.Visible;
                    FindViewById(Resource.Id.ParagraphLayout5).Visibility = ViewStates.Visible;

                    string guestname = "";
                    if (thisGuestcard != null)
                    {
                        // For last name "X", first name "Y" and card 42 this gives "X, Y (42)",
                        // shown in upper case; a null or empty first name drops the comma part,
                        // giving "X (42)".
                        guestname = thisGuestcard.GuestLastName + ((thisGuestcard.GuestFirstName ?? "") == "" ? "" : ", " + thisGuestcard.GuestFirstName);
                        guestname = guestname + " (" + thisGuestcard.GuestCardNo.ToString() + ")";
                    }
                    FindViewById<TextView>(Resource.Id.GuestName1).SetText((guestname).ToUpper(), TextView.BufferType.Normal);

                    GuestCardsCommon gcc1 = new GuestCardsCommon();
                    titlesuffix = gcc1.GetGuestMemoScreenTitleSuffix(thisGuestcard.MemoTypeNeeded);

                    CommonFunctions.CustomizeActionBar(this, "Guest Card Memos" + titlesuffix, false);

                    RegisterForContextMenu(guestmemoslistview);
                    llBusyView.Visibility = ViewStates.Gone;
                    // Reset to "n" so later reloads, for example after returning from
                    // MemoActivity, do not reopen the lookup.
                    if (autoShowMemoCodes == "y")
                    {
                        ShowLookUp("guestmemos");
                        autoShowMemoCodes = "n";
                    }
                }
            }
            catch (Exception ex)
            {
                // An error while binding only hides the busy panel and writes the message to the
                // console; no dialog is shown.
                llBusyView.Visibility = ViewStates.Gone;
             
                System.Console.WriteLine(ex.Message);
            }
        }

        void HandleItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // e.Position indexes Memos, the list the adapter displays, so the tapped row and the
            // memo match.
            int memoId = Memos[e.Position].MemoId;
            ShowMemoDetailActivity("edit", memoId.ToString(), Memos[e.Position].ActualFormCode, "");
        }

        /// <summary>
        /// Turns the ION API response text into the memo list. The text "unauthorized" marks an
        /// expired session: the user goes to login when the message closes, and null is returned,
        /// which CreateListViewAdapter reads as leaving the screen unchanged.
        /// </summary>
        private List<Memos> HandleResponseIONAPI(string responsemessage)
        {
            try
            {
                if (responsemessage != null && responsemessage == "unauthorized")
                {
                    CommonFunctions.ShowMessage("Invalid session.", this, false).DismissEvent += (sender, e) =>
                    {
                        CommonFunctions.RedirectToLogin(this);
                    };
                    return null;
                }

                // Clears Memos in place, which also empties the list object the current adapter
                // holds; GetMemosList then fills it from the response text.
                if (Memos.Count > 0)
                {
                    Memos.RemoveAll(i => true);
                }

                GuestCardsCommon gcc = new GuestCardsCommon();
                Memos = gcc.GetMemosList(responsemessage, Memos);
                return Memos;
            }
            catch (Exception ex)
            {
                bool gotologin = false;
                if (llBusyView != null)
                {
                    llBusyView.Visibility = ViewStates.Gone;
                }
                sMessage = CommonFunctions.GetErrorMessage(ex, ref gotologin);

                // GetErrorMessage sets gotologin through ref, and dismissing the dialog goes to
                // the login screen only when it came back true.
                CommonFunctions.ShowMessage(sMessage, this, false).DismissEvent += (sender, e) =>
                {
                    if (gotologin)
                    {
                        CommonFunctions.RedirectToLogin(this);
                    }
                };
                return null;
            }
        }

        public async Task<List<Memos>> GetGuestMemosList()
        {
            sMessage = "";
            try
            {
                System.Net.HttpWebRequest httpWebRequest = null;

                // memotype is added to the query only when the card names a memo type; otherwise
                // every memo of the card is requested. PropertyId is escaped, so "A B" goes out as
                // "A%20B".
                if ((thisGuestcard.MemoTypeNeeded ?? "") != "")
                {
                    httpWebRequest = XPlatCommon.PELDEVIOWebRequest("GET", "Memos", "PropertyId=" + Uri.EscapeDataString(PropertyId) + "&GuestCardNo=" + GuestCardNo.ToString() + "&memotype=" + thisGuestcard.MemoTypeNeeded, "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(this));
                }
                else
                {
                    httpWebRequest = XPlatCommon.PELDEVIOWebRequest("GET", "Memos", "PropertyId=" + Uri.EscapeDataString(PropertyId) + "&GuestCardNo=" + GuestCardNo.ToString(), "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(this));
                }

                // GetResponseAsync throws on error statuses such as 404 or 500, which lands in the
                // catch block; SessionIsNotValid is checked only on responses that arrive.
                System.Net.HttpWebResponse httpResponse = (System.Net.HttpWebResponse)await httpWebRequest.GetResponseAsync();

                if (CommonFunctions.SessionIsNotValid(httpResponse))
                {
                    CommonFunctions.ShowMessage("Invalid session.", this, false).DismissEvent += (sender, e) =>
                    {
                        CommonFunctions.RedirectToLogin(this);
                    };
                    return null;
                }

                StreamReader httpResponseStreamReader = new StreamReader(httpResponse.GetResponseStream());
                string responsemessage = httpResponseStreamReader.ReadToEnd();
                httpResponse.Close();

                //Do this only when updating records from inside the memos screen and not through
                //the guestcards screen
                if (Memos.Count > 0)
                {
                    Memos.RemoveAll(i => true);
                }

                GuestCardsCommon gcc = new GuestCardsCommon();
                Memos = gcc.GetMemosList(responsemessage, Memos);

                return Memos;
            }
            catch (Exception ex)
            {
                bool gotologin = false;
                if (llBusyView != null)
                {
                    llBusyView.Visibility = ViewStates.Gone;
                }
                sMessage = CommonFunctions.GetErrorMessage(ex, ref gotologin);

                CommonFunctions.ShowMessage(sMessage, this, false).DismissEvent += (sender, e) =>
                {
                    if (gotologin)
                    {
                        CommonFunctions.RedirectToLogin(this);
                    }
                };
                return null;
            }
        }

        public async Task<List<Memos>> GetGuestMemosListIONAPI()
        {
            sMessage = "";
            try
            {
                var uristring = "/Building?PropertyId=" + Uri.EscapeDataString(PropertyId);
                // Same query as GetGuestMemosList: memotype is appended only when the card names
                // one.
                if ((thisGuestcard.MemoTypeNeeded ?? "") != "")
                {
                    uristring = "/Memos?PropertyId=" + Uri.EscapeDataString(PropertyId) + "&GuestCardNo=" + GuestCardNo.ToString() + "&memotype=" + thisGuestcard.MemoTypeNeeded;                    
                }
                else
                {
                    uristring = "/Memos?PropertyId=" + Uri.EscapeDataString(PropertyId) + "&GuestCardNo=" + GuestCardNo.ToString();                    
                }

                // A null result returns null without a message, so CreateListViewAdapter leaves
                // the screen as it is.
                var result = await XPlatCommon.GetAuthorizedData(uristring);

                if (result != null)
                {
                    return HandleResponseIONAPI(result);
                }
                else{
                    return null;
                }
            }
            catch (Exception ex)
            {
                bool gotologin = false;
                if (llBusyView != null)
                {
                    llBusyView.Visibility = ViewStates.Gone;
                }
                sMessage = CommonFunctions.GetErrorMessage(ex, ref gotologin);

                CommonFunctions.ShowMessage(sMessage, this, false).DismissEvent += (sender, e) =>
                {
                    if (gotologin)
                    {
                        CommonFunctions.RedirectToLogin(this);
                    }
                };
                return null;
            }
        }
        
    }

    /// <summary>
    /// Displays the list handed to it without copying it, so clearing or refilling that list
    /// changes what the next GetView call reads.
    /// </summary>
    public class GuestMemosListAdapter : BaseAdapter<Memos>
    {
        public List<Memos> GuestMemoslist;

        private Activity context;

        public GuestMemosListAdapter(Activity context, List<Memos> allguestmemos)
        {
            this.context = context;
            this.GuestMemoslist = allguestmemos;
        }

        public override int Count
        {
            get { return GuestMemoslist.Count; }
        }
        /// <summary>
        /// Row position doubles as item id, so ids are not memo ids and shift when rows are
        /// removed.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }
        public override Memos this[int position]
        {
            get { return GuestMemoslist[position]; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = GuestMemoslist[position];//items index
            View view = convertView;
            // Reuses a recycled row only when it is a LinearLayout; anything else is replaced by a
            // freshly inflated row.
            if (convertView == null || !(convertView is LinearLayout))
            {
                view = context.LayoutInflater.Inflate(Resource.Layout.GuestMemosListLayout, parent, false);
            }
            TextView memoDescriptionTextView = view.FindViewById<TextView>(Resource.Id.memodescription);
            TextView effectiveExpDateTextView = view.FindViewById(Resource.Id.effectiveexpdate) as TextView;

            // For form description "Pet" and code "PT" the row reads "Pet (PT)".
            memoDescriptionTextView.SetText(item.FormDescription + " (" + item.FormCode + ")", TextView.BufferType.Normal);

            string ee = "";
            if ((item.EffectiveDate??"") != "")
            {
                // Formats a date as, for example, "Tue, Mar 05, 2019"; ParseStoredDate reads
                // MM/dd/yyyy month first, other text with the device culture, and throws on text
                // it cannot read.
                ee = "Effective: " + string.Format("{0:ddd, MMM dd, yyyy}", GuestCardsCommon.ParseStoredDate(item.EffectiveDate));
            }else{
                ee = "Effective: - ";
            }

            // The two dates go on separate lines; with neither date set the text is "Effective: -
            // " then "Expiration: - ".
            ee = ee + "\n";

            if ((item.ExpirationDate??"") != "")
            {
                ee = ee + "Expiration: " + string.Format("{0:ddd, MMM dd, yyyy}", GuestCardsCommon.ParseStoredDate(item.ExpirationDate));
            }else{
                ee = ee + "Expiration: - ";
            }
            effectiveExpDateTextView.SetText(ee, TextView.BufferType.Normal);

            return view;
        }
    }
}

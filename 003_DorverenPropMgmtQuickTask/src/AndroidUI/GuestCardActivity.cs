/*
 * Shows an Android form that adds or edits one guest card for a property, driven by the property
 * id, card number and mode ("A" or "E") passed in the launching Intent. InitializeScreen loads the
 * property's guest policies, then in edit mode loads the card, using either HttpWebRequest calls
 * or XPlatCommon's authorized calls depending on CommonFunctions.UseMingle; the policies prefix
 * field labels and feed validation. Every text box, lookup row and date or time dialog writes
 * straight into CurrentData, while contacts, comments and extra roommates are edited in child
 * activities that receive and return JSON through Intent extras and come back through
 * OnActivityResult. Saving validates CurrentData, posts it as JSON, and on success leaves for the
 * guest card list or the memos screen; sMessage carries a failure's text to resetscreen.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Json;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Util;
using Dorveren.PropMgmt.QuickTask.Model;
using Dorveren.PropMgmt.QuickTask.Shared;
using ZXing.Mobile;

namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
    [Activity(Label = "")]
    public partial class GuestCardActivity : QuickTaskBaseActivity, LookUpFragment.OnLookupItemSelectedListener, PopupMenu.IOnMenuItemClickListener
    {
        /// <summary>
        /// Fragment manager that the lookup dialog is shown through; ShowLookUp assigns it just
        /// before showing lfm.
        /// </summary>
        FragmentManager fm;
        /// <summary>
        /// Request codes passed to StartActivityForResult and switched on in OnActivityResult. Each
        /// child screen has a separate code for add and for edit, because an add appends the
        /// returned record while an edit copies it over an existing list entry.
        /// </summary>
        const int GUESTCONTACT_EDIT_REQUEST = 0;
        const int GUESTCONTACT_ADD_REQUEST = 1;
        const int GUESTCOMMENT_EDIT_REQUEST = 2;
        const int GUESTCOMMENT_ADD_REQUEST = 3;
        const int GUESTROOMMATE_EDIT_REQUEST = 4;
        const int GUESTROOMMATE_ADD_REQUEST = 5;
        /// <summary>
        /// One lookup fragment reused for every lookup row. ShowLookUp shows it and
        /// OnLookupItemSelected dismisses it; which field the pick belongs to is kept in
        /// lookupcode, not in the fragment.
        /// </summary>
        LookUpFragment lfm = new LookUpFragment();
        /// <summary>
        /// The options menu item that OnCreateOptionsMenu gives the bars icon and the "Show Memos"
        /// title.
        /// </summary>
        IMenuItem mnuMORE;
        /// <summary>
        /// View the popup menu is anchored to; looked up once, on the first QTRightItemClicked, and
        /// kept afterwards.
        /// </summary>
        View menuanchor;
        /// <summary>
        /// Popup menu built on first use in QTRightItemClicked and shown again on later clicks;
        /// this activity is its item click listener.
        /// </summary>
        Android.Widget.PopupMenu ActionsOnActivityMenu;
        string NavBarTitle = "";
        /// <summary>
        /// Guest-area policies for the property. Both policy loaders set it to null before their
        /// request and pass it into GetPropertyPolicies, so it stays null if loading fails. Labels,
        /// validation, the Qualified switch and the contact screen all read it.
        /// </summary>
        public List<PropertyPolicies> PropertyPolicies;
        /// <summary>
        /// The card being shown. InitializeGuestDetails prepares it, edit mode replaces it with the
        /// object GetGuestCardDetail returns, every control handler writes into it, and SaveGC or
        /// SaveGCIONAPI serializes it whole. Handlers reach it through this field, so they follow
        /// the replacement.
        /// </summary>
        public GuestC CurrentData = new GuestC();
        /// <summary>
        /// Set by CreateListViewAdapter to the same list object as CurrentData.Roommates, not a
        /// copy; the comment and contact lists below are kept the same way.
        /// </summary>
        public List<GCRoommate> RoommatesData = new List<GCRoommate>();
        public List<GCComment> CommentsData = new List<GCComment>();
        public List<GCContact> ContactsData = new List<GCContact>();
        /// <summary>
        /// Helper that prepares the card, applies policy codes, parses load and save replies and
        /// validates before saving.
        /// </summary>
        GuestCardsCommon GCC = new GuestCardsCommon();
        /// <summary>
        /// Set in InitializeScreen to true only when the matching Intent extra is exactly "Y";
        /// null, "y" or any other text gives false.
        /// </summary>
        bool _permitMemos = false;
        bool _permitAddMemos = false;
        /// <summary>
        /// Code of the lookup currently open. ShowLookUp sets it and OnLookupItemSelected switches
        /// on it to decide which CurrentData fields receive the picked Id and Value.
        /// </summary>
        string lookupcode = "";
        /// <summary>
        /// Copied from the "AddEditView" Intent extra in InitializeScreen.
        /// </summary>
        public string Mode = "A";
        /// <summary>
        /// Word used inside two labels ("... Type:" and "... Shown:") and passed on to validation
        /// and the guest card list; InitializeScreen turns a missing value into "".
        /// </summary>
        public string UnitResourceName = "Unit";
        /// <summary>
        /// Property id from the Intent; passed to the child screens, validation, the memos screen
        /// and the list screen, and compared against policy entries for the Qualified switch.
        /// </summary>
        string PID;
        /// <summary>
        /// Card number parsed from the Intent. After a successful save ParseGuestCardSaveSuccess
        /// receives it by ref, and ShowGuestMemos passes the resulting value to the memos screen.
        /// </summary>
        int GuestCardNo;
        /// <summary>
        /// "A" for a new card, "E" for an existing one. It picks the load path, the AddEdit value
        /// posted on save, and whether the options menu appears.
        /// </summary>
        string AddEditView;
        string accessMemos;
        string addmemos;
        string policyunitname;
        /// <summary>
        /// Spinner dialog shown while a save runs; it cannot be cancelled by the user and is
        /// dismissed only in resetscreen.
        /// </summary>
        ProgressDialog pb;
        /// <summary>
        /// Busy view shown while the policies and card load; it is swapped for gcscreen once the
        /// form is ready.
        /// </summary>
        LinearLayout llBusyView;
        /// <summary>
        /// The form layout, kept hidden in edit mode until the card has been loaded and filled in.
        /// </summary>
        LinearLayout gcscreen;
        /// <summary>
        /// Error text of the last failed load or save. AsyncSaveGuestCard clears it, the save and
        /// response methods set it in their catch blocks, and resetscreen shows it when it is not
        /// empty.
        /// </summary>
        string sMessage = "";
        /// <summary>
        /// Filled by ParseGuestCardSaveSuccess by ref after a save and passed to the memos screen
        /// inside the Guestcards object.
        /// </summary>
        string memotypeneeded = "";
        /// <summary>
        /// Filled by ParseGuestCardSaveSuccess by ref. When true, GoBackToGuestCardsList opens the
        /// memos screen instead of the list, and ShowGuestMemos finishes this activity.
        /// </summary>
        bool showmemos = false;
        /// <summary>
        /// Managed dialog ids. OnCreateDialog uses them to pick which CurrentData date string the
        /// picker starts from, OnDateDialogDone to pick which one receives the result, and
        /// UpdateDate to pick which label is refreshed.
        /// </summary>
        const int DATE_NEEDED = 0;
        const int FOLLOW_UP_DATE = 1;
        const int ACTION_TAKEN_DATE = 2;
        const int NEXTAPPT_DATE = 3;
        const int NEXTAPPT_TIME = 4;
        /// <summary>
        /// Time picker created anew on each NextApptTimeClicked. It stays assigned afterwards, so
        /// OnDateDialogDone takes the appointment's hour and minute from it once it exists.
        /// </summary>
        TimePicker tp;
        /// <summary>
        /// Scratch value used while combining a date with an hour and minute for the appointment.
        /// </summary>
        DateTime tempNextApptTime;

        /// <summary>
        /// Builds the layout and starts InitializeScreen; because that method is async void,
        /// OnCreate returns before any data has arrived.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.main_guestcard);
            // Keeps the soft keyboard closed when the screen opens, even though the form starts
            // with text boxes.
            Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);
            ActionBar.SetIcon(Android.Resource.Color.Transparent);
            InitializeScreen();
        }

        /// <summary>
        /// Loads everything the form needs, in order: Intent extras, the prepared card, the
        /// property's policies, and in edit mode the card itself. Only when the policies load does
        /// it go on to set titles, the follow-up default and the controls; after a failed policy
        /// load, nothing below the load runs.
        /// </summary>
        async void InitializeScreen()
        {
            PID = Intent.GetStringExtra("propertyid");
            // Convert.ToInt32 turns a missing (null) extra into 0, which is the value a new card
            // starts with; non-numeric text would throw here.
            GuestCardNo = Convert.ToInt32(Intent.GetStringExtra("GuestCardNo"));
            AddEditView = Intent.GetStringExtra("AddEditView");
            accessMemos = Intent.GetStringExtra("accessMemos");
            addmemos = Intent.GetStringExtra("addmemos");
            policyunitname = Intent.GetStringExtra("policyunitname");
            _permitMemos = accessMemos == "Y" ? true : false;
            _permitAddMemos = addmemos == "Y" ? true : false;
            Mode = AddEditView;
            // A missing unit word becomes "", so the labels built from it read " Type:" and "
            // Shown:".
            UnitResourceName = policyunitname ?? "";

            // Called before the policy load because the loaders build their query from
            // CurrentData.PropertyId rather than from PID.
            GCC.InitializeGuestDetails(PID, GuestCardNo, AddEditView, CurrentData);
            llBusyView = null;
            llBusyView = FindViewById(Resource.Id.llBusyView) as LinearLayout;
            gcscreen = FindViewById<LinearLayout>(Resource.Id.scrollView1);
            // The busy view stays up until the add branch below, or the edit-mode load, shows the
            // form.
            llBusyView.Visibility = ViewStates.Visible;

            bool DataLoaded = false;
            // The same UseMingle check chooses the transport again for loading the card and for
            // saving, so one screen never mixes the two.
            if (CommonFunctions.UseMingle(this))
            {
                DataLoaded = await LoadPolicyDataIONAPI();
            }
            else
            {
                DataLoaded = await LoadPolicyData();
            }

            // False when the session was invalid, the request failed, or the alternate transport
            // returned null.
            if (DataLoaded)
            {
                // A missing mode is treated as add from here on.
                if (AddEditView == null)
                {
                    AddEditView = "A";
                }

                CommonFunctions.CustomizeActionBar(this, "Guest Card", false);
                // SetupScreen and SetupScreenIONAPI are async void, so this call returns at their
                // first await; the follow-up default and SetupScreenControls below normally run
                // before the card arrives and is copied into the form.
                if (AddEditView == "E")
                {
                    if (CommonFunctions.UseMingle(this))
                    {
                        SetupScreenIONAPI();
                    }
                    else
                    {
                        SetupScreen();
                    }
                }
                else
                {
                    // Add mode has nothing to fetch, so the form replaces the busy view at once.
                    gcscreen.Visibility = ViewStates.Visible;
                    llBusyView.Visibility = ViewStates.Gone;
                    // A new card has no contacts, comments or extra roommates yet, so the three
                    // list sections start hidden; CreateListViewAdapter shows them once entries
                    // are added.
                    FindViewById<View>(Resource.Id.vContacts).Visibility = ViewStates.Gone;
                    FindViewById<View>(Resource.Id.vComments).Visibility = ViewStates.Gone;
                    FindViewById<View>(Resource.Id.vRoommates).Visibility = ViewStates.Gone;
                    CommonFunctions.CustomizeActionBar(this, "Guest Card (*New*)", false);
                }
                // Gives a card with no follow-up date a default taken from policy P3.1, read as a
                // number of days from now. For example, "3" on day 10 of a month gives day 13 at
                // the current time of day; a null policy value leaves the date unset.
                if (CurrentData.FollowupDate == null)
                {
                    string defaultdays = GCC.ApplyPolicy(PropertyPolicies, "P3.1");
                    if (defaultdays != null)
                    {
                        DateTime d = DateTime.Now;
                        d = d.AddDays(Convert.ToInt32(defaultdays));
                        // Round-trips the value through its current-culture text, which drops the
                        // fractions of a second.
                        d = DateTime.Parse(d.ToString());
                        // Stored in the culture's general date and time text, not MM/dd/yyyy like
                        // the date dialogs write; ParseStoredDate reads this other form with the
                        // device culture.
                        CurrentData.FollowupDate = d.ToString();
                    }
                }
                // Wired only after the policies loaded, because the label texts are built from
                // PropertyPolicies.
                SetupScreenControls();
            }
        }
        /// <summary>
        /// Handles the alternate transport's policy reply. The literal reply "unauthorized" shows
        /// "Invalid session." and returns false, with the login redirect run when that message is
        /// dismissed; any other reply is parsed into PropertyPolicies and gives true.
        /// </summary>
        private bool HandleResponseIONAPI(string responsemessage)
        {
            try
            {
                if (responsemessage != null && responsemessage == "unauthorized")
                {
                    CommonFunctions.ShowMessage("Invalid session.", this, false).DismissEvent += (sender, e) =>
                    {
                        CommonFunctions.RedirectToLogin(this);
                    };
                    return false;
                }
                // The API version from GlobalDataStorage is handed to Property before it parses
                // the reply.
                Dorveren.PropMgmt.QuickTask.Shared.Property p = new Dorveren.PropMgmt.QuickTask.Shared.Property(GlobalDataStorage.PeldevioWebAPIVersion);
                PropertyPolicies = p.GetPropertyPolicies(responsemessage, PropertyPolicies);
                return true;
            }
            catch (Exception ex)
            {
                // GetErrorMessage sets gotologin through ref when the error calls for a new login;
                // the dismiss handler reads it later.
                bool gotologin = false;
                // This catch hides the busy view before showing the message, so the error is not
                // covered by the spinner.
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
            }
            return false;
        }
        /// <summary>
        /// Fetches the guest-area policies over HttpWebRequest with the session cookies. It returns
        /// true only when the reply was read and parsed; an invalid session or any exception shows
        /// a message and returns false.
        /// </summary>
        private async Task<bool> LoadPolicyData()
        {
            try
            {
                PropertyPolicies = null;
                // Uri.EscapeDataString keeps characters such as '&' or spaces in the property id
                // from breaking the query string.
                HttpWebRequest peldevioRequest = XPlatCommon.PELDEVIOWebRequest("GET", "Policies", "propertyid=" + Uri.EscapeDataString(CurrentData.PropertyId) + "&AreaRelevance=guest", "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(this));//GET method is used for GET and DELETE, check sample request for PUT and POST
                HttpWebResponse peldevioResponse = (HttpWebResponse)await peldevioRequest.GetResponseAsync();
                // An invalid session stops here; the user is sent to login only after dismissing
                // the message.
                if (CommonFunctions.SessionIsNotValid(peldevioResponse))
                {
                    CommonFunctions.ShowMessage("Invalid session.", this, false).DismissEvent += (sender, e) =>
                    {
                        CommonFunctions.RedirectToLogin(this);
                    };
                    return false;
                }
                // The whole body is read into a string before the response is closed, since the
                // stream is unusable after Close.
                string responsedata = new StreamReader(peldevioResponse.GetResponseStream()).ReadToEnd();
                peldevioResponse.Close();

                Dorveren.PropMgmt.QuickTask.Shared.Property p = new Dorveren.PropMgmt.QuickTask.Shared.Property(GlobalDataStorage.PeldevioWebAPIVersion);
                PropertyPolicies = p.GetPropertyPolicies(responsedata, PropertyPolicies);
                return true;
            }
            catch (Exception ex)
            {
                // Unlike HandleResponseIONAPI's catch, this one does not hide the busy view; the
                // message is shown on top of it.
                bool gotologin = false;
                sMessage = CommonFunctions.GetErrorMessage(ex, ref gotologin);
                CommonFunctions.ShowMessage(sMessage, this, false).DismissEvent += (sender, e) =>
                {
                    if (gotologin)
                    {
                        CommonFunctions.RedirectToLogin(this);
                    }
                };
            }
            return false;
        }
        /// <summary>
        /// Loads the card in edit mode over HttpWebRequest and fills the form. It is async void, so
        /// its caller continues at the first await; errors end in its own catch, which hides the
        /// busy view and shows the message while the form stays hidden.
        /// </summary>
        private async void SetupScreen()
        {
            try
            {
                // The card is addressed by property id and card number; the number is not escaped
                // since it is an int.
                HttpWebRequest peldevioRequest = XPlatCommon.PELDEVIOWebRequest("GET", "Guest", "PropertyId=" + Uri.EscapeDataString(CurrentData.PropertyId) + "&guestcardno=" + CurrentData.GuestCardNo.ToString(), "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(this));//GET method is used for GET and DELETE, check sample request for PUT and POST
                HttpWebResponse peldevioResponse = (HttpWebResponse)await peldevioRequest.GetResponseAsync();
                if (CommonFunctions.SessionIsNotValid(peldevioResponse))
                {
                    CommonFunctions.ShowMessage("Invalid session.", this, false).DismissEvent += (sender, e) =>
                    {
                        CommonFunctions.RedirectToLogin(this);
                    };
                    return;
                }
                string responsedata = new StreamReader(peldevioResponse.GetResponseStream()).ReadToEnd();
                peldevioResponse.Close();

                // JsonValue.Parse throws on text that is not JSON, which lands in the catch below;
                // only a non-null result fills the form.
                JsonValue json = JsonValue.Parse(responsedata);

                if (json != null)
                {
                    // CurrentData is replaced here, and the handlers wired by SetupScreenControls
                    // write into the new object because they read the field at the time they run.
                    CurrentData = GCC.GetGuestCardDetail(json, CurrentData);
                    //title
                    NavBarTitle = "Guest Card (" + CurrentData.GuestCardNo + ")";
                    // The title carries the card number, for example "Guest Card (42)", replacing
                    // the "Guest Card" set in InitializeScreen.
                    CommonFunctions.CustomizeActionBar(this, NavBarTitle, false);
                    // Filling the text boxes fires their TextChanged handlers, which write the
                    // same values back into CurrentData, so it must run after CurrentData is
                    // replaced.
                    DefaultInFields();
                    //show list
                    CreateListViewAdapter("roommates");
                    // Each call binds a list section to the matching list inside the new
                    // CurrentData and sets its height.
                    CreateListViewAdapter("comments");
                    CreateListViewAdapter("contacts");
                    // The form is shown only after every field and list is filled.
                    gcscreen.Visibility = ViewStates.Visible;
                    llBusyView.Visibility = ViewStates.Gone;
                }
            }
            catch (Exception ex)
            {
                // The form stays hidden after a failed load; only the busy view is removed.
                llBusyView.Visibility = ViewStates.Gone;
                bool gotologin = false;
                CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(ex, ref gotologin), this, false).DismissEvent += (sender, e) =>
                {
                    if (gotologin)
                    {
                        CommonFunctions.RedirectToLogin(this);
                    }
                };
            }
        }
        /// <summary>
        /// Fetches the guest-area policies through XPlatCommon.GetAuthorizedData. A null reply
        /// returns false without any message; other replies go to HandleResponseIONAPI.
        /// </summary>
        private async Task<bool> LoadPolicyDataIONAPI()
        {
            try
            {
                PropertyPolicies = null;
                string responsemessage = await XPlatCommon.GetAuthorizedData("/Policies?propertyid=" + Uri.EscapeDataString(CurrentData.PropertyId) + "&AreaRelevance=guest");
                // The && stops before HandleResponseIONAPI when the reply is null.
                return responsemessage != null && HandleResponseIONAPI(responsemessage);
            }
            catch (Exception ex)
            {
                bool gotologin = false;
                sMessage = CommonFunctions.GetErrorMessage(ex, ref gotologin);
                CommonFunctions.ShowMessage(sMessage, this, false).DismissEvent += (sender, e) =>
                {
                    if (gotologin)
                    {
                        CommonFunctions.RedirectToLogin(this);
                    }
                };
            }
            return false;
        }
        /// <summary>
        /// Handles the alternate transport's card reply the same way SetupScreen handles the
        /// HttpWebRequest one: "unauthorized" leads to login, anything else is parsed into
        /// CurrentData and the form is filled and shown.
        /// </summary>
        private void HandleResponseGuest(string responsemessage)
        {
            try
            {
                // On "unauthorized" the busy view stays up behind the message until the redirect.
                if (responsemessage != null && responsemessage == "unauthorized")
                {
                    CommonFunctions.ShowMessage("Invalid session.", this, false).DismissEvent += (sender, e) =>
                    {
                        CommonFunctions.RedirectToLogin(this);
                    };
                }
                else
                {
                    // Parse failures of the reply are caught below and shown like any other error.
                    JsonValue json = JsonValue.Parse(responsemessage);

                    if (json != null)
                    {
                        // CurrentData is replaced before DefaultInFields, whose text changes are
                        // written back into it by the wired handlers.
                        CurrentData = GCC.GetGuestCardDetail(json, CurrentData);
                        //title
                        NavBarTitle = "Guest Card (" + CurrentData.GuestCardNo + ")";
                        CommonFunctions.CustomizeActionBar(this, NavBarTitle, false);
                        DefaultInFields();
                        //show list
                        CreateListViewAdapter("roommates");
                        CreateListViewAdapter("comments");
                        CreateListViewAdapter("contacts");
                        gcscreen.Visibility = ViewStates.Visible;
                        llBusyView.Visibility = ViewStates.Gone;
                    }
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
            }
        }
        /// <summary>
        /// Loads the card in edit mode through XPlatCommon.GetAuthorizedData and hands a non-null
        /// reply to HandleResponseGuest. A null reply leaves the screen as it is, with the busy
        /// view still showing.
        /// </summary>
        private async void SetupScreenIONAPI()
        {
            // Clears any earlier error text before this load starts.
            sMessage = "";
            try
            {
                string responsemessage = await XPlatCommon.GetAuthorizedData("/Guest?PropertyId=" + Uri.EscapeDataString(CurrentData.PropertyId) + "&guestcardno=" + CurrentData.GuestCardNo.ToString());
                if (responsemessage != null)
                {
                    HandleResponseGuest(responsemessage);
                }
            }
            catch (Exception ex)
            {
                // As in SetupScreen, the form stays hidden after a failure; only the busy view is
                // removed.
                llBusyView.Visibility = ViewStates.Gone;
                bool gotologin = false;
                sMessage = CommonFunctions.GetErrorMessage(ex, ref gotologin);
                CommonFunctions.ShowMessage(sMessage, this, false).DismissEvent += (sender, e) =>
                {
                    if (gotologin)
                    {
                        CommonFunctions.RedirectToLogin(this);
                    }
                };
            }
        }
        /// <summary>
        /// Wires every control of the form to CurrentData. Lookup rows open ShowLookUp with the
        /// code OnLookupItemSelected switches on, date rows open managed dialogs by id, text boxes
        /// pass a field key to FieldTextChanged, and labels are rebuilt from policy codes. Handlers
        /// are added with +=, so this is meant to run once per screen.
        /// </summary>
        private void SetupScreenControls()
        {
            // The three "new" rows open the child screens for a blank contact, comment or
            // roommate.
            View vct = FindViewById<LinearLayout>(Resource.Id.llNewContact);
            vct.SetBackgroundResource(Resource.Drawable.qtrowselector);
            vct.Click += AddNewContact;
            View vcm = FindViewById<LinearLayout>(Resource.Id.llNewComment);
            vcm.SetBackgroundResource(Resource.Drawable.qtrowselector);
            vcm.Click += AddNewComment;
            View vrm = FindViewById<LinearLayout>(Resource.Id.llNewRoommate);
            vrm.SetBackgroundResource(Resource.Drawable.qtrowselector);
            vrm.Click += AddNewRoommate;
            // The preferred contact code sent with this lookup must match the static list
            // DefaultInFields searches, or the label is left empty on reload.
            View vpc = FindViewById<LinearLayout>(Resource.Id.llPreferredContact);
            vpc.SetBackgroundResource(Resource.Drawable.qtrowselector);
            vpc.Click += (sender, e) =>
            {
                ShowLookUp("preferredcontact");
            };
            View vpu = FindViewById<LinearLayout>(Resource.Id.llPropUnitType);
            vpu.SetBackgroundResource(Resource.Drawable.qtrowselector);
            vpu.Click += (sender, e) =>
            {
                ShowLookUp("guestunittype");
            };
            // Each label is ApplyPolicy's text followed by fixed text; C# concatenation treats a
            // null result as "", so with no prefix and unit word "Unit" this reads "Unit Type:".
            CommonFunctions.SetFieldValue(this, Resource.Id.lblptype, GCC.ApplyPolicy(PropertyPolicies, "P16.2") + UnitResourceName + " Type:", "textview");
            View vga = FindViewById<LinearLayout>(Resource.Id.llGuestAction);
            vga.SetBackgroundResource(Resource.Drawable.qtrowselector);
            vga.Click += (sender, e) =>
            {
                ShowLookUp("guestactiontaken");
            };
            CommonFunctions.SetFieldValue(this, Resource.Id.lblguestactiontaken, GCC.ApplyPolicy(PropertyPolicies, "P16.258") + "Action Taken:", "textview");
            View vcrc = FindViewById<LinearLayout>(Resource.Id.llCommunity);
            vcrc.SetBackgroundResource(Resource.Drawable.qtrowselector);
            vcrc.Click += (sender, e) =>
            {
                ShowLookUp("community");
            };
            CommonFunctions.SetFieldValue(this, Resource.Id.lblcommunity, GCC.ApplyPolicy(PropertyPolicies, "P16.22") + "Current Community:", "textview");
            View vpr = FindViewById<LinearLayout>(Resource.Id.llPriceRange);
            vpr.SetBackgroundResource(Resource.Drawable.qtrowselector);
            vpr.Click += (sender, e) =>
            {
                ShowLookUp("pricerange");
            };
            CommonFunctions.SetFieldValue(this, Resource.Id.lblpricerage, GCC.ApplyPolicy(PropertyPolicies, "P16.23") + "Price Range:", "textview");
            View vms = FindViewById<LinearLayout>(Resource.Id.llMarketingSource);
            vms.SetBackgroundResource(Resource.Drawable.qtrowselector);
            vms.Click += (sender, e) =>
            {
                ShowLookUp("guestmktgsourcecode");
            };
            CommonFunctions.SetFieldValue(this, Resource.Id.lblmktsource, GCC.ApplyPolicy(PropertyPolicies, "P17.2") + "Marketing Source:", "textview");
            View vmr = FindViewById<LinearLayout>(Resource.Id.llMovingReason);
            vmr.SetBackgroundResource(Resource.Drawable.qtrowselector);
            vmr.Click += (sender, e) =>
            {
                ShowLookUp("movingreason");
            };
            CommonFunctions.SetFieldValue(this, Resource.Id.lblmovingreason, GCC.ApplyPolicy(PropertyPolicies, "P16.21") + "Moving Reason:", "textview");
            View vmc = FindViewById<LinearLayout>(Resource.Id.llClass);
            vmc.SetBackgroundResource(Resource.Drawable.qtrowselector);
            vmc.Click += (sender, e) =>
            {
                ShowLookUp("class");
            };
            CommonFunctions.SetFieldValue(this, Resource.Id.lblclassstanding, GCC.ApplyPolicy(PropertyPolicies, "P16.259") + "Class:", "textview");
            // Activity.ShowDialog calls OnCreateDialog only the first time for an id unless
            // RemoveDialog has dropped it, so a picker's starting date is taken when it is built.
            View vdn = FindViewById<LinearLayout>(Resource.Id.llDateNeeded);
            vdn.SetBackgroundResource(Resource.Drawable.qtrowselector);
            vdn.Click += (sender, e) =>
            {
                ShowDialog(DATE_NEEDED);
            };
            CommonFunctions.SetFieldValue(this, Resource.Id.lbldateneeded, GCC.ApplyPolicy(PropertyPolicies, "P16.1") + "Date Needed:", "textview");
            View vfu = FindViewById<LinearLayout>(Resource.Id.llFollowUpDate);
            vfu.SetBackgroundResource(Resource.Drawable.qtrowselector);
            vfu.Click += (sender, e) =>
            {
                ShowDialog(FOLLOW_UP_DATE);
            };
            CommonFunctions.SetFieldValue(this, Resource.Id.lblfollowupdate, GCC.ApplyPolicy(PropertyPolicies, "P16.256") + "Follow Up Date:", "textview");
            View vat = FindViewById<LinearLayout>(Resource.Id.llActionTakenDate);
            vat.SetBackgroundResource(Resource.Drawable.qtrowselector);
            vat.Click += (sender, e) =>
            {
                ShowDialog(ACTION_TAKEN_DATE);
            };
            // The appointment date row uses the same managed dialog path; its Done handler keeps
            // the time of day already stored.
            View vna = FindViewById<LinearLayout>(Resource.Id.llNextApptDate);
            vna.SetBackgroundResource(Resource.Drawable.qtrowselector);
            vna.Click += (sender, e) =>
            {
                ShowDialog(NEXTAPPT_DATE);
            };
            View vnat = FindViewById<LinearLayout>(Resource.Id.llNextApptTime);
            vnat.SetBackgroundResource(Resource.Drawable.qtrowselector);
            // The time row uses its own handler rather than ShowDialog because it needs an
            // appointment date to exist first.
            vnat.Click += NextApptTimeClicked;
            // TextChanged fires on every edit and also when DefaultInFields sets the text, so
            // CurrentData always mirrors the box.
            FindViewById<EditText>(Resource.Id.txtroommate1title).TextChanged += (sender, e) =>
            {
                FieldTextChanged("gcgroup1title", ((EditText)sender).Text);
            };
            FindViewById<EditText>(Resource.Id.txtroommate1firstname).TextChanged += (sender, e) =>
            {
                FieldTextChanged("gcgroup1firstname", ((EditText)sender).Text);
            };
            FindViewById<EditText>(Resource.Id.txtroommate1mi).TextChanged += (sender, e) =>
            {
                FieldTextChanged("gcgroup1middleinitial", ((EditText)sender).Text);
            };
            FindViewById<EditText>(Resource.Id.txtroommate1lastname).TextChanged += (sender, e) =>
            {
                FieldTextChanged("gcgroup1lastname", ((EditText)sender).Text);
            };
            FindViewById<EditText>(Resource.Id.txtPhoneNo1).TextChanged += (sender, e) =>
            {
                FieldTextChanged("gc_phone1no", ((EditText)sender).Text);
            };
            CommonFunctions.SetFieldValue(this, Resource.Id.lblphone1no, GCC.ApplyPolicy(PropertyPolicies, "P16.251") + "Phone 1 No:", "textview");
            FindViewById<EditText>(Resource.Id.txtPhoneNo2).TextChanged += (sender, e) =>
            {
                FieldTextChanged("gc_phone2no", ((EditText)sender).Text);
            };
            CommonFunctions.SetFieldValue(this, Resource.Id.lblphone2no, GCC.ApplyPolicy(PropertyPolicies, "P16.252") + "Phone 2 No:", "textview");
            FindViewById<EditText>(Resource.Id.txtFax).TextChanged += (sender, e) =>
            {
                FieldTextChanged("gc_fax", ((EditText)sender).Text);
            };
            CommonFunctions.SetFieldValue(this, Resource.Id.lblfax, GCC.ApplyPolicy(PropertyPolicies, "P16.253") + "Fax:", "textview");
            FindViewById<EditText>(Resource.Id.txtEmail).TextChanged += (sender, e) =>
            {
                FieldTextChanged("gc_email", ((EditText)sender).Text);
            };
            CommonFunctions.SetFieldValue(this, Resource.Id.lblemail, GCC.ApplyPolicy(PropertyPolicies, "P16.254") + "Email:", "textview");
            // The first address box is stored in Address.AddrLine2, the second and third in
            // AddrLine3 and AddrLine4, matching DefaultInFields.
            FindViewById<EditText>(Resource.Id.txtAddress1).TextChanged += (sender, e) =>
            {
                FieldTextChanged("gc_addressline1", ((EditText)sender).Text);
            };
            CommonFunctions.SetFieldValue(this, Resource.Id.lbladdressline1, GCC.ApplyPolicy(PropertyPolicies, "P16.261") + "Addres:", "textview");
            FindViewById<EditText>(Resource.Id.txtAddress2).TextChanged += (sender, e) =>
            {
                FieldTextChanged("gc_addressline2", ((EditText)sender).Text);
            };
            FindViewById<EditText>(Resource.Id.txtAddress3).TextChanged += (sender, e) =>
            {
                FieldTextChanged("gc_addressline3", ((EditText)sender).Text);
            };
            FindViewById<EditText>(Resource.Id.txtZipCode).TextChanged += (sender, e) =>
            {
                FieldTextChanged("gc_zip", ((EditText)sender).Text);
            };
            // The zip, city and state labels take their prefix from the same policy code as the
            // address label.
            CommonFunctions.SetFieldValue(this, Resource.Id.lbllzipcode, GCC.ApplyPolicy(PropertyPolicies, "P16.261") + "Zip:", "textview");
            FindViewById<EditText>(Resource.Id.txtCity).TextChanged += (sender, e) =>
            {
                FieldTextChanged("gc_city", ((EditText)sender).Text);
            };
            CommonFunctions.SetFieldValue(this, Resource.Id.lblcity, GCC.ApplyPolicy(PropertyPolicies, "P16.261") + "City:", "textview");
            FindViewById<EditText>(Resource.Id.txtState).TextChanged += (sender, e) =>
            {
                FieldTextChanged("gc_state", ((EditText)sender).Text);
            };
            CommonFunctions.SetFieldValue(this, Resource.Id.lblstate, GCC.ApplyPolicy(PropertyPolicies, "P16.261") + "State:", "textview");
            FindViewById<EditText>(Resource.Id.txtCountry).TextChanged += (sender, e) =>
            {
                FieldTextChanged("gc_country", ((EditText)sender).Text);
            };
            FindViewById<EditText>(Resource.Id.txtNotes).TextChanged += (sender, e) =>
            {
                FieldTextChanged("gc_notes", ((EditText)sender).Text);
            };
            FindViewById<EditText>(Resource.Id.txtAptShown).TextChanged += (sender, e) =>
            {
                FieldTextChanged("gc_aptshown", ((EditText)sender).Text);
            };
            // Built like the type label: policy prefix, then the unit word, then " Shown:".
            CommonFunctions.SetFieldValue(this, Resource.Id.lblaptshown, GCC.ApplyPolicy(PropertyPolicies, "P16.257") + UnitResourceName + " Shown:", "textview");
            FindViewById<EditText>(Resource.Id.txtRequirements).TextChanged += (sender, e) =>
            {
                FieldTextChanged("gc_requirements", ((EditText)sender).Text);
            };
            CommonFunctions.SetFieldValue(this, Resource.Id.lblrequirements, GCC.ApplyPolicy(PropertyPolicies, "P16.255") + "Requirements:", "textview");
            FindViewById<EditText>(Resource.Id.txtDesiredTerm).TextChanged += (sender, e) =>
            {
                FieldTextChanged("gc_desiredterm", ((EditText)sender).Text);
            };
            CommonFunctions.SetFieldValue(this, Resource.Id.lbldesiredterm, GCC.ApplyPolicy(PropertyPolicies, "P16.24") + "Desired Term:", "textview");
            FindViewById<EditText>(Resource.Id.txtUniversity).TextChanged += (sender, e) =>
            {
                FieldTextChanged("gc_university", ((EditText)sender).Text);
            };
            CommonFunctions.SetFieldValue(this, Resource.Id.lbluniversity, GCC.ApplyPolicy(PropertyPolicies, "P16.26") + "University:", "textview");
            FindViewById<EditText>(Resource.Id.txtHomeZipCode).TextChanged += (sender, e) =>
            {
                FieldTextChanged("gc_homezipcode", ((EditText)sender).Text);
            };
            CommonFunctions.SetFieldValue(this, Resource.Id.lblhomezipcode, GCC.ApplyPolicy(PropertyPolicies, "P16.262") + "Home Zip Code:", "textview");
            // The Qualified switch has no change handler; SaveGC and SaveGCIONAPI read its Checked
            // state when saving.
            LinearLayout llqualified = FindViewById<LinearLayout>(Resource.Id.llQualified);
            // The Qualified switch is shown only for property type "3". The type is taken from the
            // last policy entry for this property. With no policy list, or no entry with this
            // PropertyId, the switch is hidden.
            if (PropertyPolicies?.FindLast(x => x.PropertyId == PID)?.PropertyType != "3")
            {
                llqualified.Visibility = ViewStates.Gone;
            }
            // Saving goes through validation first; see SaveGuestCard.
            Button SaveGuestCardButton = FindViewById<Button>(Resource.Id.btnSaveGuestCard);
            SaveGuestCardButton.Click += SaveGuestCard;
        }
        /// <summary>
        /// Opens the roommate screen for a blank roommate. The new record is marked AddEdit "add"
        /// and mode "i" with sequence 0, serialized to JSON for the child screen; its result comes
        /// back through OnActivityResult's add branch, which appends it.
        /// </summary>
        private void AddNewRoommate(object sender, EventArgs e)
        {
            Intent GuestRoommateScreen = new Intent(this, typeof(GuestRoommateActivity));
            // Every name field starts as "" rather than null, and Primary as false.
            GCRoommate gcrommate = new GCRoommate { OccuSalutaion = "", OccuFirstName = "", OccuMiddleName = "", OccuLastName = "", Primary = false, GuestOccuSeqNo = 0, AddEdit = "add", mode = "i" };
            MemoryStream ms = new MemoryStream();
            var ser = new DataContractJsonSerializer(typeof(GCRoommate));
            ser.WriteObject(ms, gcrommate);
            ms.Position = 0; //So it will be read from the starting position in the memory stream not from last position
            StreamReader sr = new StreamReader(ms);
            string jsonString = sr.ReadToEnd();
            GuestRoommateScreen.PutExtra("AddEditView", "add");
            GuestRoommateScreen.PutExtra("guestroommateobject", jsonString);
            // -1 marks that no existing list entry is being edited; the add branch appends
            // regardless of the index.
            GuestRoommateScreen.PutExtra("currentroommateindex", -1);
            // ClearTop removes any activities above an existing instance of the roommate screen in
            // the task before it is brought forward.
            GuestRoommateScreen.AddFlags(ActivityFlags.ClearTop);
            StartActivityForResult(GuestRoommateScreen, GUESTROOMMATE_ADD_REQUEST);
        }
        /// <summary>
        /// Opens the comment screen for a blank, editable comment stamped with today's date; the
        /// returned comment is appended to CurrentData.Comments.
        /// </summary>
        private void AddNewComment(object sender, EventArgs e)
        {
            Intent GuestCommentScreen = new Intent(this, typeof(GuestCommentActivity));
            GCComment gccomment;
            DateTime d = DateTime.Now;
            // The round trip through the default text drops fractions of a second.
            d = DateTime.Parse(d.ToString());
            // "D" is the current culture's long date pattern, so the comment date is text without
            // a time of day.
            gccomment = new GCComment { CommentDate = d.ToString("D"), CommentDesc = "", CommentInitiator = "", CommentSeqno = 0, AddEdit = "add", mode = "i", Editable = "Y" };
            MemoryStream ms = new MemoryStream();
            var ser = new DataContractJsonSerializer(typeof(GCComment));
            ser.WriteObject(ms, gccomment);
            ms.Position = 0; //So it will be read from the starting position in the memory stream not from last position
            StreamReader sr = new StreamReader(ms);
            string jsonString = sr.ReadToEnd();
            GuestCommentScreen.PutExtra("AddEditView", "add");
            GuestCommentScreen.PutExtra("guestcommentobject", jsonString);
            GuestCommentScreen.PutExtra("currentcommentindex", -1);
            GuestCommentScreen.AddFlags(ActivityFlags.ClearTop);
            StartActivityForResult(GuestCommentScreen, GUESTCOMMENT_ADD_REQUEST);
        }
        /// <summary>
        /// Opens the contact screen for a blank contact stamped with the current date and time.
        /// Besides the record it passes PID and the property's policy list, both serialized to JSON
        /// text.
        /// </summary>
        private void AddNewContact(object sender, EventArgs e)
        {
            Intent GuestContactScreen = new Intent(this, typeof(GuestContactActivity));

            GCContact gccontact;
            DateTime d = DateTime.Now;
            d = DateTime.Parse(d.ToString());
            // "f" is the culture's full date with short time, so the contact date carries hours
            // and minutes.
            gccontact = new GCContact { ContactDate = d.ToString("f"), ActionCode = "", LeasingAgentCode = "", ContactType = "", mode = "i", Editable = "Y" };
            MemoryStream ms = new MemoryStream();
            var ser = new DataContractJsonSerializer(typeof(GCContact));
            ser.WriteObject(ms, gccontact);
            ms.Position = 0; //So it will be read from the starting position in the memory stream not from last position
            StreamReader sr = new StreamReader(ms);
            string jsonString = sr.ReadToEnd();
            // The contact screen also gets the property id, which the comment and roommate add
            // screens do not.
            GuestContactScreen.PutExtra("PID", PID);
            GuestContactScreen.PutExtra("AddEditView", "add");
            GuestContactScreen.PutExtra("guestcontactobject", jsonString);
            GuestContactScreen.PutExtra("currentcontactindex", -1);
            // The policy list is serialized separately with its own serializer so the contact
            // screen can apply the same policies.
            MemoryStream ms1 = new MemoryStream();
            var ser1 = new DataContractJsonSerializer(typeof(List<PropertyPolicies>));
            ser1.WriteObject(ms1, PropertyPolicies);
            ms1.Position = 0; //So it will be read from the starting position in the memory stream not from last position
            StreamReader sr1 = new StreamReader(ms1);
            string jsonString1 = sr1.ReadToEnd();
            GuestContactScreen.PutExtra("proppolicies", jsonString1);
            GuestContactScreen.AddFlags(ActivityFlags.ClearTop);
            StartActivityForResult(GuestContactScreen, GUESTCONTACT_ADD_REQUEST);
        }
        /// <summary>
        /// Merges a child screen's result into CurrentData and rebuilds the matching list. Only
        /// Result.Ok is handled, so cancelling a child screen changes nothing. Add codes append the
        /// deserialized record, creating the list if it is null; edit codes copy its fields onto
        /// the entry at the returned index, and an index of -1 leaves the list unchanged.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            string returnedData = "";

            if (resultCode == Result.Ok)
            {
                string id = data.GetStringExtra("id");
                string value = data.GetStringExtra("value");

                switch (requestCode)
                {
                    case GUESTCONTACT_ADD_REQUEST:
                        {
                            returnedData = data.GetStringExtra("guestcontactobject");
                            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(GCContact));
                            // The JSON string is turned into UTF-8 bytes because
                            // DataContractJsonSerializer reads its input as bytes.
                            MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(returnedData));
                            GCContact gcContactRecord = (GCContact)ser.ReadObject(ms);
                            // A card loaded without contacts may have a null list; it is created
                            // before the first add.
                            if (CurrentData.Contacts == null)
                            {
                                CurrentData.Contacts = new List<GCContact>();
                            }
                            CurrentData.Contacts.Add(gcContactRecord);
                            CreateListViewAdapter("contacts");
                            return;
                        }
                    case GUESTCONTACT_EDIT_REQUEST:
                        {
                            returnedData = data.GetStringExtra("guestcontactobject");
                            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(GCContact));
                            MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(returnedData));
                            GCContact gcContactRecord = (GCContact)ser.ReadObject(ms);
                            int indx = data.GetIntExtra("currentcontactindex", -1);
                            // The index is the one this activity sent when opening the edit; -1 is
                            // GetIntExtra's fallback when the extra is missing.
                            if (indx != -1)
                            {
                                // Fields are copied onto the existing object instead of replacing
                                // it in the list; fields not listed here keep their earlier
                                // values.
                                CurrentData.Contacts[indx].ActionCode = gcContactRecord.ActionCode;
                                CurrentData.Contacts[indx].ActionCodeValue = gcContactRecord.ActionCodeValue;
                                CurrentData.Contacts[indx].ContactDate = gcContactRecord.ContactDate;
                                CurrentData.Contacts[indx].ContactSeqNo = gcContactRecord.ContactSeqNo;
                                CurrentData.Contacts[indx].ContactType = gcContactRecord.ContactType;
                                CurrentData.Contacts[indx].Editable = gcContactRecord.Editable;
                                CurrentData.Contacts[indx].LeasingAgentCode = gcContactRecord.LeasingAgentCode;
                                CurrentData.Contacts[indx].LeasingAgentName = gcContactRecord.LeasingAgentName;
                                CurrentData.Contacts[indx].mode = gcContactRecord.mode;
                                CreateListViewAdapter("contacts");
                            }
                            return;
                        }
                    case GUESTCOMMENT_ADD_REQUEST:
                        {
                            returnedData = data.GetStringExtra("guestcommentobject");
                            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(GCComment));
                            MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(returnedData));
                            GCComment gcCommentRecord = (GCComment)ser.ReadObject(ms);
                            if (CurrentData.Comments == null)
                            {
                                CurrentData.Comments = new List<GCComment>();
                            }
                            CurrentData.Comments.Add(gcCommentRecord);
                            CreateListViewAdapter("comments");
                            return;
                        }
                    case GUESTCOMMENT_EDIT_REQUEST:
                        {
                            returnedData = data.GetStringExtra("guestcommentobject");
                            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(GCComment));
                            MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(returnedData));
                            GCComment gcCommentRecord = (GCComment)ser.ReadObject(ms);
                            // Same pattern as the contact edit: the returned index selects the
                            // entry, and the listed fields are copied onto it.
                            int indx = data.GetIntExtra("currentcommentindex", -1);
                            if (indx != -1)
                            {
                                CurrentData.Comments[indx].AddEdit = gcCommentRecord.AddEdit;
                                CurrentData.Comments[indx].CommentDate = gcCommentRecord.CommentDate;
                                CurrentData.Comments[indx].CommentDesc = gcCommentRecord.CommentDesc;
                                CurrentData.Comments[indx].CommentInitiator = gcCommentRecord.CommentInitiator;
                                CurrentData.Comments[indx].CommentSeqno = gcCommentRecord.CommentSeqno;
                                CurrentData.Comments[indx].Editable = gcCommentRecord.Editable;
                                CurrentData.Comments[indx].mode = gcCommentRecord.mode;
                                CreateListViewAdapter("comments");
                            }
                            return;
                        }
                    // Returned roommates are appended after the inquirer, who is always entry 0 of
                    // this list for the code above.
                    case GUESTROOMMATE_ADD_REQUEST:
                        {
                            returnedData = data.GetStringExtra("guestroommateobject");
                            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(GCRoommate));
                            MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(returnedData));
                            GCRoommate gcRoommateRecord = (GCRoommate)ser.ReadObject(ms);
                            if (CurrentData.Roommates == null)
                            {
                                CurrentData.Roommates = new List<GCRoommate>();
                            }
                            CurrentData.Roommates.Add(gcRoommateRecord);
                            CreateListViewAdapter("roommates");
                            // Moves focus back to the add-roommate row once the list has been
                            // rebuilt.
                            FindViewById<LinearLayout>(Resource.Id.llNewRoommate).RequestFocus();
                            return;
                        }
                    case GUESTROOMMATE_EDIT_REQUEST:
                        {
                            returnedData = data.GetStringExtra("guestroommateobject");
                            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(GCRoommate));
                            MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(returnedData));
                            GCRoommate gcRoommateRecord = (GCRoommate)ser.ReadObject(ms);
                            // This index already counts the inquirer at entry 0, because
                            // RoommateEdit sent the list position plus one.
                            int indx = data.GetIntExtra("currentroommateindex", -1);
                            if (indx != -1)
                            {
                                CurrentData.Roommates[indx].AddEdit = gcRoommateRecord.AddEdit;
                                CurrentData.Roommates[indx].GuestOccuSeqNo = gcRoommateRecord.GuestOccuSeqNo;
                                CurrentData.Roommates[indx].mode = gcRoommateRecord.mode;
                                CurrentData.Roommates[indx].OccuFirstName = gcRoommateRecord.OccuFirstName;
                                CurrentData.Roommates[indx].OccuLastName = gcRoommateRecord.OccuLastName;
                                CurrentData.Roommates[indx].OccuMiddleName = gcRoommateRecord.OccuMiddleName;
                                CurrentData.Roommates[indx].OccuSalutaion = gcRoommateRecord.OccuSalutaion;
                                CurrentData.Roommates[indx].Primary = gcRoommateRecord.Primary;
                                CreateListViewAdapter("roommates");
                            }
                            return;
                        }
                }
            }
        }
        /// <summary>
        /// Binds one list section ("contacts", "comments" or "roommates") to the matching list in
        /// CurrentData and sizes it. The ListView is given a fixed height of 43 dp per shown row,
        /// so it shows every row inside the form without scrolling by itself. Any other focus area
        /// does nothing, and exceptions are only logged.
        /// </summary>
        private void CreateListViewAdapter(string focusarea)
        {
            try
            {
                View vMT = null;
                // A null focus area is ignored, as is any text not matched below.
                if (focusarea != null)
                {
                    switch (focusarea)
                    {
                        case "contacts":
                            {
                                ListView contactsListView = (ListView)FindViewById(Resource.Id.lvContacts);
                                // The layout parameters are changed in place; the new height takes
                                // effect at the next layout pass.
                                Android.Widget.LinearLayout.LayoutParams devicelp = (Android.Widget.LinearLayout.LayoutParams)contactsListView.LayoutParameters;
                                vMT = FindViewById<View>(Resource.Id.vContacts);
                                ContactsData = CurrentData.Contacts;
                                if (ContactsData != null)
                                {
                                    // Height is rows times 43 dp, converted to pixels by
                                    // DIPs_in_IntValue; for example 3 contacts give 129 dp.
                                    int itemHeight = CommonFunctions.DIPs_in_IntValue((ContactsData.Count * 43), this);
                                    devicelp.Height = itemHeight;
                                    contactsListView.Adapter = new ContactsListAdapter(this, ContactsData);
                                    // Removing before adding keeps exactly one ItemClick handler,
                                    // although this method runs again after every add, edit and
                                    // delete.
                                    contactsListView.ItemClick -= ContactEdit;
                                    contactsListView.ItemClick += ContactEdit;
                                    // Registers the list for long-press, which opens the delete
                                    // menu built in OnCreateContextMenu.
                                    RegisterForContextMenu(contactsListView);
                                    // An empty list hides its section but keeps the new adapter.
                                    if (ContactsData.Count > 0)
                                    {
                                        vMT.Visibility = ViewStates.Visible;
                                    }
                                    else
                                    {
                                        vMT.Visibility = ViewStates.Gone;
                                    }
                                }
                                else
                                {
                                    vMT.Visibility = ViewStates.Gone;
                                }
                            }
                            break;
                        case "comments":
                            {
                                ListView commentsListView = (ListView)FindViewById(Resource.Id.lvComments);
                                Android.Widget.LinearLayout.LayoutParams devicelp = (Android.Widget.LinearLayout.LayoutParams)commentsListView.LayoutParameters;
                                vMT = FindViewById<View>(Resource.Id.vComments);
                                CommentsData = CurrentData.Comments;
                                if (CommentsData != null)
                                {
                                    int itemHeight = CommonFunctions.DIPs_in_IntValue((CommentsData.Count * 43), this);
                                    devicelp.Height = itemHeight;
                                    commentsListView.Adapter = new CommentsListAdapter(this, CommentsData);
                                    commentsListView.ItemClick -= CommentEdit;
                                    commentsListView.ItemClick += CommentEdit;
                                    RegisterForContextMenu(commentsListView);
                                    if (CommentsData.Count > 0)
                                    {
                                        vMT.Visibility = ViewStates.Visible;
                                    }
                                    else
                                    {
                                        vMT.Visibility = ViewStates.Gone;
                                    }
                                }
                                else
                                {
                                    vMT.Visibility = ViewStates.Gone;
                                }
                            }
                            break;
                        // Entry 0 of the roommates list is the inquirer, shown in the top name
                        // fields, so this section covers only the entries after it.
                        case "roommates":
                            {
                                ListView roommatesListView = (ListView)FindViewById(Resource.Id.lvRoommates);
                                Android.Widget.LinearLayout.LayoutParams devicelp = (Android.Widget.LinearLayout.LayoutParams)roommatesListView.LayoutParameters;
                                vMT = FindViewById<View>(Resource.Id.vRoommates);
                                RoommatesData = CurrentData.Roommates;
                                if (RoommatesData != null)
                                {
                                    // With one roommate or none the section is hidden and any
                                    // earlier adapter is left in place.
                                    if (RoommatesData.Count > 1)
                                    {
                                        // Height counts one row fewer than the list holds; for
                                        // example 3 roommates give 2 rows, so 86 dp.
                                        int itemHeight = CommonFunctions.DIPs_in_IntValue(((RoommatesData.Count - 1) * 43), this);
                                        devicelp.Height = itemHeight;
                                        roommatesListView.Adapter = new RoommatesListAdapter(this, RoommatesData);
                                        roommatesListView.ItemClick -= RoommateEdit;
                                        roommatesListView.ItemClick += RoommateEdit;
                                        RegisterForContextMenu(roommatesListView);
                                        vMT.Visibility = ViewStates.Visible;
                                    }
                                    else
                                    {
                                        vMT.Visibility = ViewStates.Gone;
                                    }
                                }
                                else
                                {
                                    vMT.Visibility = ViewStates.Gone;
                                }
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors here are written to the device log under the "QuickTask" tag and not
                // shown to the user.
                Log.WriteLine(LogPriority.Error, "QuickTask", ex.Message);
            }
        }
        /// <summary>
        /// Opens the roommate screen for the tapped row. The row's object is serialized to JSON, so
        /// the child screen edits a copy; changes reach CurrentData only through OnActivityResult's
        /// edit branch.
        /// </summary>
        private void RoommateEdit(object sender, AdapterView.ItemClickEventArgs e)
        {
            Intent GuestRoommateScreen = new Intent(this, typeof(GuestRoommateActivity));
            GCRoommate gcroommaterow = CurrentData.Roommates[e.Position + 1]; //first roommate is actually reserved for the inquirer data
            MemoryStream ms = new MemoryStream();
            var ser = new DataContractJsonSerializer(typeof(GCRoommate));
            ser.WriteObject(ms, gcroommaterow);
            ms.Position = 0; //So it will be read from the starting position in the memory stream not from last position
            StreamReader sr = new StreamReader(ms);
            string jsonString = sr.ReadToEnd();
            GuestRoommateScreen.PutExtra("PID", PID);
            GuestRoommateScreen.PutExtra("AddEditView", "edit");
            GuestRoommateScreen.PutExtra("guestroommateobject", jsonString);
            GuestRoommateScreen.PutExtra("currentroommateindex", e.Position + 1); //first roommate is actually reserved for the inquirer data
            GuestRoommateScreen.AddFlags(ActivityFlags.ClearTop);
            StartActivityForResult(GuestRoommateScreen, GUESTROOMMATE_EDIT_REQUEST);
        }
        /// <summary>
        /// Opens the comment screen for the tapped comment, which sits at the same position in
        /// CurrentData.Comments as in the list.
        /// </summary>
        private void CommentEdit(object sender, AdapterView.ItemClickEventArgs e)
        {
            Intent GuestCommentScreen = new Intent(this, typeof(GuestCommentActivity));
            GCComment gccommentrow = CurrentData.Comments[e.Position];
            MemoryStream ms = new MemoryStream();
            var ser = new DataContractJsonSerializer(typeof(GCComment));
            ser.WriteObject(ms, gccommentrow);
            ms.Position = 0; //So it will be read from the starting position in the memory stream not from last position
            StreamReader sr = new StreamReader(ms);
            string jsonString = sr.ReadToEnd();
            GuestCommentScreen.PutExtra("PID", PID);
            GuestCommentScreen.PutExtra("AddEditView", "edit");
            GuestCommentScreen.PutExtra("guestcommentobject", jsonString);
            GuestCommentScreen.PutExtra("currentcommentindex", e.Position);
            GuestCommentScreen.AddFlags(ActivityFlags.ClearTop);
            StartActivityForResult(GuestCommentScreen, GUESTCOMMENT_EDIT_REQUEST);
        }
        /// <summary>
        /// Opens the contact screen for the tapped contact, sending the same PID and policy list as
        /// AddNewContact.
        /// </summary>
        private void ContactEdit(object sender, AdapterView.ItemClickEventArgs e)
        {
            Intent GuestContactScreen = new Intent(this, typeof(GuestContactActivity));
            GCContact gccontactrow = CurrentData.Contacts[e.Position];
            MemoryStream ms = new MemoryStream();
            var ser = new DataContractJsonSerializer(typeof(GCContact));
            ser.WriteObject(ms, gccontactrow);
            ms.Position = 0; //So it will be read from the starting position in the memory stream not from last position
            StreamReader sr = new StreamReader(ms);
            string jsonString = sr.ReadToEnd();
            GuestContactScreen.PutExtra("PID", PID);
            GuestContactScreen.PutExtra("AddEditView", "edit");
            GuestContactScreen.PutExtra("guestcontactobject", jsonString);
            GuestContactScreen.PutExtra("currentcontactindex", e.Position);
            MemoryStream ms1 = new MemoryStream();
            var ser1 = new DataContractJsonSerializer(typeof(List<PropertyPolicies>));
            ser1.WriteObject(ms1, PropertyPolicies);
            ms1.Position = 0; //So it will be read from the starting position in the memory stream not from last position
            StreamReader sr1 = new StreamReader(ms1);
            string jsonString1 = sr1.ReadToEnd();
            GuestContactScreen.PutExtra("proppolicies", jsonString1);
            GuestContactScreen.AddFlags(ActivityFlags.ClearTop);
            StartActivityForResult(GuestContactScreen, GUESTCONTACT_EDIT_REQUEST);
        }

        /// <summary>
        /// Fills every control from CurrentData after a card has loaded. It reads Roommates[0] and
        /// Address directly, so the loaded card must have both; an empty roommates list throws here
        /// and the caller's catch shows the error.
        /// </summary>
        private void DefaultInFields()
        {
            // Fills the form from the loaded card, the reverse of FieldTextChanged.
            CommonFunctions.SetFieldValue(this, Resource.Id.txtroommate1title, CurrentData.Roommates[0].OccuSalutaion, "edittext");
            // Name boxes show the inquirer, entry 0 of the roommates list.
            CommonFunctions.SetFieldValue(this, Resource.Id.txtroommate1firstname, CurrentData.Roommates[0].OccuFirstName, "edittext");
            CommonFunctions.SetFieldValue(this, Resource.Id.txtroommate1mi, CurrentData.Roommates[0].OccuMiddleName, "edittext");
            CommonFunctions.SetFieldValue(this, Resource.Id.txtroommate1lastname, CurrentData.Roommates[0].OccuLastName, "edittext");
            // Phone, fax, email and address boxes read from CurrentData.Address.
            CommonFunctions.SetFieldValue(this, Resource.Id.txtPhoneNo1, CurrentData.Address.Phone1No, "edittext");
            CommonFunctions.SetFieldValue(this, Resource.Id.txtPhoneNo2, CurrentData.Address.Phone2No, "edittext");
            CommonFunctions.SetFieldValue(this, Resource.Id.txtFax, CurrentData.Address.Fax, "edittext");
            CommonFunctions.SetFieldValue(this, Resource.Id.txtEmail, CurrentData.Address.Email, "edittext");
            CommonFunctions.SetFieldValue(this, Resource.Id.txtAddress1, CurrentData.Address.AddrLine2, "edittext");
            CommonFunctions.SetFieldValue(this, Resource.Id.txtAddress2, CurrentData.Address.AddrLine3, "edittext");
            CommonFunctions.SetFieldValue(this, Resource.Id.txtAddress3, CurrentData.Address.AddrLine4, "edittext");
            CommonFunctions.SetFieldValue(this, Resource.Id.txtZipCode, CurrentData.Address.ZipCode, "edittext");
            CommonFunctions.SetFieldValue(this, Resource.Id.txtCity, CurrentData.Address.City, "edittext");
            CommonFunctions.SetFieldValue(this, Resource.Id.txtState, CurrentData.Address.State, "edittext");
            CommonFunctions.SetFieldValue(this, Resource.Id.txtCountry, CurrentData.Address.Country, "edittext");
            CommonFunctions.SetFieldValue(this, Resource.Id.txtNotes, CurrentData.Address.Notes, "edittext");
            CommonFunctions.SetFieldValue(this, Resource.Id.txtAptShown, CurrentData.AptShown, "edittext");
            CommonFunctions.SetFieldValue(this, Resource.Id.txtRequirements, CurrentData.Requirements, "edittext");
            CommonFunctions.SetFieldValue(this, Resource.Id.txtUniversity, CurrentData.School, "edittext");
            CommonFunctions.SetFieldValue(this, Resource.Id.txtHomeZipCode, CurrentData.HomeZipCode, "edittext");
            // An unset term (0) is shown empty, which FieldTextChanged stores back as 0.
            CommonFunctions.SetFieldValue(this, Resource.Id.txtDesiredTerm, CurrentData.TermDesired == 0 ? "" : CurrentData.TermDesired.ToString(), "edittext");
            // The switch receives "Y" or "N" text built from the boolean.
            CommonFunctions.SetFieldValue(this, Resource.Id.swQualified, CurrentData.Qualified ? "Y" : "N", "switch");
            // The lookup labels show the same values OnLookupItemSelected shows for a choice. The
            // card carries only the preferred contact's code, so its text comes from the lookup's
            // static list.
            CommonFunctions.SetFieldValue(this, Resource.Id.lblpreferredcontact, new Lookup().GetStaticLookupDataList(null, "preferredcontact").Find(x => x.Id == CurrentData.Address.PreferredContact)?.Value, "textview");
            // Unit type and subtype labels show the stored codes themselves, the same values
            // OnLookupItemSelected writes to them.
            CommonFunctions.SetFieldValue(this, Resource.Id.lblguestptype, CurrentData.UnitType, "textview");
            CommonFunctions.SetFieldValue(this, Resource.Id.lblguestpsubtype, CurrentData.UnitSubType, "textview");
            CommonFunctions.SetFieldValue(this, Resource.Id.txtguestactiontaken, CurrentData.GuestActionValue, "textview");
            CommonFunctions.SetFieldValue(this, Resource.Id.lblcurrentcommunity, CurrentData.CommunityValue, "textview");
            CommonFunctions.SetFieldValue(this, Resource.Id.lblpricerange, CurrentData.RangeValue, "textview");
            CommonFunctions.SetFieldValue(this, Resource.Id.lblmktgsource, CurrentData.MarketingSource, "textview");
            CommonFunctions.SetFieldValue(this, Resource.Id.txtmovingreason, CurrentData.MovingValue, "textview");
            // Class has only one stored value, used both as the lookup's code and as its label
            // text.
            CommonFunctions.SetFieldValue(this, Resource.Id.lblclass, CurrentData.ClassStanding, "textview");
            // An empty or null date leaves its label as it is in the layout.
            if ((CurrentData.DateNeeded ?? "") != "")
                UpdateDate(DATE_NEEDED);
            // Follow-up date may already hold InitializeScreen's policy default, which UpdateDate
            // parses with ParseStoredDate.
            if ((CurrentData.FollowupDate ?? "") != "")
                UpdateDate(FOLLOW_UP_DATE);
            if ((CurrentData.GuestActionDate ?? "") != "")
                UpdateDate(ACTION_TAKEN_DATE);
            // The appointment string holds both date and time, so one non-empty value drives both
            // labels.
            if ((CurrentData.AppointmentDate ?? "") != "")
            {
                UpdateDate(NEXTAPPT_DATE);
                UpdateNextApptTime();
            }
        }

        /// <summary>
        /// Stores one text box's value into CurrentData under the key its TextChanged handler
        /// passed. A null or unknown key changes nothing. Name keys write to Roommates[0] and
        /// address keys to CurrentData.Address, so both must exist before the user types.
        /// </summary>
        private void FieldTextChanged(string field, string sendertextvalue)
        {
            if (field != null)
            {
                switch (field)
                {
                    case "gcgroup1title":
                        {
                            CurrentData.Roommates[0].OccuSalutaion = sendertextvalue;
                        }
                        break;
                    case "gcgroup1firstname":
                        {
                            CurrentData.Roommates[0].OccuFirstName = sendertextvalue;
                        }
                        break;
                    case "gcgroup1middleinitial":
                        {
                            CurrentData.Roommates[0].OccuMiddleName = sendertextvalue;
                        }
                        break;
                    case "gcgroup1lastname":
                        {
                            CurrentData.Roommates[0].OccuLastName = sendertextvalue;
                        }
                        break;
                    case "gc_phone1no":
                        {
                            CurrentData.Address.Phone1No = sendertextvalue;
                        }
                        break;
                    case "gc_phone2no":
                        {
                            CurrentData.Address.Phone2No = sendertextvalue;
                        }
                        break;
                    case "gc_fax":
                        {
                            CurrentData.Address.Fax = sendertextvalue;
                        }
                        break;
                    case "gc_email":
                        {
                            CurrentData.Address.Email = sendertextvalue;
                        }
                        break;
                    case "gc_addressline1":
                        {
                            CurrentData.Address.AddrLine2 = sendertextvalue;
                        }
                        break;
                    case "gc_addressline2":
                        {
                            CurrentData.Address.AddrLine3 = sendertextvalue;
                        }
                        break;
                    case "gc_addressline3":
                        {
                            CurrentData.Address.AddrLine4 = sendertextvalue;
                        }
                        break;
                    case "gc_zip":
                        {
                            CurrentData.Address.ZipCode = sendertextvalue;
                        }
                        break;
                    case "gc_city":
                        {
                            CurrentData.Address.City = sendertextvalue;
                        }
                        break;
                    case "gc_state":
                        {
                            CurrentData.Address.State = sendertextvalue;
                        }
                        break;
                    case "gc_country":
                        {
                            CurrentData.Address.Country = sendertextvalue;
                        }
                        break;
                    case "gc_notes":
                        {
                            CurrentData.Address.Notes = sendertextvalue;
                        }
                        break;
                    case "gc_aptshown":
                        {
                            CurrentData.AptShown = sendertextvalue;
                        }
                        break;
                    case "gc_requirements":
                        {
                            CurrentData.Requirements = sendertextvalue;
                        }
                        break;
                    case "gc_university":
                        {
                            CurrentData.School = sendertextvalue;
                        }
                        break;
                    case "gc_homezipcode":
                        {
                            CurrentData.HomeZipCode = sendertextvalue;
                        }
                        break;
                    // Desired term is the only numeric field: "12" gives 12, while "", "12a" or a
                    // number too large for int all fail TryParse and store 0.
                    case "gc_desiredterm":
                        {
                            int desiredterm;
                            CurrentData.TermDesired = int.TryParse(sendertextvalue, out desiredterm) ? desiredterm : 0;
                        }
                        break;
                }
            }
        }
        /// <summary>
        /// Builds a date picker for a date dialog id. The picker starts on the stored date for that
        /// id, or on today when none is stored, and writes nothing itself; the Done button's
        /// handler copies the choice into CurrentData.
        /// </summary>
        protected override Dialog OnCreateDialog(int id)
        {
            // Ids without a case here, such as NEXTAPPT_TIME, leave this empty, and the picker
            // opens on today.
            string CalendarDate = "";
            switch (id)
            {
                case DATE_NEEDED:
                    CalendarDate = CurrentData.DateNeeded;
                    break;
                case ACTION_TAKEN_DATE:
                    CalendarDate = CurrentData.GuestActionDate;
                    break;
                case FOLLOW_UP_DATE:
                    CalendarDate = CurrentData.FollowupDate;
                    break;
                case NEXTAPPT_DATE:
                    CalendarDate = CurrentData.AppointmentDate;
                    break;
            }
            // An empty or null stored date opens the picker on today. A stored MM/dd/yyyy date is
            // read month first; any other stored date with the device culture.
            CalendarDate = (CalendarDate ?? "") == "" ? string.Format(CultureInfo.InvariantCulture, "{0:MM/dd/yyyy}", DateTime.Now) : CalendarDate;
            // DatePickerDialog counts months from 0 while DateTime counts from 1, hence the minus
            // one; a stored March date gives month 3, passed as 2.
            DatePickerDialog dpd = new DatePickerDialog(this, OnDateSet,
                GuestCardsCommon.ParseStoredDate(CalendarDate).Year,
                GuestCardsCommon.ParseStoredDate(CalendarDate).Month - 1,
                GuestCardsCommon.ParseStoredDate(CalendarDate).Day);
            // The lambda captures the dialog id so OnDateDialogDone knows which field to fill; the
            // picked date is read from the dialog's DatePicker, since OnDateSet does nothing.
            dpd.SetButton("Done", (sender, e) => OnDateDialogDone(sender, id));
            // Cancel goes through OnDateDialogCancel.
            dpd.SetButton2("Cancel", OnDateDialogCancel);
            return dpd;
        }
        /// <summary>
        /// Opens a time picker for the next appointment, starting at the hour and minute already
        /// stored in AppointmentDate. The date must be set first; otherwise a message is shown and
        /// no picker opens.
        /// </summary>
        void NextApptTimeClicked(object sender, EventArgs e)
        {
            if ((CurrentData.AppointmentDate ?? "") == "")
            {
                CommonFunctions.ShowMessage("Specify the next appointment date first.", this, false);
                return;
            }
            // A new picker each time; it is kept in tp so OnTimeDialogDone and OnDateDialogDone
            // can read its values.
            tp = new TimePicker(this);
            // AppointmentDate is parsed with the current culture, which matches the "f" text this
            // class writes into it.
            CommonFunctions.QTTimePickerDialog(tp, DateTime.Parse(CurrentData.AppointmentDate).Hour, DateTime.Parse(CurrentData.AppointmentDate).Minute, this, "Specify Next Appointment Time")
            .SetNegativeButton("Cancel", OnTimeDialogCancel)
            .SetPositiveButton("Done", OnTimeDialogDone)
            .Show();
        }
        void OnTimeSet(object sender, TimePickerDialog.TimeSetEventArgs e)
        {
        }
        /// <summary>
        /// Keeps the date part of the stored appointment and replaces its time of day with the
        /// picker's hour and minute, seconds set to 0. For example, a 09:30 appointment with 14:05
        /// picked becomes the same day at 14:05.
        /// </summary>
        void OnTimeDialogDone(object objsender, DialogClickEventArgs args)
        {
            tempNextApptTime = DateTime.Parse(CurrentData.AppointmentDate);
            // CurrentHour and CurrentMinute are Java Integer objects, cast to int for the
            // TimeSpan.
            TimeSpan s = new TimeSpan((Int32)tp.CurrentHour, (Int32)tp.CurrentMinute, 0);
            tempNextApptTime = tempNextApptTime.Date + s;
            // "f" stores full date with short time, so only hours and minutes survive in the text.
            CurrentData.AppointmentDate = tempNextApptTime.ToString("f");
            UpdateNextApptTime();
        }
        void OnTimeDialogCancel(object objsender, DialogClickEventArgs args)
        {
            ((AlertDialog)objsender).Cancel();
            // RemoveDialog drops the managed dialog kept for that id, so a later ShowDialog with
            // it rebuilds it through OnCreateDialog.
            RemoveDialog(FOLLOW_UP_DATE);
        }
        /// <summary>
        /// Shows the appointment's time as 12-hour text, for example 14:05 as "02:05 PM" with an
        /// English AM/PM designator. AppointmentDate must be non-empty; both callers check this
        /// first.
        /// </summary>
        void UpdateNextApptTime()
        {
            CommonFunctions.SetFieldValue(this, Resource.Id.lblnextappttime, DateTime.Parse(CurrentData.AppointmentDate).ToString("hh:mm tt"), "textview");
        }
        void OnDateSet(object sender, DatePickerDialog.DateSetEventArgs e)
        {

        }
        /// <summary>
        /// Copies the picker's date into the CurrentData field for the dialog id, then refreshes
        /// its label. Three fields get MM/dd/yyyy text; the appointment keeps a time of day and is
        /// stored in "f" text.
        /// </summary>
        void OnDateDialogDone(object objsender, int dialogId)
        {
            // The sender is the DatePickerDialog whose Done button was pressed.
            DatePickerDialog sender = ((DatePickerDialog)objsender);
            switch (dialogId)
            {
                case DATE_NEEDED:
                    // Dates other than the appointment are stored as MM/dd/yyyy with no time part.
                    // The format and its separator are fixed here so the stored text does not
                    // depend on the device culture.
                    CurrentData.DateNeeded = string.Format(CultureInfo.InvariantCulture, "{0:MM/dd/yyyy}", sender.DatePicker.DateTime);
                    break;
                case ACTION_TAKEN_DATE:
                    CurrentData.GuestActionDate = string.Format(CultureInfo.InvariantCulture, "{0:MM/dd/yyyy}", sender.DatePicker.DateTime);
                    break;
                case FOLLOW_UP_DATE:
                    CurrentData.FollowupDate = string.Format(CultureInfo.InvariantCulture, "{0:MM/dd/yyyy}", sender.DatePicker.DateTime);
                    break;
                case NEXTAPPT_DATE:
                    // An appointment that already exists keeps its time of day on the newly picked
                    // day.
                    if ((CurrentData.AppointmentDate ?? "") != "")
                    {
                        tempNextApptTime = DateTime.Parse(CurrentData.AppointmentDate);
                        // Once a time picker has been opened, its current hour and minute are used
                        // instead of those of the stored appointment.
                        if (tp != null)
                        {
                            TimeSpan s = new TimeSpan((Int32)tp.CurrentHour, (Int32)tp.CurrentMinute, 0);
                            CurrentData.AppointmentDate = (sender.DatePicker.DateTime + s).ToString("f");
                        }
                        else
                        {
                            // Without a time picker, the stored appointment's time is kept; for
                            // example 14:05 moved to another day stays 14:05.
                            TimeSpan s = new TimeSpan(tempNextApptTime.Hour, tempNextApptTime.Minute, 0);
                            CurrentData.AppointmentDate = (sender.DatePicker.DateTime + s).ToString("f");
                        }
                    }
                    else
                    {
                        // A first appointment date starts at midnight of the picked day, the time
                        // portion of the picker's DateTime.
                        CurrentData.AppointmentDate = sender.DatePicker.DateTime.ToString("f");
                    }
                    break;
            }
            // The label is refreshed for the same id the stored value was written to.
            UpdateDate(dialogId);
        }
        void OnDateDialogCancel(object objsender, DialogClickEventArgs args)
        {
            ((AlertDialog)objsender).Cancel();
            // Dropping the cached Date Needed dialog makes the next one start from the stored
            // value again.
            RemoveDialog(DATE_NEEDED);
        }
        /// <summary>
        /// Shows a stored date as the culture's long date ("D") in the label for the given id. The
        /// three MM/dd/yyyy fields go through ParseStoredDate; the appointment, stored in "f" text,
        /// is read with DateTime.Parse. Unknown ids change nothing.
        /// </summary>
        void UpdateDate(int dialogId)
        {
            switch (dialogId)
            {
                case DATE_NEEDED:
                    CommonFunctions.SetFieldValue(this, Resource.Id.txtDateNeeded, GuestCardsCommon.ParseStoredDate(CurrentData.DateNeeded).ToString("D"), "textview");
                    break;
                case ACTION_TAKEN_DATE:
                    CommonFunctions.SetFieldValue(this, Resource.Id.lblguestactiondt, GuestCardsCommon.ParseStoredDate(CurrentData.GuestActionDate).ToString("D"), "textview");
                    break;
                case FOLLOW_UP_DATE:
                    CommonFunctions.SetFieldValue(this, Resource.Id.txtFollowUpDate, GuestCardsCommon.ParseStoredDate(CurrentData.FollowupDate).ToString("D"), "textview");
                    break;
                case NEXTAPPT_DATE:
                    CommonFunctions.SetFieldValue(this, Resource.Id.lblnextapptdate, DateTime.Parse(CurrentData.AppointmentDate).ToString("D"), "textview");
                    break;
            }
        }
        /// <summary>
        /// Save button handler: nothing is sent unless validation passes.
        /// </summary>
        private void SaveGuestCard(object sender, EventArgs e)
        {
            if (ValidateData())
            {
                AsyncSaveGuestCard("Guest Card");
            }
        }
        /// <summary>
        /// ValidateGuestCardData returns "" when the card is valid and otherwise the text to show,
        /// which blocks the save.
        /// </summary>
        private bool ValidateData()
        {
            string validatestring = "";
            validatestring = GCC.ValidateGuestCardData(PropertyPolicies, CurrentData, UnitResourceName, PID);
            if (validatestring != "")
            {
                CommonFunctions.ShowMessage(validatestring, this, false);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Shows a blocking spinner and saves over the transport UseMingle picks. On success the
        /// response handler has already dismissed the spinner and left the screen; on false
        /// resetscreen dismisses it and shows sMessage if set. An invalid session returns false
        /// with sMessage empty, so only the spinner is dismissed there.
        /// </summary>
        public async void AsyncSaveGuestCard(string waitmessage)
        {
            // A new ProgressDialog per save; resetscreen dismisses whichever one pb holds last.
            pb = new ProgressDialog(this);
            pb.Indeterminate = true;
            pb.SetProgressStyle(ProgressDialogStyle.Spinner);
            pb.SetTitle("Saving " + waitmessage + " Data.");
            pb.SetMessage("Please wait...");
            pb.SetCanceledOnTouchOutside(false);
            // Neither back nor outside touches can cancel the spinner, so the form cannot be
            // changed while the save runs.
            pb.SetCancelable(false);
            pb.Show();
            // A message left from an earlier failed save or load is not shown again.
            sMessage = "";
            if (CommonFunctions.UseMingle(this))
            {
                bool SaveResult = await SaveGCIONAPI();
                if (!SaveResult)
                {
                    resetscreen();
                };
            }
            else
            {
                bool SaveResult = await SaveGC();
                if (!SaveResult)
                {
                    resetscreen();
                };
            }
        }
        /// <summary>
        /// Ends a save: dismisses the spinner, shows the failure text if any, and with goback true
        /// leaves through GoBackToGuestCardsList. Only the success path in the response handlers
        /// passes true.
        /// </summary>
        public void resetscreen(bool goback = false)
        {
            if (pb != null)
            {
                pb.Dismiss();
            }
            // sMessage is cleared when a save starts, so only this save's failure is shown here.
            if (sMessage != "")
            {
                CommonFunctions.ShowMessage(sMessage, this, false);
            }
            if (goback)
            {
                GoBackToGuestCardsList();
            }
        }
        /// <summary>
        /// Saves over HttpWebRequest: serializes CurrentData, posts it with AddEdit=add or
        /// AddEdit=edit by mode, and hands the response to ProcessResponse. It returns true only
        /// when ProcessResponse reports a save success; failures put their text in sMessage for the
        /// caller's resetscreen.
        /// </summary>
        public async Task<bool> SaveGC()
        {
            try
            {
                // The Qualified switch has no change handler, so its state is copied into the card
                // only here.
                CurrentData.Qualified = ((Android.Widget.Switch)FindViewById(Resource.Id.swQualified)).Checked;
                MemoryStream ms = new MemoryStream();
                var ser = new DataContractJsonSerializer(typeof(GuestC));
                ser.WriteObject(ms, CurrentData);
                ms.Position = 0; //So it will be read from the starting position in the memory stream; not from last position
                StreamReader sr = new StreamReader(ms);
                string jsonString = sr.ReadToEnd();
                HttpWebRequest request = null;
                // Only "A" and "E" build a request.
                switch (AddEditView)
                {
                    case "A":
                        request = XPlatCommon.PELDEVIOWebRequest("POST", "Guest", "AddEdit=add", "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(this));
                        break;
                    case "E":
                        request = XPlatCommon.PELDEVIOWebRequest("POST", "Guest", "AddEdit=edit", "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(this));
                        break;
                }

                // The JSON body is written and the writer closed before the response is awaited,
                // so the whole body has been sent.
                using (StreamWriter streamWrt = new StreamWriter(request.GetRequestStream()))
                {
                    streamWrt.Write(jsonString);
                    streamWrt.Close();
                }
                HttpWebResponse httpRes = (HttpWebResponse)await request.GetResponseAsync();
                if (CommonFunctions.SessionIsNotValid(httpRes))
                {
                    CommonFunctions.ShowMessage("Invalid session.", this, false).DismissEvent += (sender, e) =>
                    {
                        CommonFunctions.RedirectToLogin(this);
                    };
                    // After an invalid session sMessage is still "", so the caller's resetscreen
                    // only dismisses the spinner.
                    return false;
                }
                // The response is handled by ProcessResponse, which on a save success dismisses
                // the progress dialog and leaves the screen itself.
                return ProcessResponse(httpRes);
            }
            catch (Exception ex)
            {
                // The message is not shown here; the caller sees false and resetscreen shows it.
                bool gotologin = false;
                sMessage = CommonFunctions.GetErrorMessage(ex, ref gotologin);
                return false;
            }
        }
        /// <summary>
        /// Reads a save reply and passes it to ParseGuestCardSaveSuccess, which fills showmemos,
        /// memotypeneeded and GuestCardNo by ref. A reply that parser rejects ends in the catch
        /// with false; otherwise resetscreen(true) closes the spinner and leaves the screen before
        /// true is returned.
        /// </summary>
        public bool ProcessResponse(HttpWebResponse httpRes)
        {
            try
            {
                // The body is read in full before the response is closed.
                string responsedata = new StreamReader(httpRes.GetResponseStream()).ReadToEnd();
                httpRes.Close();
                GCC.ParseGuestCardSaveSuccess(ref showmemos, ref memotypeneeded, ref GuestCardNo, responsedata);
            }
            catch (Exception ex)
            {
                bool gotologin = false;
                // A reply that is not a save success keeps the card on screen. The caller sees
                // false and resetscreen shows this message.
                sMessage = CommonFunctions.GetErrorMessage(ex, ref gotologin);
                return false;
            }
            resetscreen(true);
            return true;
        }
        /// <summary>
        /// Saves through XPlatCommon.PostAuthorizedData with the same JSON as SaveGC, choosing the
        /// AddEdit query by mode. A null reply returns false with sMessage empty; other replies go
        /// to ProcessResponseIONAPI.
        /// </summary>
        public async Task<bool> SaveGCIONAPI()
        {
            try
            {
                // As in SaveGC, the switch state is read into the card only at save time.
                CurrentData.Qualified = ((Android.Widget.Switch)FindViewById(Resource.Id.swQualified)).Checked;
                MemoryStream ms = new MemoryStream();
                var ser = new DataContractJsonSerializer(typeof(GuestC));
                ser.WriteObject(ms, CurrentData);
                ms.Position = 0; //So it will be read from the starting position in the memory stream; not from last position
                StreamReader sr = new StreamReader(ms);
                string jsonString = sr.ReadToEnd();
                string endpointurl = null;
                switch (AddEditView)
                {
                    case "A":
                        endpointurl = "/Guest?AddEdit=add";
                        break;
                    case "E":
                        endpointurl = "/Guest?AddEdit=edit";
                        break;
                }
                string responsemessage = await XPlatCommon.PostAuthorizedData(endpointurl, Dorveren.PropMgmt.QuickTask.Shared.XPlatCommon.HttpContentTypes.JSON, jsonString, "POST");
                // ToString on a string returns the same string.
                return responsemessage != null && ProcessResponseIONAPI(responsemessage.ToString());
            }
            catch (Exception ex)
            {
                bool gotologin = false;
                sMessage = CommonFunctions.GetErrorMessage(ex, ref gotologin);
                return false;
            }
        }
        /// <summary>
        /// Same as ProcessResponse but for a reply that is already a string.
        /// </summary>
        public bool ProcessResponseIONAPI(string httpRes)
        {
            try
            {
                GCC.ParseGuestCardSaveSuccess(ref showmemos, ref memotypeneeded, ref GuestCardNo, httpRes);
            }
            catch (Exception ex)
            {
                bool gotologin = false;
                // A reply that is not a save success keeps the card on screen. The caller sees
                // false and resetscreen shows this message.
                sMessage = CommonFunctions.GetErrorMessage(ex, ref gotologin);
                return false;
            }
            resetscreen(true);
            return true;
        }
        /// <summary>
        /// Leaves the screen after a successful save. When the save reply asked for memos, the
        /// memos screen opens and this activity finishes; otherwise the guest card list opens for
        /// the same property and unit word.
        /// </summary>
        private void GoBackToGuestCardsList()
        {
            if (showmemos)
            {
                ShowGuestMemos();
            }
            else
            {
                Intent GuestCardsListScreen = new Intent(this, typeof(GuestCardsList));
                GuestCardsListScreen.PutExtra("propertyid", PID);
                GuestCardsListScreen.PutExtra("policyunitname", UnitResourceName);
                // ClearTop removes this form from the task if the list screen is already running
                // below it.
                GuestCardsListScreen.AddFlags(ActivityFlags.ClearTop);
                this.StartActivity(GuestCardsListScreen);
            }
        }
        /// <summary>
        /// Opens the shared lookup dialog for one field. The code, property id, caller name and the
        /// field's current id and value are put as extras on this activity's own Intent, where each
        /// later lookup overwrites them. Null values are sent as "".
        /// </summary>
        private void ShowLookUp(string lookup)
        {
            string incomingid = "";
            string incomingvalue = "";

            // Remembered so OnLookupItemSelected knows which field the answer belongs to.
            lookupcode = lookup;
            Intent.PutExtra("LookupCode", lookupcode);
            Intent.PutExtra("propertyid", CurrentData.PropertyId);
            Intent.PutExtra("CallerScreen", "GuestCardActivity");
            switch (lookupcode)
            {
                case "preferredcontact":
                    {
                        // Each of these expressions gives the stored value, or "" when it is null
                        // or empty.
                        incomingid = ((CurrentData.Address.PreferredContact ?? "") == "" ? "" : CurrentData.Address.PreferredContact);
                        incomingvalue = ((CurrentData.Address.PreferredContactValue ?? "") == "" ? "" : CurrentData.Address.PreferredContactValue);
                    }
                    break;
                case "guestunittype":
                    {
                        // Unit type sends "type|subtype" as the id, for example type "A" and
                        // subtype "B" give "A|B", and "|" when both are empty.
                        incomingid = ((CurrentData.UnitType ?? "") == "" ? "" : CurrentData.UnitType);
                        incomingid = incomingid + '|' + ((CurrentData.UnitSubType ?? "") == "" ? "" : CurrentData.UnitSubType);
                        incomingvalue = ((CurrentData.UnitType ?? "") == "" ? "" : CurrentData.UnitType);
                    }
                    break;
                case "guestactiontaken":
                    {
                        incomingid = ((CurrentData.GuestActionCode ?? "") == "" ? "" : CurrentData.GuestActionCode);
                        incomingvalue = ((CurrentData.GuestActionValue ?? "") == "" ? "" : CurrentData.GuestActionValue);
                    }
                    break;
                case "community":
                    {
                        incomingid = ((CurrentData.CommunityCode ?? "") == "" ? "" : CurrentData.CommunityCode);
                        incomingvalue = ((CurrentData.CommunityValue ?? "") == "" ? "" : CurrentData.CommunityValue);
                    }
                    break;
                case "pricerange":
                    {
                        incomingid = ((CurrentData.RangeCode ?? "") == "" ? "" : CurrentData.RangeCode);
                        incomingvalue = ((CurrentData.RangeValue ?? "") == "" ? "" : CurrentData.RangeValue);
                    }
                    break;
                case "guestmktgsourcecode":
                    {
                        incomingid = ((CurrentData.MarketingSourceCode ?? "") == "" ? "" : CurrentData.MarketingSourceCode);
                        incomingvalue = ((CurrentData.MarketingSource ?? "") == "" ? "" : CurrentData.MarketingSource);
                    }
                    break;
                case "movingreason":
                    {
                        incomingid = ((CurrentData.MovingCode ?? "") == "" ? "" : CurrentData.MovingCode);
                        incomingvalue = ((CurrentData.MovingValue ?? "") == "" ? "" : CurrentData.MovingValue);
                    }
                    break;
                case "class":
                    {
                        // Class has a single stored value, sent as both id and value.
                        incomingid = ((CurrentData.ClassStanding ?? "") == "" ? "" : CurrentData.ClassStanding);
                        incomingvalue = ((CurrentData.ClassStanding ?? "") == "" ? "" : CurrentData.ClassStanding);
                    }
                    break;
            }
            Intent.PutExtra("incomingid", incomingid);
            Intent.PutExtra("incomingvalue", incomingvalue);
            // The same fragment instance is shown each time, under the tag "dialog".
            fm = FragmentManager;
            lfm.Show(fm, "dialog");
        }
        /// <summary>
        /// Callback from the lookup fragment. The lookupcode left by ShowLookUp picks which
        /// CurrentData fields receive the Id and Value and which label shows the result, then the
        /// fragment is dismissed whatever the code.
        /// </summary>
        public void OnLookupItemSelected(string Id, string Value)
        {
            switch (lookupcode)
            {
                case "preferredcontact":
                    CurrentData.Address.PreferredContact = Id;
                    CurrentData.Address.PreferredContactValue = Value;
                    CommonFunctions.SetFieldValue(this, Resource.Id.lblpreferredcontact, Value, "textview");
                    break;
                case "pricerange":
                    CurrentData.RangeCode = Id;
                    CurrentData.RangeValue = Value;
                    CommonFunctions.SetFieldValue(this, Resource.Id.lblpricerange, Value, "textview");
                    break;
                case "movingreason":
                    CurrentData.MovingCode = Id;
                    CurrentData.MovingValue = Value;
                    CommonFunctions.SetFieldValue(this, Resource.Id.txtmovingreason, Value, "textview");
                    break;
                case "community":
                    CurrentData.CommunityCode = Id;
                    CurrentData.CommunityValue = Value;
                    CommonFunctions.SetFieldValue(this, Resource.Id.lblcurrentcommunity, Value, "textview");
                    break;
                case "class":
                    // Class keeps the picked Value only; the Id is not stored.
                    CurrentData.ClassStanding = Value;
                    CommonFunctions.SetFieldValue(this, Resource.Id.lblclass, Value, "textview");
                    break;
                case "guestactiontaken":
                    CurrentData.GuestActionCode = Id;
                    CurrentData.GuestActionValue = Value;
                    CommonFunctions.SetFieldValue(this, Resource.Id.txtguestactiontaken, Value, "textview");
                    break;
                // Expects an Id of the form "type|subtype", the shape ShowLookUp sends: "A|B"
                // gives type "A" and subtype "B", and any parts after the second are ignored. The
                // whole Id is also kept in TypeSubType.
                case "guestunittype":
                    CurrentData.TypeSubType = Id;
                    char[] PipeDelimiter = new char[] { '|' };
                    string[] subStrings = Id.Split(PipeDelimiter);
                    CurrentData.UnitType = subStrings[0];
                    CurrentData.UnitSubType = subStrings[1];
                    CommonFunctions.SetFieldValue(this, Resource.Id.lblguestptype, CurrentData.UnitType, "textview");
                    CommonFunctions.SetFieldValue(this, Resource.Id.lblguestpsubtype, CurrentData.UnitSubType, "textview");
                    break;
                case "guestmktgsourcecode":
                    CurrentData.MarketingSourceCode = Id;
                    CurrentData.MarketingSource = Value;
                    CommonFunctions.SetFieldValue(this, Resource.Id.lblmktgsource, Value, "textview");
                    break;
            }
            // Dismissed for every code, including ones not matched above.
            lfm.Dismiss();
        }
        /// <summary>
        /// Builds the long-press menu for a registered list, choosing a separate menu resource for
        /// contacts, comments and roommates by the view's id.
        /// </summary>
        public override void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
        {
            base.OnCreateContextMenu(menu, v, menuInfo);
            MenuInflater inflater = new MenuInflater(this);
            switch (v.Id)
            {
                case Resource.Id.lvContacts:
                    inflater.Inflate(Resource.Menu.menu_main_guestCommentsContactsRoommates_Delete_Only, menu);
                    break;
                case Resource.Id.lvComments:
                    inflater.Inflate(Resource.Menu.menu_main_guestcomments_delete, menu);
                    break;
                case Resource.Id.lvRoommates:
                    inflater.Inflate(Resource.Menu.menu_main_guestcommentscontactsroommates, menu);
                    break;
            }
        }
        /// <summary>
        /// Handles the delete items of the long-press menus. The menu info gives the row position
        /// in the ListView that was pressed.
        /// </summary>
        public override bool OnContextItemSelected(IMenuItem item)
        {
            AdapterView.AdapterContextMenuInfo nInfo = (AdapterView.AdapterContextMenuInfo)item.MenuInfo;
            switch (item.ItemId)
            {
                case Resource.Id.deleteContact:
                    // Only contacts added on this screen can be removed: AddNewContact marks new
                    // ones with mode "i"; anything loaded with the card shows a message instead.
                    if ((CurrentData.Contacts[nInfo.Position].mode == "i") || (CurrentData.Contacts[nInfo.Position].mode == "add"))
                    {
                        CurrentData.Contacts.RemoveAt(nInfo.Position);
                        CreateListViewAdapter("contacts");
                    }
                    else
                    {
                        CommonFunctions.ShowMessage("Previous contacts cannot be deleted.", this, false);
                    }

                    return true;
                case Resource.Id.deleteComment:
                    // Comments are removed without checking their mode.
                    CurrentData.Comments.RemoveAt(nInfo.Position);
                    CreateListViewAdapter("comments");
                    return true;
                case Resource.Id.deleteRoommate:
                    // The list position is shifted by one because entry 0 of Roommates is the
                    // inquirer.
                    CurrentData.Roommates.RemoveAt(nInfo.Position + 1);
                    CreateListViewAdapter("roommates");
                    return true;
                default:
                    // Items this class does not handle go to the base activity.
                    return base.OnContextItemSelected(item);
            }
        }

        /// <summary>
        /// Adds the "Show Memos" item only for an existing card; returning false in add mode means
        /// no options menu is shown.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            if (AddEditView != "A")
            {
                base.OnCreateOptionsMenu(menu);
                menu.FindItem(Resource.Id.action_settings).SetVisible(true);//Always show the menu
                mnuMORE = menu.FindItem(Resource.Id.action_settings).SetIcon(Resource.Drawable.bars);
                mnuMORE.SetTitle("Show Memos");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Popup menu listener; every click goes to OnPopUpItemSelected.
        /// </summary>
        public bool OnMenuItemClick(IMenuItem item)
        {
            return OnPopUpItemSelected(item);
        }

        /// <summary>
        /// Opens the memos screen for the nav_memos item; every item is reported as handled.
        /// </summary>
        public bool OnPopUpItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.nav_memos)
            {
                ShowGuestMemos();
                return true;
            }
            return true;
        }
        /// <summary>
        /// Opens the memos screen for this card, passing the card number, the inquirer's first and
        /// last name and memotypeneeded as a serialized Guestcards object. It reads Roommates[0],
        /// so the inquirer must exist.
        /// </summary>
        private void ShowGuestMemos()
        {
            Guestcards gc = new Guestcards();
            gc.GuestCardNo = GuestCardNo;
            gc.GuestFirstName = CurrentData.Roommates[0].OccuFirstName;
            gc.GuestLastName = CurrentData.Roommates[0].OccuLastName;
            gc.MemoTypeNeeded = memotypeneeded;
            Intent GuestMemos = new Intent(this, typeof(GuestMemosActivity));
            GuestMemos.PutExtra("propertyid", PID);
            GuestMemos.PutExtra("guestcardno", GuestCardNo);
            // showmemos is passed as "y" or "n" text.
            GuestMemos.PutExtra("showmemos", showmemos ? "y" : "n");
            MemoryStream ms3 = new MemoryStream();
            var ser3 = new DataContractJsonSerializer(typeof(Guestcards));
            ser3.WriteObject(ms3, gc);
            ms3.Position = 0; //So it will be read from the starting position in the memory stream not from last position
            StreamReader sr3 = new StreamReader(ms3);
            string jsonString3 = sr3.ReadToEnd();
            GuestMemos.PutExtra("guestcardobject", jsonString3);
            GuestMemos.AddFlags(ActivityFlags.ClearTop);
            this.StartActivity(GuestMemos);
            // After a save that asked for memos this form is finished, so back does not return to
            // it; opened from the menu, the form stays on the back stack.
            if (showmemos)
            {
                Finish();
            }
        }
        /// <summary>
        /// Handler for the base activity's right-hand action item. It finds the anchor view and
        /// builds the popup menu only on first use, then shows the same popup each time.
        /// </summary>
        public override void QTRightItemClicked()
        {
            if (menuanchor == null)
            {
                menuanchor = FindViewById(Resource.Id.action_settings);
            }
            // The popup is inflated from popup_main_changedate, and this activity receives its
            // clicks through OnMenuItemClick.
            if (ActionsOnActivityMenu == null)
            {
                ActionsOnActivityMenu = new Android.Widget.PopupMenu(this, menuanchor);
                ActionsOnActivityMenu.Inflate(Resource.Menu.popup_main_changedate);
                ActionsOnActivityMenu.SetOnMenuItemClickListener(this);
            }
            ActionsOnActivityMenu.Show();
        }

    }
}

/*
 * Lists the guest cards of one property, reloads them on every OnStart and lets the user filter
 * them by last name through a SearchView in the action bar. One of two loaders is chosen by
 * CommonFunctions.UseMingle: an authorized-data call or a direct web request. Both parse the
 * response with GuestCardsCommon and store the result in GuestCards and CachedGuestCards.
 * GuestCards is the list the current adapter shows, and HandleItemClick indexes it by row
 * position, so each new adapter is built from GuestCards. Tapping a row opens GuestCardActivity in
 * edit mode, and the add item opens it in add mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using Dorveren.PropMgmt.QuickTask.Model;
using Dorveren.PropMgmt.QuickTask.Shared;
using Newtonsoft.Json;

namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
    [Activity(Label = "")]
    public class GuestCardsList : QuickTaskBaseActivity, SearchView.IOnQueryTextListener
    {
        /// <summary>
        /// The rows currently shown; replaced by the filtered list on each query change.
        /// </summary>
        List<Guestcards> GuestCards = new List<Guestcards>();
        /// <summary>
        /// The full list from the last successful load, which every filter starts from; it stays
        /// null until the first load finishes.
        /// </summary>
        private List<Guestcards> CachedGuestCards;
        /// <summary>
        /// Replaced by the "policyunitname" extra in OnCreate and passed on to GuestCardActivity.
        /// </summary>
        public string UnitResourceName = "Unit";
        string PropertyId;
        LinearLayout llBusyView;
        ListView guestcardslistview;
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            this.PropertyId = this.Intent.GetStringExtra("propertyid");
            this.UnitResourceName = this.Intent.GetStringExtra("policyunitname");
            this.SetContentView(Resource.Layout.guestcardslist);

            this.ActionBar.SetIcon(Android.Resource.Color.Transparent);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);

            // The search item gets a SearchView whose text changes go to this activity's
            // OnQueryTextChange.
            menu.FindItem(Resource.Id.action_guestcardssearch).SetVisible(true);
            SearchManager searchManager = (SearchManager)GetSystemService(SearchService);
            SearchView searchView = (SearchView)menu.FindItem(Resource.Id.action_guestcardssearch).ActionView;
            searchView.SetSearchableInfo(searchManager.GetSearchableInfo(ComponentName));

            searchView.SubmitButtonEnabled = true;
            searchView.SetOnQueryTextListener(this);
            searchView.SetQueryHint("Type Last Name");

            //--add new guest card
            menu.FindItem(Resource.Id.action_logout).SetVisible(true);
            // The logout menu item is repurposed here with a plus icon and the title "Add".
            menu.FindItem(Resource.Id.action_logout).SetIcon(Resource.Drawable.plus_new).SetTitle("Add");
            
            return true;
        }

        /// <summary>
        /// Opens GuestCardActivity in add mode ("A") without a card number.
        /// </summary>
        public override void QTRightItemClicked()
        {
            ShowGuestCardActivity();
        }

        private void ShowGuestCardActivity()
        {
            Intent guestcardInt = new Intent(this, typeof(GuestCardActivity));
            guestcardInt.PutExtra("propertyid", this.PropertyId);
            guestcardInt.PutExtra("policyunitname", this.UnitResourceName);
            guestcardInt.PutExtra("AddEditView", "A");
            guestcardInt.AddFlags(ActivityFlags.ClearTop);
            this.StartActivity(guestcardInt);
        }

        public bool OnQueryTextChange(string newText)
        {
            // Text typed before the list has loaded filters nothing: there is no list yet.
            if (CachedGuestCards == null)
            {
                return true;
            }
            // The query is lowercased once, and each last name is lowercased below, so matching
            // ignores case on both sides: "smi" matches "Smith".
            newText = newText.ToLower();
            if (TextUtils.IsEmpty(newText))
            {
                //--for empty searchtext
                this.guestcardslistview.ClearTextFilter();
                // Empty text restores the whole cached list.
                GuestCards = CachedGuestCards;
            }
            else
            {
                // The ListView's own text filter is set as well, but the rows shown come from
                // FindAll on the cache.
                this.guestcardslistview.SetFilterText(newText);

                GuestCards = CachedGuestCards.FindAll(x => x.GuestLastName.ToLower().Contains(newText));
            }
            // The new adapter is built from GuestCards, which has just been set, so item clicks
            // index the same list the adapter shows.
            this.guestcardslistview.Adapter = null;
            this.guestcardslistview.Adapter = new GuestCardListAdapter(this, GuestCards);

            return true;
        }

        /// <summary>
        /// Returning false leaves a submit to the SearchView's default handling; filtering happens
        /// only as the text changes.
        /// </summary>
        public bool OnQueryTextSubmit(string query)
        {
            return false;
        }

        protected override void OnStart()
        {
            base.OnStart();
            this.llBusyView = null;

            // The busy view is shown and the list reloaded each time the screen starts, so
            // returning from GuestCardActivity refreshes the list.
            this.llBusyView = FindViewById(Resource.Id.loadingguestcardslist) as LinearLayout;
            this.llBusyView.Visibility = ViewStates.Visible;

            CommonFunctions.CustomizeActionBar(this, "Guest Cards", false);
            this.CreateListViewAdapter();
        }

        private async void CreateListViewAdapter()
        {
            try
            {
                List<Guestcards> guestCards;
                // Either loader returns the parsed list, or null after showing its own message.
                if (CommonFunctions.UseMingle(this))
                {
                    guestCards = await this.GetGuestCardsListIONAPI();
                }
                else
                {
                    guestCards = await this.GetGuestCardsList();
                }

                // A null result means the loader already reported the error, and GuestCards keeps
                // the cards still shown, so a tap on one of their rows finds it. The busy view is
                // only hidden on success or on an exception here.
                if (guestCards != null)
                {
                    GuestCards = guestCards;
                    // The ListView is looked up only after a successful load. OnQueryTextChange
                    // uses this field too, and it relies on CachedGuestCards being null until
                    // then.
                    this.guestcardslistview = FindViewById(Resource.Id.guestcardslist) as ListView;

                    this.guestcardslistview.Adapter = new GuestCardListAdapter(this, GuestCards);

                    // Removing the handler before adding it keeps exactly one handler attached,
                    // although this code runs on every OnStart.
                    this.guestcardslistview.ItemClick -= HandleItemClick;
                    this.guestcardslistview.ItemClick += HandleItemClick;

                    //--loading indicator hidden
                    this.llBusyView.Visibility = ViewStates.Gone;
                }
            }
            catch (Exception ex)
            {
                this.llBusyView.Visibility = ViewStates.Gone;
                System.Console.WriteLine(ex.Message);
            }
        }

        private void HandleItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // The card number is sent as a string with edit mode "E", and both memo flags are set
            // to "N".
            int guestcardno = GuestCards[e.Position].GuestCardNo;

            Intent guestcardInt = new Intent(this, typeof(GuestCardActivity));
            guestcardInt.PutExtra("propertyid", this.PropertyId);
            guestcardInt.PutExtra("GuestCardNo", guestcardno.ToString());
            guestcardInt.PutExtra("policyunitname", this.UnitResourceName);
            guestcardInt.PutExtra("AddEditView", "E");
            guestcardInt.PutExtra("accessMemos", "N");
            guestcardInt.PutExtra("addmemos", "N");
            guestcardInt.AddFlags(ActivityFlags.ClearTop);
            this.StartActivity(guestcardInt);
        }

        /// <summary>
        /// Turns the text returned by the authorized-data call into the card list. The literal
        /// "unauthorized" is treated as an invalid session: a message is shown, dismissing it goes
        /// to login, and null is returned.
        /// </summary>
        private List<Guestcards> HandleResponseIONAPI(string responsemessage)
        {
            try
            {
                if (responsemessage == "unauthorized")
                {
                    CommonFunctions.ShowMessage("Invalid session.", this, false).DismissEvent += (sender, e) =>
                    {
                        CommonFunctions.RedirectToLogin(this);
                    };
                    return null;
                }

                // The current list is emptied and then handed to the parser together with the
                // response.
                if (GuestCards.Count > 0)
                {
                    GuestCards.RemoveAll(i => true);
                }
                GuestCards = new GuestCardsCommon().GetGuestCardsList(responsemessage, GuestCards);

                // The parsed list becomes both the shown list and the cache that the search
                // filters from.
                CachedGuestCards = GuestCards;
                return GuestCards;

            }
            catch (Exception ex)
            {
                bool gotologin = false;
                if (this.llBusyView != null)
                {
                    this.llBusyView.Visibility = ViewStates.Gone;
                }

                CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(ex, ref gotologin), this, false).DismissEvent += (sender, e) =>
                {
                    if (gotologin)
                    {
                        CommonFunctions.RedirectToLogin(this);
                    }
                };
                return null;
            }
        }

        public async System.Threading.Tasks.Task<List<Guestcards>> GetGuestCardsList()
        {
            try
            {
                // A GET to Guest/GetGuestCards with the property id escaped as a query value, the
                // saved cookies and the configured base URL.
                HttpWebResponse response = (HttpWebResponse)await XPlatCommon.PELDEVIOWebRequest("GET", "Guest/GetGuestCards", "PropertyId=" + Uri.EscapeDataString(this.PropertyId), 
                    "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(this)).GetResponseAsync();
                // An invalid session shows a message that leads to login and returns null, leaving
                // the busy view as it is.
                if (CommonFunctions.SessionIsNotValid(response))
                {
                    CommonFunctions.ShowMessage("Invalid session.", this, false).DismissEvent += (sender, e) =>
                    {
                        CommonFunctions.RedirectToLogin(this);
                    };
                    return null;
                }

                string responsemessage = new System.IO.StreamReader(response.GetResponseStream()).ReadToEnd();
                // The response is closed once its body has been read, before parsing starts.
                response.Close();

                if (GuestCards.Count > 0)
                {
                    GuestCards.RemoveAll(i => true);
                }
                GuestCards = new GuestCardsCommon().GetGuestCardsList(responsemessage, GuestCards);

                CachedGuestCards = GuestCards;
                return GuestCards;

            }
            catch (Exception ex)
            {
                bool gotologin = false;
                if (this.llBusyView != null)
                {
                    this.llBusyView.Visibility = ViewStates.Gone;
                }

                CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(ex, ref gotologin), this, false).DismissEvent += (sender, e) =>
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
        /// Requests the same path through XPlatCommon.GetAuthorizedData. A null response returns
        /// null without a message here, and a non-null one is passed to HandleResponseIONAPI.
        /// </summary>
        public async System.Threading.Tasks.Task<List<Guestcards>> GetGuestCardsListIONAPI()
        {
            try
            {

                string responsemessage = await XPlatCommon.GetAuthorizedData("/Guest/GetGuestCards?PropertyId=" + Uri.EscapeDataString(this.PropertyId));
                if (responsemessage != null)
                {
                    return this.HandleResponseIONAPI(responsemessage);
                }
                else {return null;}
            }
            catch (Exception ex)
            {
                bool gotologin = false;
                if (this.llBusyView != null)
                {
                    this.llBusyView.Visibility = ViewStates.Gone;
                }

                CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(ex, ref gotologin), this, false).DismissEvent += (sender, e) =>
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
}

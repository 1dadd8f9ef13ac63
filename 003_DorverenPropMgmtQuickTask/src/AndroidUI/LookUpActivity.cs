/*
 * Shows a searchable lookup list in a fragment and returns the chosen item to the activity that
 * launched it. OnCreate reads the lookup code, caller screen and code key from the launching
 * intent. OnStart titles the action bar and wires the search box, whose text changes go to the
 * fragment through OnSearchChanged. A selection reported back by the fragment becomes the activity
 * result.
 */
using System;

using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Views.InputMethods;

namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
    [Activity(Label = "")]
    public class LookUpActivity : QuickTaskBaseActivity, LookUpFragment.OnLookupItemSelectedListener
    {

        /// <summary>
        /// The fragment in lookupdetail_fragment implements this, so the activity can push search
        /// text to it without knowing its concrete type.
        /// </summary>
        public interface OnSearchChanged
        {
            void UpdateLookupList(string searchvalue);
        }

        public string CallerScreen = "";
        public string LookupCode = "";
        public string CodeKey = "";
        public SearchView lookupSearchView;
        
        protected override void OnCreate(Bundle bundle)
        {
             base.OnCreate(bundle);
            // Create your application here
            SetContentView(Resource.Layout.LookupHomeLayout);

            // Keeps the soft keyboard hidden when the screen opens, although the search box is on
            // screen.
            this.Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);

            // GetStringExtra returns null for a missing extra, so these fields can end up null
            // despite their empty-string initializers.
            LookupCode = this.Intent.GetStringExtra("LookupCode");
            CallerScreen = this.Intent.GetStringExtra("CallerScreen");
            CodeKey = this.Intent.GetStringExtra("CodeKey");
            ActionBar.SetIcon(Android.Resource.Color.Transparent);
        }


        /// <summary>
        /// SetupScreen runs on every start; AfterTextChanged is unsubscribed first, so it stays
        /// subscribed once however often the activity returns to the foreground.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            SetupScreen();
        }


        void SetupScreen()
        {
            string sTitle = string.Empty;
            Dorveren.PropMgmt.QuickTask.Shared.Lookup oLookup = new Dorveren.PropMgmt.QuickTask.Shared.Lookup();
            sTitle = oLookup.LookupTitle(LookupCode, CodeKey);

            // With a lookup title of "Unit", the action bar reads "Select Unit".
            CommonFunctions.CustomizeActionBar(this, "Select " + sTitle, false);

            TextView txtSearch = FindViewById<EditText>(Resource.Id.srch);
            txtSearch.SetHint(Resource.String.lookup_SearchCriteria);
            txtSearch.SetHintTextColor(this.Resources.GetColor(Resource.Color.splash_screen_hyperlink));
            
            txtSearch.AfterTextChanged -= Srch_AfterTextChanged;
            txtSearch.AfterTextChanged += Srch_AfterTextChanged;
        }

        void Srch_AfterTextChanged(object sender, Android.Text.AfterTextChangedEventArgs e)
        {
            // This cast succeeds only if the fragment in lookupdetail_fragment implements
            // OnSearchChanged; each change passes the whole current text, not just the last edit.
            LookUpActivity.OnSearchChanged fragment = (LookUpActivity.OnSearchChanged)this.FragmentManager.FindFragmentById(Resource.Id.lookupdetail_fragment);
            fragment.UpdateLookupList(((TextView)sender).Text);
        }

        public void OnLookupItemSelected(string lookupid, string lookupvalue)
        {
            var returnIntent = new Intent();
            returnIntent.PutExtra("id", lookupid);
            returnIntent.PutExtra("value", lookupvalue);

            // Every listed code and the default branch do the same thing: return Ok with the "id"
            // and "value" extras and close, so the caller reads the same two keys whatever
            // LookupCode is.
            switch (LookupCode)
            {
                case "location":
                case "assignedto":
                case "unit":
                case "building":
                case "resident":
                case "guestunittype":
                case "priority":
                case "type":
                case "problem":
                case "item":
                case "invvendor":
                case "batch":
                    SetResult(Result.Ok, returnIntent);
                    Finish();
                    break;
                default:
                    SetResult(Result.Ok, returnIntent);
                    Finish();
                    break;
            }

        }
    }
}

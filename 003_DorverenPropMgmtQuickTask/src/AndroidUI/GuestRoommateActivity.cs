/*
 * Edits one roommate's name fields and hands the edited roommate back to the caller. OnCreate
 * reads a JSON GCRoommate, a row index and an add-or-edit flag from the Intent, then
 * InitializeScreen attaches change handlers that copy each text box into currRoommate as the user
 * types. In edit mode the boxes are filled from the object; otherwise a blank form is shown.
 * Saving checks the last name and, if one is present, returns the serialized roommate and the same
 * index with Result.Ok before finishing.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Json;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Util;
using Dorveren.PropMgmt.QuickTask.AndroidUI;
using Dorveren.PropMgmt.QuickTask.Shared;
using Dorveren.IPM.QuickTask.DataAccess;
using System.Text;
using Dorveren.PropMgmt.QuickTask.Model;


using Android.Content.Res;
using Android.Graphics;
using Java.Interop;
using Android.Support.V4.View;
using Android.Provider;

namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
    [Activity(Label = "")]
    public class GuestRoommateActivity : QuickTaskBaseActivity
    {
        /// <summary>
        /// Passed back unchanged in the result so the caller can tell which roommate was edited; it
        /// is -1 when the extra is absent.
        /// </summary>
        int CurrentRoommateIndex = -1;
        string AddEditView = "A";
        LinearLayout llBusyView;
        LinearLayout guestroommatescreen;
        GCRoommate currRoommate;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.GuestRoommate);
            
            CurrentRoommateIndex = Intent.GetIntExtra("currentroommateindex", -1);
            AddEditView = Intent.GetStringExtra("AddEditView");
            String jsonString = Intent.GetStringExtra("guestroommateobject");

            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(GCRoommate));
            MemoryStream ms1 = new MemoryStream(Encoding.UTF8.GetBytes(jsonString));
            currRoommate = (GCRoommate)serializer.ReadObject(ms1);
            
            // Any mode other than "i" becomes "e", so the roommate goes back with one of those two
            // values.
            if (currRoommate.mode != "i"){
                currRoommate.mode = "e";
            }

            InitializeScreen();
            ActionBar.SetIcon(Android.Resource.Color.Transparent);
        }

        private void InitializeScreen()
        {
            llBusyView = null;
            llBusyView = FindViewById(Resource.Id.loadingPanel1) as LinearLayout;
            guestroommatescreen = FindViewById<LinearLayout>(Resource.Id.guestroommatescreen);
            llBusyView.Visibility = ViewStates.Visible;
            // The handlers are attached before SetupScreen fills the boxes, so the filled values
            // pass through them back into currRoommate unchanged.
            SetupScreenControls();
            CommonFunctions.CustomizeActionBar(this, "Roommate", false);
            // Only the exact value "edit" loads existing values; any other value, including a
            // missing extra, is treated as a new roommate.
            if (AddEditView == "edit")
            {
                SetupScreen();
            }
            else{
                guestroommatescreen.Visibility = ViewStates.Visible;
                llBusyView.Visibility = ViewStates.Gone;
                CommonFunctions.CustomizeActionBar(this, "Roommate(*new*)", false);
            }
        }

        private void SetupScreen()
        {
            bool gotologin;
            try
            {
                CommonFunctions.SetFieldValue(this,Resource.Id.txtSalutation, currRoommate.OccuSalutaion, "edittext");
                CommonFunctions.SetFieldValue(this, Resource.Id.txtFirstName, currRoommate.OccuFirstName, "edittext");
                CommonFunctions.SetFieldValue(this, Resource.Id.txtMiddleName, currRoommate.OccuMiddleName, "edittext");
                CommonFunctions.SetFieldValue(this, Resource.Id.txtLastName, currRoommate.OccuLastName, "edittext");
                guestroommatescreen.Visibility = ViewStates.Visible;
                llBusyView.Visibility = ViewStates.Gone;
            }
            catch (Exception ex)
            {
                llBusyView.Visibility = ViewStates.Gone;

                gotologin = false;
                CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(ex, ref gotologin), this, false).DismissEvent += (sender, e) =>
                {
                    if (gotologin)
                    {
                        CommonFunctions.RedirectToLogin(this);
                    }
                };
            }
        }

        private void SetupScreenControls()
        {
            //always track changes

            FindViewById<EditText>(Resource.Id.txtSalutation).TextChanged += (object sender, global::Android.Text.TextChangedEventArgs e) =>
            {
                // Each handler writes the box's whole current text, so currRoommate keeps what is
                // on screen.
                currRoommate.OccuSalutaion = ((TextView)sender).Text;
            };

            FindViewById<EditText>(Resource.Id.txtFirstName).TextChanged += (object sender, global::Android.Text.TextChangedEventArgs e) =>
            {
                currRoommate.OccuFirstName = ((TextView)sender).Text;
            };

            FindViewById<EditText>(Resource.Id.txtMiddleName).TextChanged += (object sender, global::Android.Text.TextChangedEventArgs e) =>
            {
                currRoommate.OccuMiddleName = ((TextView)sender).Text;
            };

            FindViewById<EditText>(Resource.Id.txtLastName).TextChanged += (object sender, global::Android.Text.TextChangedEventArgs e) =>
            {
                currRoommate.OccuLastName = ((TextView)sender).Text;
            };

            FindViewById<Button>(Resource.Id.saverm).Click += saveRoommate;
        }

        void saveRoommate(object sender, EventArgs e){

            if (ValidateData()){
                // The Intent has no target; it only carries the result back to the activity that
                // started this one for a result.
                Intent returnIntent = new Intent();

                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(GCRoommate));
                MemoryStream ms1 = new MemoryStream();
                serializer.WriteObject(ms1, currRoommate);
                ms1.Position = 0;
                StreamReader sr = new StreamReader(ms1);
                String jsonString = sr.ReadToEnd();

                returnIntent.PutExtra("guestroommateobject", jsonString);
                returnIntent.PutExtra("currentroommateindex", CurrentRoommateIndex);

                // SetResult must come before Finish so that the caller receives Result.Ok together
                // with the JSON and the index.
                SetResult(Result.Ok, returnIntent);
                Finish();
            }
        }

        private bool ValidateData() {
            string errormess = "";

            // Last name is the only required field; a null or empty value shows a message and
            // keeps the screen open.
            if (currRoommate.OccuLastName == null || currRoommate.OccuLastName == "")
            { errormess = "Please specify the roommate last name."; }

            if (errormess != "")
            {
                CommonFunctions.ShowMessage(errormess, this, false);
                return false;
            }
            return true;        
        }
    }
    
}

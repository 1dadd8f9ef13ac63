/*
 * An Android screen that offers the inquire options and shows or hides the availability entry
 * according to GlobalDataStorage.InquireAvailability. OnCreate loads the layout, finds the busy
 * overlay and runs SetupScreen, which wires AvailabilityClick only when that flag is set. Tapping
 * availability opens PropertyList with a "CalledFrom" extra, but only when PeldevioWebAPIVersion
 * is at least 4. Errors during setup are shown in a message, which can send the user to login once
 * it is dismissed.
 */
using System;

using Android.App;
using Android.OS;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
    [Activity(Label = "")]
    public class InquireTypes : QuickTaskBaseActivity
    {
        LinearLayout llBusyView;
        /// <summary>
        /// The busy view must be looked up before SetupScreen runs, because SetupScreen sets its
        /// visibility straight away.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.InquireTypes);
            ActionBar.SetIcon(Android.Resource.Color.Transparent);
            llBusyView = null;
            llBusyView = this.FindViewById(Resource.Id.llBusy) as LinearLayout;
            SetupScreen();

        }
        protected override void OnStart()
        {
            base.OnStart();
            CommonFunctions.CustomizeActionBar(this, "Inquire", true);
        }

        private void SetupScreen()
        {
            bool gotologin;
            // The overlay is hidden again on both the success and the error path.
            llBusyView.Visibility = ViewStates.Visible;
            try
            {
				//Hiding Availability Module Views 
                if (GlobalDataStorage.InquireAvailability)
                {
                    FindViewById<ImageView>(Resource.Id.imgAvailability).SetBackgroundResource(Resource.Drawable.availabilityqt);
                    FindViewById<LinearLayout>(Resource.Id.llAvailabilityModule).Click += AvailabilityClick;
                }
                // When the flag is false, the availability row and its gap are removed and the
                // visitor row and its gap are shown.
                if (!GlobalDataStorage.InquireAvailability)
                {
                    FindViewById<LinearLayout>(Resource.Id.llAvailabilityModule).Visibility = ViewStates.Gone;
                    FindViewById(Resource.Id.tv_avail_gap).Visibility = ViewStates.Gone;
                }
                if (!GlobalDataStorage.InquireAvailability)
                {
                    FindViewById<LinearLayout>(Resource.Id.llVisitorModule).Visibility = ViewStates.Visible;
                    FindViewById(Resource.Id.tv_visitors_gap).Visibility = ViewStates.Visible;
                }
                llBusyView.Visibility = ViewStates.Gone;
            }
            catch (Exception ex)
            {
                llBusyView.Visibility = ViewStates.Gone;
                gotologin = false;
                // GetErrorMessage sets gotologin through ref, and the lambda reads it only when
                // the dialog closes, so any redirect to login waits for the user.
                CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(ex, ref gotologin), this, false).DismissEvent += (sender, e) =>
                {
                    if (gotologin)
                    {
                        CommonFunctions.RedirectToLogin(this, "");
                    }
                };
            }
        }
        void AvailabilityClick(object sender, EventArgs e)
        {
            
            Intent nextPage = new Intent(this, new PropertyList().Class);
            nextPage.PutExtra("CalledFrom", "availability");
            nextPage.AddFlags(ActivityFlags.ClearTop);
             // For example, a PeldevioWebAPIVersion of 3 shows the message and does not navigate.
             if (GlobalDataStorage.PeldevioWebAPIVersion >= 4)
                StartActivity(nextPage);
            else
                CommonFunctions.ShowMessage("Dorveren PELDEVIO application needs to be version 10.2.0 SU4 or higher.", this, false);
        }  
        protected override void OnResume()
        {
            base.OnResume(); 
        }
    }


}

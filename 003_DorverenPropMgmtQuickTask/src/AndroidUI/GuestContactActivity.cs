/*
 * Edits one guest contact passed in as JSON, along with the property's policy list, and sends the
 * contact back as JSON to the calling activity. OnCreate deserializes both, and InitializeScreen
 * wires the controls; for "edit", SetupScreen also fills the labels. Type, action taken and
 * leasing agent come from one shared LookUpFragment, whose choice arrives in OnLookupItemSelected.
 * Date and time come from a date picker and a time picker that both rewrite ContactDate, each
 * keeping the other's part. Policy results decide which fields ValidateData requires before
 * saveGuestContact sets Result.Ok and finishes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using Dorveren.PropMgmt.QuickTask.Model;
using Dorveren.PropMgmt.QuickTask.Shared;

namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
    [Activity(Label = "")]
    public partial class GuestContactActivity : QuickTaskBaseActivity, LookUpFragment.OnLookupItemSelectedListener
    {
        #region  //    Variable Declartions

        FragmentManager fm;
        /// <summary>
        /// One fragment instance serves every lookup: ShowLookUp shows it and OnLookupItemSelected
        /// dismisses it.
        /// </summary>
        LookUpFragment lfm = new LookUpFragment();
        /// <summary>
        /// Set by ShowLookUp to the lookup being shown, so that OnLookupItemSelected knows which
        /// field the returned Id and Value fill.
        /// </summary>
        string lookupcode = "";
        /// <summary>
        /// Property id from the Intent, passed on to each lookup.
        /// </summary>
        string PID = "";

        private LinearLayout llBusyView;
        private LinearLayout guestcontactscreen;
        int CurrentContactIndex = -1;
        string AddEditView = "A";
        const int TYPE_LOOKUP_REQUEST = 1;
        const int ACTIONTAKEN_LOOKUP_REQUEST = 2;
        const int AGENT_LOOKUP_REQUEST = 3;

        Dorveren.PropMgmt.QuickTask.Model.GCContact currContact;
        GuestCardsCommon GCC = new GuestCardsCommon();
        /// <summary>
        /// Deserialized in OnCreate; ApplyPolicy reads it to build the label prefixes and the
        /// required-field checks.
        /// </summary>
        public List<PropertyPolicies> PropertyPolicies;

        const int CONTACT_DATE = 0;
        /// <summary>
        /// Created each time the time dialog opens and kept afterwards. OnDateDialogDone and
        /// OnTimeDialogDone take the hour and minute from it whenever it exists.
        /// </summary>
        TimePicker tp;
        /// <summary>
        /// Scratch value for joining a date with an hour and minute.
        /// </summary>
        DateTime tempContactTime;

        #endregion

        protected override void OnCreate(Bundle bundle)
        {

            base.OnCreate(bundle);

            SetContentView(Resource.Layout.GuestContact);

            CurrentContactIndex = Intent.GetIntExtra("currentcontactindex", -1);
            AddEditView = Intent.GetStringExtra("AddEditView");
            PID = Intent.GetStringExtra("PID");
            string contact = Intent.GetStringExtra("guestcontactobject");
            string proppolicies = Intent.GetStringExtra("proppolicies");

            var DCS = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(Dorveren.PropMgmt.QuickTask.Model.GCContact));
            var mstream = new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(contact));
            // currContact is a fresh copy, so the caller sees changes only through the returned
            // extra.
            currContact = (Dorveren.PropMgmt.QuickTask.Model.GCContact)DCS.ReadObject(mstream);

            var DCSprop = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(List<Dorveren.PropMgmt.QuickTask.Model.PropertyPolicies>));
            var mstreamprop = new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(proppolicies));
            // Both JSON extras are needed: Encoding.GetBytes throws on null, so a missing one
            // stops OnCreate here.
            PropertyPolicies = (List<Dorveren.PropMgmt.QuickTask.Model.PropertyPolicies>)DCSprop.ReadObject(mstreamprop);

            // Any mode other than "i" becomes "e", so the returned contact carries one of the two.
            if (currContact.mode != "i") { currContact.mode = "e"; }

            InitializeScreen();

            ActionBar.SetIcon(Android.Resource.Color.Transparent);

        }

        private void InitializeScreen()
        {

            llBusyView = null;
            llBusyView = FindViewById<LinearLayout>(Resource.Id.llBusy);
            guestcontactscreen = FindViewById<LinearLayout>(Resource.Id.guestcontactscreen);

            llBusyView.Visibility = ViewStates.Visible;

            // The controls and the date and time labels are set up first from ContactDate; in edit
            // mode SetupScreen then fills the remaining labels. The busy view stays visible until
            // a branch reveals the form.
            SetupScreenControls();
            CommonFunctions.CustomizeActionBar(this, "Contact Details", false);
            if (AddEditView == "edit")
            {
                SetupScreen();
            }
            else
            {
                guestcontactscreen.Visibility = ViewStates.Visible;
                llBusyView.Visibility = ViewStates.Gone;
                CommonFunctions.CustomizeActionBar(this, "Contact Details(*new*)", false);
            }

        }

        void SetupScreen()
        {
            try
            {
                var contacttype = "";
                // A null ContactType throws here and lands in the catch, which hides the busy view
                // but leaves the form hidden. Codes are matched case-insensitively, and any other
                // code leaves the type label empty.
                switch (currContact.ContactType.ToLower())
                {
                    case "p":
                        contacttype = "Phoned";
                        break;
                    case "i":
                        contacttype = "Internet";
                        break;
                    case "v":
                        contacttype = "Visited";
                        break;
                }

                CommonFunctions.SetFieldValue(this, Resource.Id.tvcontacttype, contacttype, "textview");
                CommonFunctions.SetFieldValue(this, Resource.Id.tvcontactactiontaken, currContact.ActionCodeValue, "textview");
                // ContactDate is parsed in the current culture, the same culture OnTimeDialogDone
                // and OnDateDialogDone use when they write it with "f".
                CommonFunctions.SetFieldValue(this, Resource.Id.tvcontactdate, DateTime.Parse(currContact.ContactDate).ToString("D"), "textview");
                CommonFunctions.SetFieldValue(this, Resource.Id.tvcontacttime, DateTime.Parse(currContact.ContactDate).ToString("hh:mm tt"), "textview");
                CommonFunctions.SetFieldValue(this, Resource.Id.tvcontactagent, currContact.LeasingAgentName, "textview");

                guestcontactscreen.Visibility = ViewStates.Visible;
                llBusyView.Visibility = ViewStates.Gone;
            }
            catch (Exception ex)
            {
                llBusyView.Visibility = ViewStates.Gone;
                bool gotologin = false;
                var message = CommonFunctions.GetErrorMessage(ex, ref gotologin);
                // GetErrorMessage sets gotologin, and the redirect to login waits until the
                // message is dismissed.
                CommonFunctions.ShowMessage(message, this, false).DismissEvent += (sender, e) =>
                {
                    if (gotologin)
                    {
                        CommonFunctions.RedirectToLogin(this, "");
                    }
                };
            }

        }

        private void SetupScreenControls()
        {
            
            var btncontacttype = FindViewById<LinearLayout>(Resource.Id.llcontacttype);
            btncontacttype.SetBackgroundResource(Resource.Drawable.LLBorderBottom);
            btncontacttype.Click += (sender, e) =>
            {
                ShowLookUp("typeofcontact");
            };

            var btnactiontaken = FindViewById<LinearLayout>(Resource.Id.llcontactactiontaken);
            btnactiontaken.SetBackgroundResource(Resource.Drawable.LLBorderBottom);
            btnactiontaken.Click += (sender, e) =>
            {
                // Action lookups are keyed by contact type, so the type must be chosen first;
                // ShowLookUp lowercases the current type into CodeKey.
                if ((currContact.ContactType ?? "") == "")
                {
                    CommonFunctions.ShowMessage("Please specify the contact type first.", this, false);
                    return;
                }
                ShowLookUp("contactactiontaken", currContact.ActionCodeValue ?? "", currContact.ActionCode ?? "", currContact.ContactType ?? "");
            };
            // ApplyPolicy's result is shown in front of the label text, and ValidateData treats a
            // "*" from the same code as making action taken required.
            CommonFunctions.SetFieldValue(this, Resource.Id.tvlblcontactactiontaken, GCC.ApplyPolicy(PropertyPolicies, "P16.25") + "Action Taken:", "textview");

            var btncontactoragent = FindViewById<LinearLayout>(Resource.Id.llcontactagent);
            btncontactoragent.SetBackgroundResource(Resource.Drawable.LLBorderBottom);
            btncontactoragent.Click += (sender, e) =>
            {
                ShowLookUp("leasingagent");
            };
            // Same pattern for the leasing agent, which ValidateData checks under this code.
            CommonFunctions.SetFieldValue(this, Resource.Id.tvlblcontactagent, GCC.ApplyPolicy(PropertyPolicies, "P17.1") + "Leasing Agent:", "textview");

            var btncontactdate = FindViewById<LinearLayout>(Resource.Id.lllblcontactdate);
            btncontactdate.SetBackgroundResource(Resource.Drawable.LLBorderBottom);
            btncontactdate.Click += (sender, e) =>
            {
                ShowDialog(GuestContactActivity.CONTACT_DATE);
            };
            // ContactDate must already parse when the screen opens, even in add mode. This call
            // sits outside any try, so a value DateTime.Parse rejects stops OnCreate.
            CommonFunctions.SetFieldValue(this, Resource.Id.tvcontactdate, DateTime.Parse(currContact.ContactDate).ToString("D"), "textview");

            var btncontacttime = FindViewById<LinearLayout>(Resource.Id.llcontacttime);
            btncontacttime.SetBackgroundResource(Resource.Drawable.LLBorderBottom);
            btncontacttime.Click += new EventHandler(ContactTimeClicked);
            CommonFunctions.SetFieldValue(this, Resource.Id.tvcontacttime, DateTime.Parse(currContact.ContactDate).ToString("hh:mm tt"), "textview");
            
            var btnsave = FindViewById<Button>(Resource.Id.btnsavecontact);
            btnsave.Click += new EventHandler(saveGuestContact);
        }

        protected override Dialog OnCreateDialog(int id)
        {
            string selDate = "";
            if (id == CONTACT_DATE) { selDate = currContact.ContactDate; }
            // With no date, the picker opens on today written as MM/dd/yyyy, which ParseStoredDate
            // can read. The picker's month argument is zero-based, so month 3 is passed as 2.
            selDate = (selDate ?? "") == "" ? string.Format(CultureInfo.InvariantCulture, "{0:MM/dd/yyyy}", System.DateTime.Now) : selDate;

            //instantiate a new date dialog
            DatePickerDialog dpdialog = new DatePickerDialog(this, OnDateSet, GuestCardsCommon.ParseStoredDate(selDate).Year, GuestCardsCommon.ParseStoredDate(selDate).Month - 1, GuestCardsCommon.ParseStoredDate(selDate).Day);
            //set both done and cancel buttons implicitly
            dpdialog.SetButton("Done", (sender, e) => { OnDateDialogDone(sender, id); }); //Set done
            dpdialog.SetButton2("Cancel", OnDateDialogCancel);//Set cancel

            return dpdialog;
        }

        void ContactTimeClicked(object sender, EventArgs e)
        {
            // The time needs a date to attach to, so an empty ContactDate stops here with a
            // message.
            if ((currContact.ContactDate ?? "") == "")
            {
                CommonFunctions.ShowMessage("Specify the contact date first.", this, false);
                return;
            }
            tp = new TimePicker(this);
            // Opens the time picker on the stored hour and minute; the Done handler reads tp
            // rather than a callback.
            var td = CommonFunctions.QTTimePickerDialog(tp, DateTime.Parse(currContact.ContactDate).Hour, DateTime.Parse(currContact.ContactDate).Minute, this, "Specify Contact Time");
             
            td.SetNegativeButton("Cancel", OnTimeDialogCancel); //Set cancel
            td.SetPositiveButton("Done", OnTimeDialogDone); //Set done
            td.Show();
        }

        void OnTimeSet(object sender, TimePickerDialog.TimeSetEventArgs e)
        {
        }
        void OnTimeDialogDone(object sender, DialogClickEventArgs e)
        {

            // Keeps the day from ContactDate and replaces only its time. For a stored day at 9:05
            // AM and a picker set to 14:30, the result is that day at 2:30 PM.
            tempContactTime = DateTime.Parse(currContact.ContactDate);
            TimeSpan myts;
            if (tp != null)
            {
                // CurrentHour runs from 0 to 23 whether the picker shows a 12- or 24-hour clock.
                myts = new TimeSpan((int)tp.CurrentHour, (int)tp.CurrentMinute, 0);
            }
            else
            {
                myts = new TimeSpan(DateTime.Parse(currContact.ContactDate).Hour, DateTime.Parse(currContact.ContactDate).Minute, 0);
            }
            tempContactTime = tempContactTime.Date + myts;

            // Stored as full date and short time in the current culture, which DateTime.Parse
            // reads back everywhere else in this activity.
            currContact.ContactDate = tempContactTime.ToString("f");
            UpdateContactTime();
        }

        void OnTimeDialogCancel(object sender, DialogClickEventArgs e)
        {
            ((Dialog)sender).Cancel();
            RemoveDialog(1);
        }

        void UpdateContactTime()
        {
            // Re-reads ContactDate so the label shows exactly what was stored.
            CommonFunctions.SetFieldValue(this, Resource.Id.tvcontacttime, DateTime.Parse(currContact.ContactDate).ToString("hh:mm tt"), "textview");
        }
        // This function will be called when an item in the DatePicker is selected
        void OnDateSet(object sender, DatePickerDialog.DateSetEventArgs e)
        {
        }
        void OnDateDialogDone(object sender, int dialogId)
        {
            if (dialogId == GuestContactActivity.CONTACT_DATE)
            {
                if ((currContact.ContactDate ?? "") != "")
                {
                    // An existing ContactDate keeps its time. The hour and minute come from tp
                    // when a time dialog has been opened, otherwise from the stored value, and are
                    // added to the picked day. Picking a new day for a contact stored at 2:30 PM
                    // gives that day at 2:30 PM.
                    tempContactTime = DateTime.Parse(currContact.ContactDate);
                    TimeSpan myts;
                    if (tp != null)
                    {
                        myts = new TimeSpan((int)tp.CurrentHour, (int)tp.CurrentMinute, 0);
                    }
                    else
                    {
                        myts = new TimeSpan(DateTime.Parse(currContact.ContactDate).Hour, DateTime.Parse(currContact.ContactDate).Minute, 0);
                    }
                    currContact.ContactDate = (((DatePickerDialog)sender).DatePicker.DateTime + myts).ToString("f");
                }
                else
                {
                    // With no stored date, the day is used exactly as the picker returns it.
                    currContact.ContactDate = ((DatePickerDialog)sender).DatePicker.DateTime.ToString("f");

                }
            }

            UpdateDate(dialogId);
        }

        void OnDateDialogCancel(object sender, DialogClickEventArgs e)
        {
            ((Dialog)sender).Cancel();
            // Drops the cached dialog so the next ShowDialog rebuilds the picker from ContactDate
            // through OnCreateDialog.
            RemoveDialog(GuestContactActivity.CONTACT_DATE);
        }

        void UpdateDate(int dialogId)
        {
            if (dialogId == GuestContactActivity.CONTACT_DATE)
            {
                CommonFunctions.SetFieldValue(this, Resource.Id.tvcontactdate, DateTime.Parse(currContact.ContactDate).ToString("D"), "textview");

            }
        }


        void ShowLookUp(string lookup, string incomingvalue = "", string incomingid = "", string CodeKey="")
        {
            lookupcode = lookup;
            // Lookup inputs travel as extras on this activity's own Intent and are overwritten on
            // each call.
            Intent.PutExtra("incomingvalue", incomingvalue);
            Intent.PutExtra("incomingid", incomingid);
            Intent.PutExtra("CodeKey", CodeKey.ToLower());
            Intent.PutExtra("LookupCode", lookupcode);
            Intent.PutExtra("LookupCode", lookupcode);
            Intent.PutExtra("propertyid", PID);
            Intent.PutExtra("CallerScreen", "GuestCardContact");
            fm = this.FragmentManager;
            lfm.Show(fm, "dialog");
        }


        public void OnLookupItemSelected(string Id, string Value)
        {
            // lookupcode still holds the value ShowLookUp set. An unknown code changes nothing,
            // but the fragment is still dismissed.
            switch (lookupcode)
            {
                case "typeofcontact":
                    // Only the type id is stored; the label gets the display value.
                    currContact.ContactType = Id;
                    CommonFunctions.SetFieldValue(this, Resource.Id.tvcontacttype, Value, "textview");
                    break;
                case "contactactiontaken":
                    currContact.ActionCode = Id;
                    currContact.ActionCodeValue = Value;
                    CommonFunctions.SetFieldValue(this, Resource.Id.tvcontactactiontaken, Value, "textview");
                    break;
                case "leasingagent":
                    currContact.LeasingAgentCode = Id;
                    currContact.LeasingAgentName = Value;
                    CommonFunctions.SetFieldValue(this, Resource.Id.tvcontactagent, Value, "textview");
                    break;

            }


            lfm.Dismiss();
        }

        void saveGuestContact(object sender, EventArgs e)
        {
            if (ValidateData())
            {
                Intent returnIntent = new Intent();

                var mstream = new System.IO.MemoryStream();
                var DCS = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(Dorveren.PropMgmt.QuickTask.Model.GCContact));
                DCS.WriteObject(mstream, currContact);
                // Rewinds after WriteObject so that ReadToEnd returns the whole JSON instead of an
                // empty string.
                mstream.Position = 0;
                string result = (new System.IO.StreamReader(mstream)).ReadToEnd();

                returnIntent.PutExtra("guestcontactobject", result);
                // The index is returned as it arrived in OnCreate.
                returnIntent.PutExtra("currentcontactindex", CurrentContactIndex);

                SetResult(Result.Ok, returnIntent);
                Finish();
            }
        }

        bool ValidateData()
        {
            string validate = "";

            // Each failing check overwrites validate, so only the last message shows: a missing
            // type outranks a missing action, which outranks a missing agent.
            if (GCC.ApplyPolicy(PropertyPolicies, "P17.1") == "*")
            {
                if (currContact.LeasingAgentCode == null || currContact.LeasingAgentCode == "")
                {
                    validate = "Please specify the leasing agent.";
                }
            }
            if (GCC.ApplyPolicy(PropertyPolicies, "P16.25") == "*")
            {
                if (currContact.ActionCode == null || currContact.ActionCode == "")
                {
                    validate = "Please specify the contact action.";
                }
            }
            // Contact type is required whatever the policies say, and whitespace alone counts as
            // empty.
            if ((currContact.ContactType ?? "").Trim() == "")
            {
                validate = "Please specify the contact type.";
            }

            
            if (validate != "")
            {
                CommonFunctions.ShowMessage(validate, this, false);

                return false;
            }

            return true;
        }

    }
}

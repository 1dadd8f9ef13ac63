/*
 * Shows one guest card memo for adding or editing, loads its data from the server, lets the user
 * change it and posts it back. InitializeScreen reads the launching Intent's extras into fields
 * and has GCC fill CurrentData. It then wires the four fixed date rows and the save button, and
 * starts one of two async loads chosen by CommonFunctions.UseMingle: the XPlatCommon
 * authorized-data path or a cookie-based HttpWebRequest. Both loads merge the JSON into
 * CurrentData, fill the header dates and build one row per memo detail, each carrying its list
 * index in a hidden hfPositionID view. Text, lookup and date handlers use that index and the
 * shared InFocusLL and lookupindex fields to write values straight into CurrentData, and saving
 * posts CurrentData by the same UseMingle choice before resetscreen shows sMessage or finishes.
 */
using System;
using System.Globalization;
using System.IO;
using System.Json;
using System.Net;
using System.Runtime.Serialization.Json;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using Dorveren.PropMgmt.QuickTask.Model;
using Dorveren.PropMgmt.QuickTask.Shared;

namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
    /// <summary>
    /// Implements the lookup fragment's selection listener, so lfm can hand a chosen value back
    /// through OnLookupItemSelected.
    /// </summary>
    [Activity(Label = "")]
    public class MemoActivity : QuickTaskBaseActivity, LookUpFragment.OnLookupItemSelectedListener
    {
        /// <summary>
        /// Guest names from the launching Intent; only GoBackToMemosList reads them.
        /// </summary>
        private string OccuFirstName = "";
        private string OccuLastName = "";

        FragmentManager fm;

        /// <summary>
        /// One fragment instance is reused for every lookup row; ShowLookUp shows it and
        /// OnLookupItemSelected dismisses it.
        /// </summary>
        LookUpFragment lfm = new LookUpFragment();

        /// <summary>
        /// Table code of the lookup row last opened, taken from that detail's TableCode and put on
        /// the Intent.
        /// </summary>
        private string lookupcode = "";
        /// <summary>
        /// Holds the tapped row's index only long enough to compute the dialog id, then goes back
        /// to -1.
        /// </summary>
        private int dynamicdateindex = -1;
        /// <summary>
        /// Index into CurrentData.GCMemoDetails of the row being edited by text or lookup. A value
        /// of -1 means none, and OnLookupItemSelected then skips the model update.
        /// </summary>
        private int lookupindex = -1;
        private int lookuplayoutId = -1;

        private string PropertyId = "";
        /// <summary>
        /// Error text left by a failed save or parse. resetscreen shows it and clears it, and while
        /// it is non-empty the activity does not finish.
        /// </summary>
        private string sMessage = "";
        /// <summary>
        /// Raw addeditview extra; it becomes Mode and is passed to GCC.InitializeMemoDetail.
        /// </summary>
        private string AddEditView = "";
        private string FormCode = "";
        private string MemoFormDescription = "";

        /// <summary>
        /// Row layout whose lookup or dynamic date is in progress. UpdateDate and
        /// OnLookupItemSelected write the shown value into its fieldValue view and then clear it.
        /// </summary>
        LinearLayout InFocusLL;

        /// <summary>
        /// Starts as "A", but InitializeScreen overwrites it with the addeditview extra.
        /// DefaultInFields compares it to "add" exactly, while the save methods accept "a", "add",
        /// "e" or "edit" in any case.
        /// </summary>
        public string Mode = "A";
        string NavBarTitle = "";
        /// <summary>
        /// Memo being edited. GCC.GetMemoDetails returns the value assigned back here, and every
        /// handler writes user input straight into it.
        /// </summary>
        public GCMemo CurrentData = new GCMemo();
        private GuestCardsCommon GCC = new GuestCardsCommon();

        /// <summary>
        /// Save progress dialog, created in AsyncSaveMemo and dismissed only by resetscreen.
        /// </summary>
        private ProgressDialog pb;

        LinearLayout llBusyView;
        LinearLayout memoscreen;

        private int GuestCardNo;
        private int MemoId;
        /// <summary>
        /// Dialog ids for the four header dates. Dynamic date rows use their detail index plus 4,
        /// so detail 0 is dialog 4 and never collides with these.
        /// </summary>
        const int EFFECTIVE_DATE = 0;
        const int EXPIRATION_DATE = 1;
        const int NOTIFY_DATE = 2;
        const int ACTION_DATE = 3;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.MemoDetails);

            ActionBar.SetIcon(Android.Resource.Color.Transparent);
            // Loaded once: the rows and the save handler are added once, and coming back to the
            // screen keeps the edits not yet saved.
            InitializeScreen();
        }

        protected override void OnStart()
        {
            base.OnStart();
        }

        /// <summary>
        /// Both loads are async void, so this method returns before the data arrives. The busy view
        /// stays visible until the load's finally block hides it and shows memoscreen.
        /// </summary>
        private void InitializeScreen()
        {
            llBusyView = null;
            llBusyView = FindViewById(Resource.Id.busy_indicator) as LinearLayout;
            memoscreen = FindViewById<LinearLayout>(Resource.Id.memos_screen);
            llBusyView.Visibility = ViewStates.Visible;

            AddEditView = Intent.GetStringExtra("addeditview");
            PropertyId = Intent.GetStringExtra("propertyid");
            OccuFirstName = Intent.GetStringExtra("occufirstname");
            OccuLastName = Intent.GetStringExtra("occulastname");
            FormCode = Intent.GetStringExtra("formcode");
            GuestCardNo = Intent.GetIntExtra("guestcardno", 0);
            MemoId = Intent.GetIntExtra("memoid", 0);
            MemoFormDescription = Intent.GetStringExtra("memoformdescription");

            Mode = AddEditView;
            // GCC fills CurrentData from these values before the load; the load's query string is
            // then built from CurrentData, not from these fields.
            GCC.InitializeMemoDetail(PropertyId, GuestCardNo, FormCode, MemoId, AddEditView, CurrentData);

            SetupScreenControls();

            // UseMingle picks the transport for both loading and saving, so the load and save
            // methods for each transport go together.
            if (CommonFunctions.UseMingle(this))
            {
                SetupScreenIONAPI();
            }
            else
            {
                SetupScreen();
            }

            // Customize actionbar title.
            CommonFunctions.CustomizeActionBar(this, "Guest Card Memo (" + FormCode + ")");
        }

        /// <summary>
        /// Handles the body from the authorized-data load. The literal "unauthorized" shows an
        /// invalid-session message and sends the user to login on dismiss. Any other text is parsed
        /// as JSON and, when the parse yields a value, merged into CurrentData before the header
        /// and rows are drawn.
        /// </summary>
        private void HandleResponseIONAPI(string responsemessage)
        {
            try
            {
                switch (responsemessage)
                {
                    case "unauthorized":
                        var dialog = CommonFunctions.ShowMessage("Invalid session.", this);
                        dialog.DismissEvent += (sender, e) =>
                        {
                            CommonFunctions.RedirectToLogin(this);
                        };
                        break;
                    default:
                        // JsonValue.Parse throws on malformed text, which the catch below reports.
                        var json = JsonValue.Parse(responsemessage);
                        if (json != null)
                        {
                            CurrentData = GCC.GetMemoDetails(json, CurrentData);

                            NavBarTitle = "Guest Card Memo (" + CurrentData.FormCode + ")";
                            CommonFunctions.CustomizeActionBar(this, NavBarTitle);
                            DefaultInFields();
                            RenderDynamicFields();
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // A parse or render failure lands here. GetErrorMessage sets gotologin, which
                // decides on dismiss whether to redirect to login.
                bool gotologin = false;

                if (llBusyView != null)
                {
                    llBusyView.Visibility = ViewStates.Gone;
                }

                sMessage = CommonFunctions.GetErrorMessage(ex, ref gotologin);
                var dialog = CommonFunctions.ShowMessage(sMessage, this);
                dialog.DismissEvent += (sender, e) =>
                {
                    if (gotologin)
                    {
                        CommonFunctions.RedirectToLogin(this);
                    }
                };
            }
        }

        /// <summary>
        /// Builds the query from CurrentData: MemoId 0, GuestCardNo 15, PropertyId "A B", FormCode
        /// "X" and mode "add" give
        /// /Memos?MemoId=0&amp;GuestCardNo=15&amp;PropertyID=A%20B&amp;FormCode=X&amp;AddEdit=add.
        /// A null response skips handling entirely.
        /// </summary>
        async void SetupScreenIONAPI()
        {
            try
            {
                var httpres = await XPlatCommon.GetAuthorizedData("/Memos" + "?MemoId=" + CurrentData.MemoId.ToString() + "&GuestCardNo=" + CurrentData.GuestCardNo.ToString() + "&PropertyID=" + Uri.EscapeDataString(CurrentData.PropertyId) + "&FormCode=" + CurrentData.FormCode + "&AddEdit=" + CurrentData.mode);
                if (httpres != null)
                    HandleResponseIONAPI(httpres);
            }
            catch (Exception ex)
            {
                llBusyView.Visibility = ViewStates.Gone;
                bool gotologin = false;
                var dialog = CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(ex, ref gotologin), this);
                dialog.DismissEvent += (sender, e) =>
                {
                    if (gotologin)
                    {
                        CommonFunctions.RedirectToLogin(this);
                    }
                };
            }
            finally
            {
                // Runs on success and failure alike, so the form becomes visible even when loading
                // failed or the response was null.
                memoscreen.Visibility = ViewStates.Visible;
                llBusyView.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Builds one row per memo detail inside MemoDynamicFields. Each row's hfPositionID holds
        /// the detail's index in GCMemoDetails, which is how later handlers map a view back to its
        /// data. A null detail list instead gives a single multi-line box bound to
        /// FreeFormTextValue. Rows are only appended, so a second call would add duplicates.
        /// </summary>
        private void RenderDynamicFields()
        {
            LinearLayout DynamicFields = FindViewById<LinearLayout>(Resource.Id.MemoDynamicFields);
            InputFilterLengthFilter filterLength = null;
            IInputFilter[] FilterArray = null;
            int _inputLimit = 0;

            if (CurrentData.GCMemoDetails != null)
            {
                for (int i = 0; i < CurrentData.GCMemoDetails.Count; i++)
                {
                    // PromptDataType is lower-cased, so "C" and "c" are handled alike; a null
                    // PromptDataType throws here.
                    var _displayType = CurrentData.GCMemoDetails[i].PromptDataType.ToLower();

                    LinearLayout LL = null;
                    EditText ET = null;
                    TextView TV = null;

                    string fval = "";

                    switch (_displayType)
                    {
                        // "p" and any unknown type get no row, so the shown rows can skip indices,
                        // but each stored index still matches its GCMemoDetails position.
                        case "p":
                            continue;
                        // Free-text kinds. "f" uses the form row layout, a multi-line keyboard and
                        // a fixed 255-character limit. "c", "n" and "m" use the plain row and
                        // ValueLength as the limit, with "n" getting a number keyboard and "m" a
                        // decimal one.
                        case "c":
                        case "f":
                        case "n":
                        case "m":
                            LL = _displayType == "f"
                                ? (LinearLayout)LayoutInflater.Inflate(Resource.Layout.GCFormMemoRow, null)
                                : (LinearLayout)LayoutInflater.Inflate(Resource.Layout.GCMemoRow, null);

                            ET = LL.FindViewById<EditText>(Resource.Id.fieldValue);
                            fval = CurrentData.GCMemoDetails[i].PromptValue ?? "";
                            _inputLimit = CurrentData.GCMemoDetails[i].ValueLength;
                            if (_displayType == "f")
                                _inputLimit = 255;
                            // The length filter cuts input beyond the limit: with ValueLength 20,
                            // a 25-character paste keeps the first 20, and a ValueLength of 0
                            // allows no input at all.
                            filterLength = new InputFilterLengthFilter(_inputLimit);
                            FilterArray = new IInputFilter[1];
                            FilterArray[0] = filterLength;
                            ET.SetFilters(FilterArray);
                            // Each change is written back by FieldTextChanged, which finds the row
                            // through the EditText's parent.
                            ET.TextChanged += new EventHandler<TextChangedEventArgs>(FieldTextChanged);
                            ET.InputType = Android.Text.InputTypes.ClassText;
                            if (_displayType == "f")
                                ET.InputType = Android.Text.InputTypes.TextFlagMultiLine | Android.Text.InputTypes.ClassText;
                            if (_displayType == "n")
                                ET.InputType = Android.Text.InputTypes.ClassNumber;
                            if (_displayType == "m")
                                ET.InputType = Android.Text.InputTypes.NumberFlagDecimal | Android.Text.InputTypes.ClassNumber;

                            break;
                        // "t" is a lookup row. The tap target is the inner lookuplinearlayout, so
                        // ShowLookUp receives that layout as sender and expects hfPositionID
                        // beneath it.
                        case "t":
                            fval = CurrentData.GCMemoDetails[i].PromptValue ?? "";
                            LL = (LinearLayout)LayoutInflater.Inflate(Resource.Layout.LookUpRow, null);
                            LinearLayout lbl = LL.FindViewById<LinearLayout>(Resource.Id.lookuplinearlayout);
                            lbl.SetBackgroundResource(Resource.Drawable.EditTextTransparentGray);
                            lbl.Click += new System.EventHandler(ShowLookUp);

                            TV = LL.FindViewById<TextView>(Resource.Id.fieldValue);

                            break;
                        // "d" is a date row. The whole row is the tap target, and the value is
                        // shown in long date form while the stored text keeps its own format.
                        case "d":
                            // An empty or null value leaves fval as "" so the hint shows. A
                            // non-empty value must parse with ParseStoredDate, or rendering stops
                            // with an exception.
                            if ((CurrentData.GCMemoDetails[i].PromptValue ?? "") != "")
                            {
                                var thedate = GuestCardsCommon.ParseStoredDate(CurrentData.GCMemoDetails[i].PromptValue);
                                fval = thedate.ToString("D");
                            }
                            LL = (LinearLayout)LayoutInflater.Inflate(Resource.Layout.LookUpRow, null);
                            TV = LL.FindViewById<TextView>(Resource.Id.fieldValue);
                            LL.SetBackgroundResource(Resource.Drawable.EditTextTransparentGray);
                            LL.Click += new System.EventHandler(DynamicDateFieldClicked);

                            break;
                        default:
                            continue;
                    }
                    // Label text: a non-empty PromptLabel gets a trailing colon and a required
                    // field a leading asterisk. So "Unit" with IsRequired "Y" becomes "*Unit:",
                    // and an empty required label becomes "*".
                    var LLabel = LL.FindViewById<TextView>(Resource.Id.lblfrmeditbox);
                    var _lbl = CurrentData.GCMemoDetails[i].PromptLabel;
                    _lbl = (_lbl == "" ? "" : _lbl + ":");
                    _lbl = (CurrentData.GCMemoDetails[i].IsRequired == "Y" ? "*" : "") + _lbl;
                    LLabel.SetText(_lbl, TextView.BufferType.Normal);

                    // Exactly one of ET or TV is set per row, depending on the kind.
                    // DisplayMessage is the hint shown while the value is empty.
                    if (ET != null)
                    {
                        ET.SetHintTextColor(this.Resources.GetColor(Resource.Color.tabprofnormal));
                        ET.Hint = CurrentData.GCMemoDetails[i].DisplayMessage;
                        ET.SetText(fval, TextView.BufferType.Normal);
                    }
                    if (TV != null)
                    {
                        TV.SetHintTextColor(this.Resources.GetColor(Resource.Color.tabprofnormal));
                        TV.Hint = CurrentData.GCMemoDetails[i].DisplayMessage;
                        TV.SetText(fval, TextView.BufferType.Normal);
                    }

                    // The index is stored as text; the handlers read it back with Convert.ToInt32.
                    var lblIndex = LL.FindViewById<TextView>(Resource.Id.hfPositionID);
                    lblIndex.SetText(i.ToString(), TextView.BufferType.Normal);

                    DynamicFields.AddView(LL);
                    LL = null;
                    ET = null;
                    TV = null;
                }
            }
            else
            {
                LinearLayout LL = null;

                LL = (LinearLayout)LayoutInflater.Inflate(Resource.Layout.GCFormMemoRow, null);

                EditText ET = LL.FindViewById<EditText>(Resource.Id.fieldValue);

                // Label
                TextView LLabel = LL.FindViewById<TextView>(Resource.Id.lblfrmeditbox);
                var _lbl = "Memo Text: ";
                LLabel.SetText(_lbl, TextView.BufferType.Normal);

                ET.SetText(CurrentData.FreeFormTextValue ?? "", TextView.BufferType.Normal);
                // With only one field there is no index to look up; every edit goes straight to
                // FreeFormTextValue.
                ET.TextChanged += new EventHandler<TextChangedEventArgs>(FreeFormFieldTextChanged);
                ET.InputType = Android.Text.InputTypes.TextFlagMultiLine | Android.Text.InputTypes.ClassText;
                DynamicFields.AddView(LL);

                LL = null;
            }
        }

        /// <summary>
        /// Turns the tapped row's stored index into dialog id index + 4, so detail 2 opens dialog
        /// 6; OnCreateDialog and OnDateDialogDone subtract 4 to reach the same detail. InFocusLL
        /// stays set so that UpdateDate can redraw this row. A missing or non-numeric index is only
        /// logged.
        /// </summary>
        private void DynamicDateFieldClicked(object sender, EventArgs e)
        {
            try
            {
                InFocusLL = (LinearLayout)sender;
                var tvDynamicIndex = InFocusLL.FindViewById<TextView>(Resource.Id.hfPositionID);
                dynamicdateindex = Convert.ToInt32(tvDynamicIndex.Text);

                this.ShowDialog(dynamicdateindex + 4);
                dynamicdateindex = -1;
            }
            catch (Exception eX)
            {
                Console.WriteLine(eX.Message);
            }
        }

        /// <summary>
        /// Copies the EditText's text into the detail whose index sits in the parent row's
        /// hfPositionID. Parse or index failures are written to the console, and the edit is not
        /// stored.
        /// </summary>
        private void FieldTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                InFocusLL = (LinearLayout)((EditText)sender).Parent;
                var tvDynamicIndex = InFocusLL.FindViewById<TextView>(Resource.Id.hfPositionID);
                lookupindex = Convert.ToInt32(tvDynamicIndex.Text);

                CurrentData.GCMemoDetails[lookupindex].PromptValue = ((EditText)sender).Text;

                InFocusLL = null;
                lookupindex = -1;
            }
            catch (Exception eX)
            {
                System.Console.WriteLine(eX.Message);
            }
        }

        private void FreeFormFieldTextChanged(object sender, TextChangedEventArgs e)
        {
            CurrentData.FreeFormTextValue = ((EditText)sender).Text;
        }

        /// <summary>
        /// Records which detail is being looked up in lookupindex and InFocusLL. It then puts the
        /// table code, property and current value on this activity's own Intent, overwriting any
        /// earlier lookup's extras, and shows lfm as a dialog tagged "dialog".
        /// </summary>
        private void ShowLookUp(object sender, EventArgs e)
        {
            InFocusLL = (LinearLayout)sender;
            var tvLookUp = InFocusLL.FindViewById<TextView>(Resource.Id.hfPositionID);
            lookupindex = Convert.ToInt32(tvLookUp.Text);

            lookupcode = CurrentData.GCMemoDetails[lookupindex].TableCode;
            var lookupvalue = CurrentData.GCMemoDetails[lookupindex].PromptValue;

            Intent.PutExtra("LookupCode", lookupcode);
            Intent.PutExtra("propertyid", CurrentData.PropertyId);
            Intent.PutExtra("incomingid", lookupvalue);

            fm = FragmentManager;
            lfm.Show(fm, "dialog");
        }

        /// <summary>
        /// Listener callback from lfm. Only lookupvalue is kept, both in the detail's PromptValue
        /// and in the row's fieldValue text; lookupid is not used. Afterwards the fragment is
        /// dismissed and the shared indices go back to -1.
        /// </summary>
        public void OnLookupItemSelected(string lookupid, string lookupvalue)
        {
            if (lookupindex >= 0)
            {
                CurrentData.GCMemoDetails[lookupindex].PromptValue = lookupvalue;
            }

            if (InFocusLL != null)
            {
                var tvDynamicLookupField = InFocusLL.FindViewById<TextView>(Resource.Id.fieldValue);
                tvDynamicLookupField.SetText(lookupvalue, TextView.BufferType.Normal);
            }

            InFocusLL = null;

            lfm.Dismiss();
            lookupindex = -1;
            lookuplayoutId = -1;
        }

        /// <summary>
        /// Fills the four header date rows and the form caption. In "add" mode the effective date
        /// becomes today as MM/dd/yyyy with the invariant culture, and the expiration date is
        /// derived from it by XPlatCommon.GetMonthEnd. Empty dates leave their rows as laid out.
        /// </summary>
        private void DefaultInFields()
        {
            if (Mode == "add")
            {
                CurrentData.EffectiveDate = DateTime.Parse(DateTime.Now.ToString()).ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
                CurrentData.ExpirationDate = XPlatCommon.GetMonthEnd(CurrentData.EffectiveDate);
            }
            if ((CurrentData.EffectiveDate ?? "") != "")
                CommonFunctions.SetFieldValue(this, Resource.Id.MemoFirstDate, GuestCardsCommon.ParseStoredDate(CurrentData.EffectiveDate).ToString("D"), "textview");
            if ((CurrentData.ExpirationDate ?? "") != "")
                CommonFunctions.SetFieldValue(this, Resource.Id.MemoSecondDate, GuestCardsCommon.ParseStoredDate(CurrentData.ExpirationDate).ToString("D"), "textview");
            if ((CurrentData.NotifyDate ?? "") != "")
                CommonFunctions.SetFieldValue(this, Resource.Id.MemoThirdDate, GuestCardsCommon.ParseStoredDate(CurrentData.NotifyDate).ToString("D"), "textview");
            if ((CurrentData.ActionDate ?? "") != "")
                CommonFunctions.SetFieldValue(this, Resource.Id.MemoFourthDate, GuestCardsCommon.ParseStoredDate(CurrentData.ActionDate).ToString("D"), "textview");
            // Caption example: FormDescription "Move In", FormCode "MI" and GuestCardNo 42 give
            // "MOVE IN (MI) FOR GUEST CARD: 42". With no FormDescription, the memoformdescription
            // extra is used without the code.
            var _format = ((CurrentData.FormDescription ?? "") == "" ? MemoFormDescription : CurrentData.FormDescription + " (" + CurrentData.FormCode + ")");
            _format = _format + " for guest card: " + CurrentData.GuestCardNo.ToString();
            CommonFunctions.SetFieldValue(this, Resource.Id.MemoTheFormFor, _format.ToUpper(), "textview");
        }

        /// <summary>
        /// Wires the four fixed date rows to dialogs 0 to 3 and the save button. It runs before the
        /// load, which is fine because the handlers read CurrentData only when tapped.
        /// </summary>
        private void SetupScreenControls()
        {
            // Form events
            LinearLayout llFirstDate = FindViewById<LinearLayout>(Resource.Id.MemoFirstRow);
            llFirstDate.SetBackgroundResource(Resource.Drawable.EditTextTransparentGray);
            llFirstDate.Click += delegate {
                this.ShowDialog(EFFECTIVE_DATE);
            };

            LinearLayout llSecondDate = FindViewById<LinearLayout>(Resource.Id.MemoSecondRow);
            llSecondDate.SetBackgroundResource(Resource.Drawable.EditTextTransparentGray);
            llSecondDate.Click += delegate {
                this.ShowDialog(EXPIRATION_DATE);
            };

            LinearLayout llThirdDate = FindViewById<LinearLayout>(Resource.Id.MemoThirdRow);
            llThirdDate.SetBackgroundResource(Resource.Drawable.EditTextTransparentGray);
            llThirdDate.Click += delegate {
                this.ShowDialog(NOTIFY_DATE);
            };

            LinearLayout llFourthDate = FindViewById<LinearLayout>(Resource.Id.MemoFourthRow);
            llFourthDate.SetBackgroundResource(Resource.Drawable.EditTextTransparentGray);
            llFourthDate.Click += delegate {
                this.ShowDialog(ACTION_DATE);
            };

            // Save button
            Button btnSave = FindViewById<Button>(Resource.Id.MemoSaveButton);
            btnSave.Click += saveMemo;
        }

        /// <summary>
        /// Builds the date picker for a dialog id: ids 0 to 3 read the matching header date, and
        /// larger ids read GCMemoDetails[id - 4]. Activity.ShowDialog calls this only when no
        /// dialog for that id exists yet, so the start date comes from CurrentData as it was at
        /// first creation.
        /// </summary>
        protected override Dialog OnCreateDialog(int id)
        {
            string forformat = "";

            switch (id)
            {
                case EFFECTIVE_DATE:
                    forformat = CurrentData.EffectiveDate;
                    break;
                case EXPIRATION_DATE:
                    forformat = CurrentData.ExpirationDate;
                    break;
                case NOTIFY_DATE:
                    forformat = CurrentData.NotifyDate;
                    break;
                case ACTION_DATE:
                    forformat = CurrentData.ActionDate;
                    break;
                default:
                    forformat = CurrentData.GCMemoDetails[id - 4].PromptValue;
                    break;
            }
            // An empty or null stored date opens the picker on today. A non-empty value must parse
            // with ParseStoredDate, or the dialog throws here.
            forformat = (forformat ?? "") == "" ? String.Format(CultureInfo.InvariantCulture, "{0:MM/dd/yyyy}", DateTime.Now) : forformat;

            // DatePickerDialog takes a zero-based month, hence Month - 1. The stored text is
            // parsed once for each of the three arguments.
            DatePickerDialog dpd = new DatePickerDialog(this, OnDateSet, GuestCardsCommon.ParseStoredDate(forformat).Year, (GuestCardsCommon.ParseStoredDate(forformat).Month - 1), GuestCardsCommon.ParseStoredDate(forformat).Day);
            // The "Done" button forwards the captured id, so a value is saved only when Done is
            // pressed.
            dpd.SetButton("Done", (sender, e) =>
            {
                OnDateDialogDone(sender, id);
            });
            dpd.SetButton2("Cancel", OnDateDialogCancel);
            return dpd;
        }

        /// <summary>
        /// Needed by the DatePickerDialog constructor. The chosen date is read from the picker in
        /// OnDateDialogDone instead.
        /// </summary>
        private void OnDateSet(object sender, DatePickerDialog.DateSetEventArgs e) { }

        /// <summary>
        /// Reads the picker's date and stores it as MM/dd/yyyy, invariant culture, in the field the
        /// id selects, then redraws it through UpdateDate. Ids from 4 up map to GCMemoDetails[id -
        /// 4].
        /// </summary>
        private void OnDateDialogDone(object sender, int dialogId)
        {
            switch (dialogId)
            {
                case EFFECTIVE_DATE:
                    CurrentData.EffectiveDate = String.Format(CultureInfo.InvariantCulture, "{0:MM/dd/yyyy}", ((DatePickerDialog)sender).DatePicker.DateTime);
                    break;
                case EXPIRATION_DATE:
                    CurrentData.ExpirationDate = String.Format(CultureInfo.InvariantCulture, "{0:MM/dd/yyyy}", ((DatePickerDialog)sender).DatePicker.DateTime);
                    break;
                case NOTIFY_DATE:
                    CurrentData.NotifyDate = String.Format(CultureInfo.InvariantCulture, "{0:MM/dd/yyyy}", ((DatePickerDialog)sender).DatePicker.DateTime);
                    break;
                case ACTION_DATE:
                    CurrentData.ActionDate = String.Format(CultureInfo.InvariantCulture, "{0:MM/dd/yyyy}", ((DatePickerDialog)sender).DatePicker.DateTime);
                    break;
                default:
                    CurrentData.GCMemoDetails[dialogId - 4].PromptValue = String.Format(CultureInfo.InvariantCulture, "{0:MM/dd/yyyy}", ((DatePickerDialog)sender).DatePicker.DateTime);
                    break;
            }
            UpdateDate(dialogId);
        }

        /// <summary>
        /// RemoveDialog is given EFFECTIVE_DATE, so the next effective-date tap builds a fresh
        /// picker from CurrentData.
        /// </summary>
        private void OnDateDialogCancel(object sender, DialogClickEventArgs e)
        {
            ((Dialog)sender).Cancel();
            RemoveDialog(EFFECTIVE_DATE);
        }

        /// <summary>
        /// Redraws a just-set date in long form. For ids from 4 up, the text goes into InFocusLL,
        /// the row saved by DynamicDateFieldClicked, which is then cleared.
        /// </summary>
        private void UpdateDate(int dialogId)
        {
            switch (dialogId)
            {
                case EFFECTIVE_DATE:
                    CommonFunctions.SetFieldValue(this, Resource.Id.MemoFirstDate, GuestCardsCommon.ParseStoredDate(CurrentData.EffectiveDate).ToString("D"), "textview");
                    break;
                case EXPIRATION_DATE:
                    CommonFunctions.SetFieldValue(this, Resource.Id.MemoSecondDate, GuestCardsCommon.ParseStoredDate(CurrentData.ExpirationDate).ToString("D"), "textview");
                    break;
                case NOTIFY_DATE:
                    CommonFunctions.SetFieldValue(this, Resource.Id.MemoThirdDate, GuestCardsCommon.ParseStoredDate(CurrentData.NotifyDate).ToString("D"), "textview");
                    break;
                case ACTION_DATE:
                    CommonFunctions.SetFieldValue(this, Resource.Id.MemoFourthDate, GuestCardsCommon.ParseStoredDate(CurrentData.ActionDate).ToString("D"), "textview");
                    break;
                default:
                    if (InFocusLL != null)
                    {
                        var tvDynamicDateField = InFocusLL.FindViewById<TextView>(Resource.Id.fieldValue);
                        tvDynamicDateField.SetText(GuestCardsCommon.ParseStoredDate(CurrentData.GCMemoDetails[dialogId - 4].PromptValue).ToString("D"), TextView.BufferType.Normal);
                    }
                    InFocusLL = null;
                    break;
            }
        }

        /// <summary>
        /// Save button handler: nothing is sent unless ValidateData passes.
        /// </summary>
        private void saveMemo(object sender, EventArgs e)
        {
            if (ValidateData())
            {
                AsyncSaveMemo("Memo");
            }
        }

        /// <summary>
        /// GCC.ValidateMemoData returns an empty string when CurrentData is acceptable; any other
        /// text is shown and blocks the save.
        /// </summary>
        private bool ValidateData()
        {
            string msg = "";
            msg = GCC.ValidateMemoData(CurrentData);
            if (msg != "")
            {
                CommonFunctions.ShowMessage(msg, this);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Shows a spinner that neither an outside touch nor back can cancel, then runs the save
        /// for the transport UseMingle picks. Passing "Memo" gives the title "Saving Memo Data.".
        /// </summary>
        public async void AsyncSaveMemo(string waitmessage)
        {
            // start up a progress dialog
            pb = new ProgressDialog(this);
            pb.Indeterminate = true;
            pb.SetProgressStyle(ProgressDialogStyle.Spinner);
            pb.SetTitle("Saving " + waitmessage + " Data.");
            pb.SetMessage("Please wait...");
            pb.SetCanceledOnTouchOutside(false);
            pb.SetCancelable(false);
            pb.Show();

            // The progress dialog is closed only in resetscreen. When the save returns false,
            // resetscreen shows the stored message and the screen stays open.
            if (CommonFunctions.UseMingle(this))
            {
                if (await SaveGuestMemoIONAPI())
                    resetscreen();
                else
                    resetscreen(false);
            }
            else
            {
                if (await SaveGuestMemo())
                    resetscreen();
                else
                    resetscreen(false);
            }
        }

        /// <summary>
        /// Cookie-based load: a GET to the Memos endpoint at AMSIURL, using the same query fields
        /// as SetupScreenIONAPI. An invalid session shows a message and redirects to login on
        /// dismiss. Otherwise the body is read, the response is closed and the JSON is merged into
        /// CurrentData before drawing.
        /// </summary>
        private async void SetupScreen()
        {
            try
            {
                var httpreq = XPlatCommon.PELDEVIOWebRequest("GET", "Memos", "MemoId=" + CurrentData.MemoId.ToString()
                    + "&GuestCardNo=" + CurrentData.GuestCardNo.ToString()
                    + "&PropertyID=" + Uri.EscapeDataString(CurrentData.PropertyId)
                    + "&FormCode=" + CurrentData.FormCode
                    + "&AddEdit=" + CurrentData.mode, "application/json",
                    CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(this));

                // An error HTTP status makes HttpWebRequest throw a WebException, which reaches
                // the catch, where GetErrorMessage decides whether to go to login.
                var httpres = (HttpWebResponse)await httpreq.GetResponseAsync();
                if (CommonFunctions.SessionIsNotValid(httpres))
                {
                    var dialog = CommonFunctions.ShowMessage("Invalid session.", this);
                    dialog.DismissEvent += (sender, e) =>
                    {
                        CommonFunctions.RedirectToLogin(this);
                    };
                }
                else
                {
                    // BEGIN response handle
                    string res = new StreamReader(httpres.GetResponseStream()).ReadToEnd();
                    httpres.Close();
                    var json = JsonValue.Parse(res);
                    // END response handle

                    if (json != null)
                    {
                        CurrentData = GCC.GetMemoDetails(json, CurrentData);

                        NavBarTitle = "Guest Card Memo (" + CurrentData.FormCode + ")";
                        CommonFunctions.CustomizeActionBar(this, NavBarTitle);
                        DefaultInFields();
                        RenderDynamicFields();
                    }
                }
            }
            catch (Exception ex)
            {
                llBusyView.Visibility = ViewStates.Gone;
                bool gotologin = false;
                var dialog = CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(ex, ref gotologin), this);
                dialog.DismissEvent += (sender, e) =>
                {
                    if (gotologin)
                    {
                        CommonFunctions.RedirectToLogin(this);
                    }
                };
            }
            finally
            {
                memoscreen.Visibility = ViewStates.Visible;
                llBusyView.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Ends a save by first dismissing the progress dialog. With saved true and no sMessage the
        /// activity finishes; with saved false and no message the screen simply stays.
        /// </summary>
        public void resetscreen(bool saved = true)
        {
            if (pb != null)
                pb.Dismiss();

            // A saved error message is shown and the screen stays open. With no message the
            // activity finishes, unless the save failed.
            if (sMessage != "")
            {
                CommonFunctions.ShowMessage(sMessage, this);
                sMessage = "";
            }
            else if (saved)
            {
                Finish();
            }
        }

        /// <summary>
        /// Opens GuestMemosActivity for the current guest card with showmemos "n". It passes a
        /// Guestcards object, serialized to JSON by DataContractJsonSerializer, under
        /// guestcardobject. ClearTop brings an existing GuestMemosActivity in the task to the top
        /// and closes the activities above it.
        /// </summary>
        private void GoBackToMemosList()
        {
            var theguestcard = new Guestcards()
            {
                GuestCardNo = CurrentData.GuestCardNo,
                GuestFirstName = OccuFirstName,
                GuestLastName = OccuLastName,
                MemoTypeNeeded = ""
            };

            var activity2 = new Intent(this, typeof(GuestMemosActivity));
            activity2.PutExtra("propertyid", PropertyId);
            activity2.PutExtra("guestcardno", CurrentData.GuestCardNo);
            activity2.PutExtra("showmemos", "n");
            // Write the parameter object, which is guestcards, to stream
            MemoryStream stream1 = new MemoryStream();
            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(Guestcards));
            ser.WriteObject(stream1, theguestcard);

            // Convert from memorystream to string
            stream1.Position = 0;
            string sJsonString = new StreamReader(stream1).ReadToEnd();

            activity2.PutExtra("guestcardobject", sJsonString);
            activity2.AddFlags(ActivityFlags.ClearTop);
            this.StartActivity(activity2);
        }

        /// <summary>
        /// Serializes CurrentData to JSON and posts it to /Memos, with AddEdit=add or edit chosen
        /// from Mode in any case; any other Mode leaves querystring null. A null response gives
        /// false, and an exception gives false with sMessage filled. Otherwise
        /// ProcessResponseIONAPI is called with the query string, not the response body.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> SaveGuestMemoIONAPI()
        {
            try
            {
                // Write parameter object (CurrentMemo) to a string
                MemoryStream stream1 = new MemoryStream();
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(GCMemo));
                ser.WriteObject(stream1, CurrentData);

                // Convert from memorystream to string
                stream1.Position = 0;
                // Reads from the start because Position was reset after WriteObject; without that
                // reset the string would be empty.
                string sJsonString = new StreamReader(stream1).ReadToEnd();

                string querystring = null;
                switch (Mode.ToLower())
                {
                    case "a":
                    case "add":
                        querystring = ("/Memos?AddEdit=add");
                        break;
                    case "e":
                    case "edit":
                        querystring = ("/Memos?AddEdit=edit");
                        break;
                }

                var httpres = await XPlatCommon.PostAuthorizedData(querystring, XPlatCommon.HttpContentTypes.JSON, sJsonString);
                if (httpres != null)
                    return ProcessResponseIONAPI(querystring.ToString());
                else
                    return false;
            }
            catch (Exception ex)
            {
                bool gotologin = false;

                sMessage = CommonFunctions.GetErrorMessage(ex, ref gotologin);
                return false;
            }
        }

        /// <summary>
        /// Returns true from its try block, so resetscreen finishes the activity unless sMessage is
        /// already set.
        /// </summary>
        public bool ProcessResponseIONAPI(string sresString)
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
        }

        /// <summary>
        /// Cookie-based save: the same JSON body, POSTed through PELDEVIOWebRequest with AddEdit
        /// chosen from Mode. Any other Mode leaves httpReq null, so GetRequestStream throws and the
        /// catch returns false with sMessage set. An invalid session shows its own message and
        /// returns false.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> SaveGuestMemo()
        {
            try
            {
                // Write parameter object (CurrentMemo) to a string
                MemoryStream stream1 = new MemoryStream();
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(GCMemo));
                ser.WriteObject(stream1, CurrentData);

                // Convert from memorystream to string
                stream1.Position = 0;
                string sJsonString = new StreamReader(stream1).ReadToEnd();

                HttpWebRequest httpReq = null;
                switch (Mode.ToLower())
                {
                    case "a":
                    case "add":
                        httpReq = XPlatCommon.PELDEVIOWebRequest("POST", "Memos", "AddEdit=add", "application/json",
                            CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(this));
                        break;
                    case "e":
                    case "edit":
                        httpReq = XPlatCommon.PELDEVIOWebRequest("POST", "Memos", "AddEdit=edit", "application/json",
                            CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(this));
                        break;
                }

                // The body is written before GetResponseAsync sends the request; disposing the
                // writer closes the request stream.
                using (var streamWriter = new StreamWriter(httpReq.GetRequestStream()))
                {
                    streamWriter.Write(sJsonString);
                    streamWriter.Close();
                }

                var httpres = (HttpWebResponse)await httpReq.GetResponseAsync();
                if (CommonFunctions.SessionIsNotValid(httpres))
                {
                    var dialog = CommonFunctions.ShowMessage("Invalid session.", this);
                    dialog.DismissEvent += (sender, e) =>
                    {
                        CommonFunctions.RedirectToLogin(this);
                    };
                    return false;
                }
                else
                {
                    return ProcessResponse(httpres);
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
        /// Reads and closes the response and parses it as JSON; the parsed value is not used. Both
        /// paths return true, so a parse error reaches resetscreen as sMessage, which is shown
        /// while the screen stays open.
        /// </summary>
        public bool ProcessResponse(HttpWebResponse httpRes)
        {
            try
            {
                string _res = new StreamReader(httpRes.GetResponseStream()).ReadToEnd();
                httpRes.Close();
                var json = JsonValue.Parse(_res);

                return true;
            }
            catch (Exception ex)
            {
                bool gotologin = false;

                sMessage = CommonFunctions.GetErrorMessage(ex, ref gotologin);
                return true;
            }
        }
    }
}

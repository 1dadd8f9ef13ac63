/*
 * Lets the user close one work-order task. It loads the task for the header, detail and employee
 * keys passed in the intent, shows the task's titles and close date and time, lets the user change
 * them, and posts the close. CommonFunctions.UseMingle picks one of two paths for each network
 * step: a cookie-based HttpWebRequest path, or an ...IONAPI path that goes through XPlatCommon's
 * authorized helpers. Both paths feed the same handlers. TaskToClose is the shared state:
 * HandleCommonResponse builds it in OnStart, the pickers and comment boxes write into it, and the
 * save serializes it with WorkOrders.GetTasksJSON. A successful save returns to ManageTasks, and a
 * failed one re-enables the button and shows sMessage.
 */
using System;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Text.Method;
using Android.Text;
using System.Net;
using System.IO;
using System.Threading.Tasks;
using System.Json;

using Dorveren.PropMgmt.QuickTask.Model;
using Dorveren.PropMgmt.QuickTask.Shared;
namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
	[Activity(Label = "")]			
	public class CloseTask : QuickTaskBaseActivity
	{
		/// <summary>
		/// These keys are read from the intent extras in OnCreate and used as query keys for the
		/// load, then copied onto TaskToClose once it is built.
		/// </summary>
		string HKey = "";
		string DKey = "";
		string EmpKey = "";
		/// <summary>
		/// Holds the latest error text or, after a save, the raw response text; resetscreen
		/// displays whatever it holds.
		/// </summary>
		string sMessage = "";
		LinearLayout llBusyView;
		/// <summary>
		/// The spinner is created in AsyncSaveCloseTask, so it stays null until the first save and
		/// is null-checked before each Dismiss.
		/// </summary>
		ProgressDialog pb;
		WorkOrders workOrders = new WorkOrders();
		/// <summary>
		/// closedate and closetime drive the two display fields and the pickers' starting values,
		/// while TaskToClose.ClosedOnDateTime is the value that is posted.
		/// </summary>
		DateTime closedate;
		DateTime closetime;
		DateTime tempCloseTime;
		public Tasks TaskToClose;
		/// <summary>
		/// A new picker is created on each tap of the time field, and OnTimeDialogDone reads its
		/// hour and minute.
		/// </summary>
		TimePicker tp;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			// A missing extra leaves the key null rather than empty, and that null then goes into
			// the load query.
			DKey = Intent.GetStringExtra("wodetailkey");
			HKey = Intent.GetStringExtra("woheaderkey");
			EmpKey = Intent.GetStringExtra("employeekey");
			SetContentView(Resource.Layout.CloseTask);
			ActionBar.SetIcon(Android.Resource.Color.Transparent);
			Button btnSaveClose = FindViewById<Button>(Resource.Id.btnsaveclose);
			btnSaveClose.Click += new EventHandler(CloseTaskClicked);
		}

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			base.OnCreateOptionsMenu(menu);
			// Relabels the base menu's right-hand item as the way into the image viewer that
			// QTRightItemClicked opens.
			menu.FindItem(Resource.Id.quicktasknavmenu_right).SetVisible(true).SetTitle("Images");
			return true;
		}

		/// <summary>
		/// The right item shows the work order's images, for the same header key.
		/// </summary>
		public override void QTRightItemClicked()
		{
			var images = new Intent(this, typeof(WOImageViewer));
			images.PutExtra("woheaderkey", HKey);
			StartActivity(images);
		}

		/// <summary>
		/// The button is disabled before the async save so a second tap cannot post the same close
		/// twice. resetscreen enables it again after a failed save, so the close can be retried.
		/// </summary>
		void CloseTaskClicked(object sender, EventArgs e) {
			if (DataCollectedAndValidated())
			{
				((Button)sender).Enabled = false;
				AsyncSaveCloseTask("Close Task");
			}
		}

		bool DataCollectedAndValidated() {
			bool returnvalue = true;
			// Copies the comment boxes into TaskToClose, so the load in OnStart must already have
			// built it through HandleCommonResponse.
			TaskToClose.ClosingComment = FindViewById<EditText>(Resource.Id.txtCloseComments).Text;
			// The work-order closing comment is read only for the last open task, the same case in
			// which HandleCommonResponse shows that input.
			if (TaskToClose.CurrentLastOpenTask)
			{
				TaskToClose.HeaderClosingComments = FindViewById<EditText>(Resource.Id.txtWOClosingComments).Text;
			}
			return returnvalue;
		}

		public async void AsyncSaveCloseTask(string waitmessage)
		{
			// The dialog is kept in pb so that the success handlers and resetscreen can dismiss
			// it.
			pb = new ProgressDialog(this);
			pb.Indeterminate = true;
			pb.SetProgressStyle(ProgressDialogStyle.Spinner);
			pb.SetTitle("Saving " + waitmessage + " Data.");
			pb.SetMessage("Please wait...");
			pb.Show();

			// Each branch resets the screen only when its save returns false; on success the
			// response handler has already dismissed the spinner and navigated away.
			if(CommonFunctions.UseMingle(this))
			{
				if (await SaveTimeOnTaskIONAPI() == false) {
					resetscreen();
				}
			}		
			else		
			{
				if (await SaveTimeOnTask() == false)
				{
					resetscreen();
				}
			}
		}

		/// <summary>
		/// Shows sMessage, which holds the error text set by the failed save, and enables the save
		/// button again.
		/// </summary>
		public void resetscreen()
		{
			if (pb != null)
				pb.Dismiss();
			FindViewById<Button>(Resource.Id.btnsaveclose).Enabled = true;
			CommonFunctions.ShowMessage(sMessage, this);
		}

		public async Task<bool> SaveTimeOnTask()
		{
			try
			{
				HttpWebRequest httpReq = null;
				// Posts to the WO resource with actionType=ct, sending the session cookies to the
				// configured base URL.
				httpReq = XPlatCommon.PELDEVIOWebRequest("POST", "WO", "actionType=ct", "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(this));

				// The body must be written and the stream closed before GetResponseAsync sends the
				// request.
				using (StreamWriter sw = new StreamWriter(httpReq.GetRequestStream()))
				{
					string postData = workOrders.GetTasksJSON(TaskToClose);
					sw.Write(postData);
					sw.Close();
				}
				HttpWebResponse httpRes = (HttpWebResponse)await httpReq.GetResponseAsync();
				if (CommonFunctions.SessionIsNotValid(httpRes))
				{
					// Dismissing the message sends the user to login, and the false result still
					// makes the caller run resetscreen.
					CommonFunctions.ShowMessage("Invalid session.", this).DismissEvent += (object sender, EventArgs e) => { CommonFunctions.RedirectToLogin(this); };
					return false;
				}
				else
				{
					return (ProcessResponse(httpRes));
				}
			}
			catch (System.Exception ex)
			{
				bool gotologin = false;
				// The error text is stored so that resetscreen can show it.
				sMessage = CommonFunctions.GetErrorMessage(ex, ref gotologin);
				return false;
			}
		}

		/// <summary>
		/// Returns false when reading the response fails, so the caller runs resetscreen and shows
		/// the error text stored in sMessage.
		/// </summary>
		public bool ProcessResponse(HttpWebResponse httpRes)
		{
			try
			{
				// The body is read in full into sMessage, but on success it is not shown because
				// the activity navigates away right after.
				var sr = new StreamReader(httpRes.GetResponseStream());
				string responsedata = sr.ReadToEnd();
				httpRes.Close();
				sMessage = responsedata;
				if(pb != null)
					pb.Dismiss();
				GoBackManageTasks();
				return true;
			}
			catch (System.Exception ex)
			{
				bool gotologin = false;
				sMessage = CommonFunctions.GetErrorMessage(ex, ref gotologin);
				return false;
			}
		}

		public async Task<bool> SaveTimeOnTaskIONAPI()
		{
			try
			{
				string path = "/WO?actionType=ct";
				string content = workOrders.GetTasksJSON(TaskToClose);

				// PostAuthorizedData returns the reply text; a null reply is treated as a failed
				// save.
				string res = await XPlatCommon.PostAuthorizedData(path, XPlatCommon.HttpContentTypes.JSON, content, "POST");

				if (res != null)
				{
					return (ProcessResponseIONAPI(res.ToString()));
				}
				else
					return false;
			}
			catch (System.Exception ex)
			{
				bool gotologin = false;
				sMessage = CommonFunctions.GetErrorMessage(ex, ref gotologin);
				return false;
			}
		}

		/// <summary>
		/// Same contract as ProcessResponse: it returns false when handling the reply fails. The
		/// response text is kept in sMessage, but it is not displayed on success.
		/// </summary>
		public bool ProcessResponseIONAPI(string resString)
		{
			try
			{
				sMessage = resString;
				if (pb != null)
					pb.Dismiss();
				GoBackManageTasks();
				return true;
			}
			catch (System.Exception ex)
			{
				bool gotologin = false;
				sMessage = CommonFunctions.GetErrorMessage(ex, ref gotologin);
				return false;
			}
		}

		void GoBackManageTasks() {
			var tasksmanage = new Intent(this, typeof(ManageTasks));
			// ClearTop brings an existing ManageTasks to the front and finishes the activities
			// above it, this one included, so Back does not return to the closed task.
			tasksmanage.AddFlags(ActivityFlags.ClearTop);
			StartActivity(tasksmanage);
		}



		protected override void OnStart()
		{
			base.OnStart();
			// This runs on every start, so coming back to this screen reloads the task and
			// rebuilds TaskToClose.
			if (CommonFunctions.UseMingle(this))
			{
				SetupScreenIONAPI();
			}
			else
			{
				SetupScreen();
			}
		}

		void HandleCommonResponse(JsonValue obj)
		{
			// Replaces TaskToClose with a new object parsed from the server JSON, then stamps the
			// intent keys on it so the later save refers to the same header, detail and employee.
			TaskToClose = new WorkOrders().GetTaskDetails(obj);
			TaskToClose.EmployeeGUID = EmpKey;
			TaskToClose.DetailGUID = DKey;
			TaskToClose.HeaderGUID = HKey;
			CommonFunctions.SetFieldValue(this, Resource.Id.txtCloseEmpInfo, (TaskToClose.EmployeeFirst + " " + TaskToClose.EmployeeLast + " (" + TaskToClose.EmployeeId + ")").ToUpper(), "textview");
			CommonFunctions.SetFieldValue(this, Resource.Id.txtClosingWoTitle, TaskToClose.WOTitle, "textview");
			CommonFunctions.SetFieldValue(this, Resource.Id.txtTaskClosingTitle, TaskToClose.TaskTitle, "textview");
			// DateTime.Parse reads the ClosedOnDate string with the current culture, and text it
			// cannot parse throws into the caller's catch.
			closedate = DateTime.Parse(TaskToClose.ClosedOnDate);
			closetime = TaskToClose.ClosedOnDateTime;
			UpdateCloseDate();
			UpdateCloseTime();
			// The work-order closing comment box and its divider are shown only for the last open
			// task.
			if (TaskToClose.CurrentLastOpenTask)
			{
				FindViewById<LinearLayout>(Resource.Id.llClsWoInput).Visibility = ViewStates.Visible;
				FindViewById<View>(Resource.Id.viewWOComments).Visibility = ViewStates.Visible;
			}
			
		}

		void HandleResponseIONAPI(string responsemessage)
		{
			LinearLayout llFullScreen = FindViewById<LinearLayout>(Resource.Id.llClosetask);
			try
			{
				// On this path, a reply of exactly "unauthorized" means the session has expired.
				if (responsemessage != null && responsemessage == "unauthorized")
				{
					CommonFunctions.ShowMessage("Invalid session.", this).DismissEvent += (object sender, EventArgs e) => { CommonFunctions.RedirectToLogin(this); };
				}
				else
				{
					// JsonValue.Parse throws on malformed text, and the catch below then hides the
					// busy overlay and shows the error.
					JsonValue obj = JsonValue.Parse(responsemessage);
					if (obj != null)
						HandleCommonResponse(obj);
					llFullScreen.Visibility = ViewStates.Visible;
				}
			}
			catch (System.Exception ex)
			{
				bool gotologin = false;
				if (llBusyView != null)
					llBusyView.Visibility = ViewStates.Gone;
				sMessage = CommonFunctions.GetErrorMessage(ex, ref gotologin);
				CommonFunctions.ShowMessage(sMessage, this).DismissEvent += (object sender, EventArgs e) =>
				{
					if (gotologin)
						CommonFunctions.RedirectToLogin(this);
				};
			}
		}

		async void SetupScreen()
		{
			llBusyView = null;
			// The busy overlay covers the screen until the load finishes or fails.
			llBusyView = (FindViewById(Resource.Id.llBusyDimmer) as LinearLayout);
			llBusyView.Visibility = ViewStates.Visible;
			LinearLayout llFullScreen = FindViewById<LinearLayout>(Resource.Id.llClosetask);
			SetupScreenCommon();
			try
			{
				// An employee key equal to the empty GUID string skips the load, hides the form
				// and shows the no-authorization panel.
				if (EmpKey != Guid.Empty.ToString())
				{
					//employee details
					HttpWebResponse httpRes1 = (HttpWebResponse)await XPlatCommon.PELDEVIOWebRequest("GET", "WO", "WOKeyGUID=" + HKey + "&empguid=" + EmpKey + "&WODetailKey=" + DKey, "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(this)).GetResponseAsync();
					if (CommonFunctions.SessionIsNotValid(httpRes1))
					{
						CommonFunctions.ShowMessage("Invalid session.", this).DismissEvent += (object sender, EventArgs e) => { CommonFunctions.RedirectToLogin(this); };
						return;
					}
					var sr1 = new StreamReader(httpRes1.GetResponseStream());
					string responsedata1 = sr1.ReadToEnd();
					httpRes1.Close();
					var obj = JsonValue.Parse(responsedata1);
					if (obj != null)
						HandleCommonResponse(obj);

					llFullScreen.Visibility = ViewStates.Visible;

				}
				else
				{
					llFullScreen.Visibility = ViewStates.Gone;
					FindViewById<LinearLayout>(Resource.Id.llNoAuthorization).Visibility = ViewStates.Visible;
				}

				llBusyView.Visibility = ViewStates.Gone;
			}
			catch (System.Exception ex)
			{
				llBusyView.Visibility = ViewStates.Gone;
				bool gotologin = false;
				CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(ex, ref gotologin), this).DismissEvent += (object sender, EventArgs e) =>  { if (gotologin) CommonFunctions.RedirectToLogin(this); };
			}
		}

		/// <summary>
		/// Both load paths share this step, which styles the date and time rows and wires their
		/// taps to the pickers.
		/// </summary>
		private void SetupScreenCommon() {
			View viewclosedate = FindViewById(Resource.Id.llDateSelectClose);
			View viewclosetime = FindViewById(Resource.Id.llTimeSelectClose);
			viewclosedate.SetBackgroundResource(Resource.Drawable.background_border_blue);
			viewclosedate.Click += new EventHandler(CloseDateClicked);
			viewclosetime.SetBackgroundResource(Resource.Drawable.background_border_blue);
			viewclosetime.Click += new EventHandler(CloseTimeClicked);
			CommonFunctions.CustomizeActionBar(this, "Close Task", true);
		}


		async void SetupScreenIONAPI()
		{
			bool gotologin;
			llBusyView = null;
			llBusyView = (FindViewById(Resource.Id.llBusyDimmer) as LinearLayout);
			llBusyView.Visibility = ViewStates.Visible;
			LinearLayout llFullScreen = FindViewById<LinearLayout>(Resource.Id.llClosetask);
			SetupScreenCommon();

			sMessage = "";
			try
			{
				if (EmpKey != System.Guid.Empty.ToString())
				{
					string res = await XPlatCommon.GetAuthorizedData("/WO?WOKeyGUID=" + HKey + "&empguid=" + EmpKey + "&WODetailKey=" + DKey);
		
					// When res is null nothing is parsed, but the overlay is still hidden below.
					if (res != null)
					{
						HandleResponseIONAPI(res);
					}
				}
				else
				{
					llFullScreen.Visibility = ViewStates.Gone;
					FindViewById<LinearLayout>(Resource.Id.llNoAuthorization).Visibility = ViewStates.Visible;
				}

				llBusyView.Visibility = ViewStates.Gone;
			}
			catch (System.Exception ex)
			{
				llBusyView.Visibility = ViewStates.Gone;
				gotologin = false;
				sMessage = CommonFunctions.GetErrorMessage(ex, ref gotologin);
				CommonFunctions.ShowMessage(sMessage, this).DismissEvent += (object sender, EventArgs e) => { if (gotologin) CommonFunctions.RedirectToLogin(this); };
			}
		}

		void UpdateCloseDate()
		{
			// MM/dd/yyyy pads the month and day to two digits each.
			CommonFunctions.SetFieldValue(this, Resource.Id.txtCloseDate, string.Format("{0:MM/dd/yyyy}", closedate), "textview");
		}

		void UpdateCloseTime()
		{
			// hh:mm tt gives a 12-hour clock with AM/PM, so 14:05 shows as 02:05 PM.
			CommonFunctions.SetFieldValue(this, Resource.Id.txtCloseTime, string.Format("{0:hh:mm tt}", closetime), "textview");
		}

		void OnDateSet(object sender, DatePickerDialog.DateSetEventArgs e) // --called when OK IS selected
		{
		}

		void OnTimeSet(object sender, TimePickerDialog.TimeSetEventArgs e) // --called when OK IS selected
		{
		}

		void OnTimeDialogDone(object sender, DialogClickEventArgs e) {
			// Starting from the stored close date-time changes only the clock part: a stored 09:00
			// with the picker at 16:30 becomes the same day at 16:30:00.
			tempCloseTime = TaskToClose.ClosedOnDateTime;
			TimeSpan mytime = new TimeSpan((int)tp.CurrentHour, (int)tp.CurrentMinute, 0);
			tempCloseTime = tempCloseTime.Date + mytime;
			closetime = tempCloseTime;
			TaskToClose.ClosedOnDateTime = closetime;
			UpdateCloseTime();
		}

		void OnDateDialogDone(object sender, DialogClickEventArgs e) {
			// Takes the picked day and keeps the stored hour, minute and DateTimeKind; seconds and
			// milliseconds become zero.
			closedate = ((DatePickerDialog)sender).DatePicker.DateTime;
			TaskToClose.ClosedOnDateTime = new DateTime(closedate.Year, closedate.Month, closedate.Day, TaskToClose.ClosedOnDateTime.Hour, TaskToClose.ClosedOnDateTime.Minute, 0, 0, TaskToClose.ClosedOnDateTime.Kind);
			UpdateCloseDate();
		}

		void OnDateDialogCancel(object sender, DialogClickEventArgs e) {
			((Dialog)sender).Cancel();
			// Removing dialog 0 makes the next ShowDialog(0) run OnCreateDialog again, so the
			// picker reopens at closedate and not at the cancelled choice.
			RemoveDialog(0);
		}

		void OnTimeDialogCancel(object sender, DialogClickEventArgs e) {
			((Dialog)sender).Cancel();
			RemoveDialog(1);
		}

		protected override Dialog OnCreateDialog(int id) {
			// Id 0 builds the date picker and id 1 builds a time picker; any other id yields null.
			switch (id)
			{
				case 0:       //date
					DatePickerDialog adateDialog = new DatePickerDialog(this, OnDateSet, closedate.Year, closedate.Month - 1, closedate.Day); //month is zero-indexed, so remove 1
					// The date is applied by this Done button, not by the picker's own set
					// callback.
					adateDialog.SetButton("Done", OnDateDialogDone);
					adateDialog.SetButton2("Cancel", OnDateDialogCancel);
					return adateDialog;

				case 1:      // time
					TimePickerDialog atimeDialog = new TimePickerDialog(this, OnTimeSet, closetime.Hour, closetime.Minute, false);  //false = 12hour, true=24hour  
					atimeDialog.SetButton2("Cancel", OnTimeDialogCancel);
					return atimeDialog;
			}
			return null;
		}

		void CloseDateClicked(object sender, EventArgs e) {
			ShowDialog(0);
		}

		void CloseTimeClicked(object sender, EventArgs e) {
			// The time picker is built through CommonFunctions.QTTimePickerDialog and starts at
			// the stored close hour and minute.
			tp = new TimePicker(this);
			var builder = CommonFunctions.QTTimePickerDialog(tp, TaskToClose.ClosedOnDateTime.Hour, TaskToClose.ClosedOnDateTime.Minute, this, "Specify Close Time");
			builder.SetNegativeButton("Cancel", OnTimeDialogCancel);
			builder.SetPositiveButton("Done", OnTimeDialogDone);
			builder.Show();
		}
	}
}

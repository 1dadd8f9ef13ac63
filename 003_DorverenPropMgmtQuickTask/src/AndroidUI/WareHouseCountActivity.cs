/*
 * Shows one warehouse physical count, picked by the "warehouseid" intent extra, and lets the user
 * edit and then save, apply or delete it. InitializeScreen loads the record through one of two
 * transports, chosen by CommonFunctions.UseMingle. SetupScreenIONAPI with HandleResponse is one;
 * SetupScreen is the other. Either way, the JSON is merged into CurrentData and drawn by
 * DefaultInFields and CreateListViewAdapter. Item edits come back from WarehouseItemCountActivity,
 * and the date picker and document field also write into CurrentData, the single shared record.
 * Saving serializes all of CurrentData and posts it with an action. A successful post ends in
 * resetscreen(true), which returns to WarehouseList.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Json;
using System.Net;
using System.Text;
using System.Linq;
using System.Globalization;
using System.Runtime.Serialization.Json;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Database;
using Android.Provider;
using Android.Content.Res;

using Android.Text;
using System.Threading.Tasks;

using Dorveren.PropMgmt.QuickTask.Model;
using Dorveren.PropMgmt.QuickTask.Shared;
using Dorveren.PropMgmt.QuickTask.AndroidUI;

using static Android.Views.GestureDetector;
using Android.Text.Method;
using Android.Content.PM;

namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
	/// <summary>
	/// The activity label is empty because the action bar title is set at run time through
	/// CommonFunctions.CustomizeActionBar.
	/// </summary>
	[Activity(Label = "")]
	public class WareHouseCountActivity : QuickTaskBaseActivity, PopupMenu.IOnMenuItemClickListener
	{
		#region - data -
		string NavBarTitle = "";

		/// <summary>
		/// Request code for the item editor; OnActivityResult merges results only when they carry
		/// this code.
		/// </summary>
		private const int WH_ITEM_EDIT_REQUEST = 0;
		/// <summary>
		/// Dialog id for the accounting-date picker, matched in OnCreateDialog, OnDateDialogDone
		/// and UpdateDate. It shares the value 0 with WH_ITEM_EDIT_REQUEST, but dialog ids and
		/// activity request codes are separate Android id spaces.
		/// </summary>
		private const int ACCOUNTING_DATE = 0;

		IMenuItem mnuMORE;
		View menuanchor;
		PopupMenu ActionsOnActivityMenu;

		/// <summary>
		/// The count being edited: the server detail is merged into it, user edits change it in
		/// place, and every save serializes it whole.
		/// </summary>
		public WarehousePC CurrentData = new WarehousePC();
		/// <summary>
		/// Points at CurrentData.Items once CreateListViewAdapter has run.
		/// </summary>
		public List<PCWarehouseItem> ItemsData = new List<PCWarehouseItem>();
		WarehouseService WHSvc = new WarehouseService();

		/// <summary>
		/// WHKeyGUID is sent in the load query and handed back to WarehouseList. AddEditView is set
		/// to "E" in InitializeScreen, and the save methods post only in their "E" branch.
		/// </summary>
		private string WHKeyGUID, AddEditView;
		public string Mode = "A";
		/// <summary>
		/// Error text collected by the save paths and shown by resetscreen. It is cleared at the
		/// start of each save so that an old error is not shown again.
		/// </summary>
		private string sMessage = "";
		/// <summary>
		/// Modal spinner created anew for each save and dismissed in resetscreen.
		/// </summary>
		ProgressDialog pb;

		/// <summary>
		/// Loading panel; it is shown while the record loads and hidden once the form is filled or
		/// an error is shown.
		/// </summary>
		LinearLayout llBusyView;
		private LinearLayout whitemsscreen;
		#endregion

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			SetContentView(Resource.Layout.warehousecountform);
			// Keeps the soft keyboard closed when the form opens, even though the document id
			// field is editable.
			this.Window.SetSoftInputMode(SoftInput.StateHidden | SoftInput.StateAlwaysHidden);

			// Uses a transparent resource as the action bar icon, so no app icon is drawn.
			this.ActionBar.SetIcon(Android.Resource.Color.Transparent);

			this.InitializeScreen();
		}

		/// <summary>
		/// OnCreate does not await this async void method, so the activity finishes creating while
		/// the record loads. InitializeWarehousePC prepares CurrentData with the key before
		/// GetWarehousePCDetail merges the server detail into it.
		/// </summary>
		private async void InitializeScreen()
		{
			WHKeyGUID = Intent.GetStringExtra("warehouseid");
			AddEditView = "E";
			Mode = AddEditView;

			this.WHSvc.InitializeWarehousePC(WHKeyGUID, this.CurrentData, "");

			this.llBusyView = null;
			this.llBusyView = FindViewById(Resource.Id.loadingPanel) as LinearLayout;
			this.whitemsscreen = this.FindViewById<LinearLayout>(Resource.Id.whitemsscreen);

			this.llBusyView.Visibility = ViewStates.Visible;

			// LoadPolicyData returns true from its try block, so the setup below runs.
			bool loadpolicy = await this.LoadPolicyData();

			if (loadpolicy)
			{
				if (this.AddEditView == null)
					this.AddEditView = "A";

				CommonFunctions.CustomizeActionBar(this, "Physical Counts", false);

				// For "E" the record is fetched from the server. The other branch shows an empty
				// form at once and hides the context-menu anchor.
				if (this.AddEditView == "E")
				{
					if (CommonFunctions.UseMingle(this))
						this.SetupScreenIONAPI();
					else
						this.SetupScreen();
				}
				else
				{
					this.whitemsscreen.Visibility = ViewStates.Visible;
					this.llBusyView.Visibility = ViewStates.Gone;

					this.FindViewById<View>(Resource.Id.contextmenuanchor).Visibility = ViewStates.Gone;

					CommonFunctions.CustomizeActionBar(this, "Physical Counts", false);
				}

				// SetupScreenIONAPI and SetupScreen are async void, so this runs right after their
				// request starts. The handlers are wired before the data arrives, and they work on
				// whatever CurrentData holds at the time.
				this.SetupScreenControls();
			}
		}

		/// <summary>
		/// If an exception reaches the catch, the message is shown. Dismissing it goes to login
		/// only when GetErrorMessage set gotologin.
		/// </summary>
		private async Task<bool> LoadPolicyData()
		{
			try
			{
				return true;
			}
			catch (Exception ex)
			{
				bool gotologin = false;
				sMessage = CommonFunctions.GetErrorMessage(ex, ref gotologin);

				CommonFunctions.ShowMessage(sMessage, this, false).DismissEvent += (sender, e) =>
				{
					if (gotologin == true)
						CommonFunctions.RedirectToLogin(this, "");

					return;
				};

				return false;
			}
		}

		/// <summary>
		/// Handles the text returned by GetAuthorizedData. The literal "unauthorized" means the
		/// session has ended: it shows a message and sends the user to login on dismiss. Any other
		/// text is parsed as the record's JSON.
		/// </summary>
		private void HandleResponse(string responsemessage)
		{
			try
			{
				if (responsemessage != null && responsemessage == "unauthorized")
				{
					CommonFunctions.ShowMessage("Invalid session.", this, false).DismissEvent += (sender, e) =>
					{
						CommonFunctions.RedirectToLogin(this, "");
					};
				}
				else
				{
					// JsonValue.Parse throws on text that is not JSON, and the catch below then
					// hides the busy panel and shows the error.
					JsonValue json = JsonValue.Parse(responsemessage);

					if (json != null)
					{
						// GetWarehousePCDetail's return value replaces CurrentData, so the fields
						// and the list below are drawn from the merged record.
						this.CurrentData = this.WHSvc.GetWarehousePCDetail(json, this.CurrentData);

						NavBarTitle = "Physical Counts";
						CommonFunctions.CustomizeActionBar(this, NavBarTitle, false);

						this.DefaultInFields();

						CreateListViewAdapter("items");

						this.whitemsscreen.Visibility = ViewStates.Visible;
						this.llBusyView.Visibility = ViewStates.Gone;
					}
				}

			}
			catch (Exception ex)
			{
				// Guards against the panel lookup having failed.
				if (this.llBusyView != null)
				{
					this.llBusyView.Visibility = ViewStates.Gone;
				}

				bool gotologin = false;
				sMessage = CommonFunctions.GetErrorMessage(ex, ref gotologin);
				CommonFunctions.ShowMessage(sMessage, this, false).DismissEvent += (sender, e) =>
				{
					if (gotologin == true)
						CommonFunctions.RedirectToLogin(this, "");

					return;
				};
			}
		}

		/// <summary>
		/// Loads the record through the authorized API helper with the query
		/// /WarehousePC?WHKeyGUID=key. Any reply that is not null goes to HandleResponse.
		/// </summary>
		private async void SetupScreenIONAPI()
		{
			sMessage = "";

			try
			{
				var apistatus = await XPlatCommon.GetAuthorizedData(string.Concat("/WarehousePC?WHKeyGUID=", WHKeyGUID));

				if (apistatus != null)
				{
					this.HandleResponse(apistatus);
				}
			}
			catch (Exception ex)
			{
				// Hides the spinner so the error message is not shown over a loading screen.
				this.llBusyView.Visibility = ViewStates.Gone;

				bool gotologin = false;
				sMessage = CommonFunctions.GetErrorMessage(ex, ref gotologin);

				CommonFunctions.ShowMessage(sMessage, this, false).DismissEvent += (sender, e) =>
				{
					if (gotologin == true)
						CommonFunctions.RedirectToLogin(this, "");

					return;
				};
			}
		}

		/// <summary>
		/// Copies CurrentData into the form. The warehouse shows as "Description (ID)", for example
		/// "Main (WH01)". The accounting date is redrawn month-first, and an empty or null date
		/// leaves the field as it is.
		/// </summary>
		private void DefaultInFields()
		{
			CommonFunctions.SetFieldValue(this, Resource.Id.warehouseid, String.Concat(CurrentData.WarehouseDescription, " (", CurrentData.WarehouseID, ")"), "textview");
			CommonFunctions.SetFieldValue(this, Resource.Id.documentid, CurrentData.DocumentID, "edittext");

			if ((CurrentData.AccountingDate ?? "") != "")
				CommonFunctions.SetFieldValue(this, Resource.Id.accountingdate, DateTime.Parse(CurrentData.AccountingDate).ToString("MM/dd/yyyy"), "textview");

			// The Post to GL switch is set only when the warehouse values inventory; the rows
			// below are shown or hidden on the same flag.
			if (CurrentData.ValueInventory)
				CommonFunctions.SetFieldValue(this, Resource.Id.warehousecount_postToGl, CurrentData.PostToGL ? "Y" : "N", "switch");

			if (CurrentData.ValueInventory == false)
			{
				this.FindViewById(Resource.Id.whcouaccould).Visibility = ViewStates.Gone;
				this.FindViewById(Resource.Id.whcouaccoulddesc).Visibility = ViewStates.Gone;
			}
			else
			{
				this.FindViewById(Resource.Id.whcouaccould).Visibility = ViewStates.Visible;
				this.FindViewById(Resource.Id.whcouaccoulddesc).Visibility = ViewStates.Visible;
			}
		}

		/// <summary>
		/// Wires the form's input. Tapping the date row opens the ACCOUNTING_DATE dialog. Every
		/// keystroke in the document id is copied into CurrentData through FieldTextChanged. The
		/// save button validates and then posts with action "edit".
		/// </summary>
		private void SetupScreenControls()
		{
			var btnphyCountDate = this.FindViewById<LinearLayout>(Resource.Id.whc_accdatebtn);
			btnphyCountDate.SetBackgroundResource(Resource.Drawable.selector);

			btnphyCountDate.Click += (sender, e) =>
			{
				ShowDialog(ACCOUNTING_DATE);
			};

			var whcntdoc = this.FindViewById<EditText>(Resource.Id.documentid);
			whcntdoc.TextChanged += (sender, e) =>
			{
				this.FieldTextChanged("whcount_documentid", ((EditText)sender).Text);
			};

			View btnWhenDone = this.FindViewById<Button>(Resource.Id.cmdSave);
			btnWhenDone.Click += this.SaveWarehouseCountingData;
		}

		/// <summary>
		/// Only Ok results are merged. The editor returns the whole item as JSON along with the
		/// index it was given, but only the four count fields are copied back, so the item's other
		/// properties keep their loaded values.
		/// </summary>
		protected override void OnActivityResult(int requestCode, [GeneratedEnum] Android.App.Result resultCode, Intent data)
		{
			string id = "", value = "";
			string response = "";

			if (resultCode == Result.Ok)
			{
				id = data.GetStringExtra("id");
				value = data.GetStringExtra("value");

				if (requestCode == WH_ITEM_EDIT_REQUEST)
				{
					response = data.GetStringExtra("pcitemobject");

					var ser = new DataContractJsonSerializer(typeof(PCWarehouseItem));
					// The item editor returns the item as JSON text, decoded as UTF-8 so that
					// non-ASCII characters survive the round trip.
					var stream = new MemoryStream(Encoding.UTF8.GetBytes(response));
					PCWarehouseItem editeditem = (PCWarehouseItem)ser.ReadObject(stream);

					// The index defaults to -1 when the extra is missing, and in that case nothing
					// is merged.
					int itemidx = data.GetIntExtra("currentitemindex", -1);

					if (itemidx != -1)
					{
						// The item is changed in place inside CurrentData.Items, which is why the
						// list is rebuilt with a new adapter afterwards.
						this.CurrentData.Items[itemidx].PhysicalCountUnitCost = editeditem.PhysicalCountUnitCost;
						this.CurrentData.Items[itemidx].NewQuantitySet = editeditem.NewQuantitySet;
						this.CurrentData.Items[itemidx].NewQuantity = editeditem.NewQuantity;
						this.CurrentData.Items[itemidx].AdjustmentQuantity = editeditem.AdjustmentQuantity;

						this.CreateListViewAdapter("items");
					}
				}
				
			}
		}

		#region - screen control event -

		/// <summary>
		/// Binds CurrentData.Items to the list for the "items" focus area; any other value does
		/// nothing. Exceptions are only logged, so a failed bind leaves the previous list on
		/// screen.
		/// </summary>
		private void CreateListViewAdapter(string focusarea)
		{
			try
			{
				View contextualmenuanchor = null;

				if (focusarea != null && focusarea == "items")
				{
					var itemslistview = FindViewById(Resource.Id.whccouitempdetail) as ListView;
					var param = (LinearLayout.LayoutParams)itemslistview.LayoutParameters;

					contextualmenuanchor = this.FindViewById<View>(Resource.Id.contextmenuanchor);

					ItemsData = this.CurrentData.Items;

					if (ItemsData != null)
					{
						// The list height is set to 43 DIPs per row. For example, 5 items pass 215
						// to DIPs_in_IntValue, and the result becomes the layout height.
						int listsize = CommonFunctions.DIPs_in_IntValue((ItemsData.Count * 43), this);
						param.Height = listsize;

						itemslistview.Adapter = new PCWarehouseItemListAdapter(this, ItemsData);
						// The handler is removed before it is added, so a rebuilt list keeps one
						// ItemClick handler and one tap starts the item editor once.
						itemslistview.ItemClick -= new EventHandler<AdapterView.ItemClickEventArgs>(this.WH_ItemEdit);
						itemslistview.ItemClick += new EventHandler<AdapterView.ItemClickEventArgs>(this.WH_ItemEdit);

						this.RegisterForContextMenu(itemslistview);

						// The context-menu anchor is shown only when there is at least one item.
						if (ItemsData.Count > 0)
							contextualmenuanchor.Visibility = ViewStates.Visible;
						else
							contextualmenuanchor.Visibility = ViewStates.Gone;
					}
					else
					{
						contextualmenuanchor.Visibility = ViewStates.Gone;
					}
				}
			}
			catch (Exception ex)
			{
				Android.Util.Log.WriteLine(Android.Util.LogPriority.Error, "QuickTask", ex.Message);
			}
		}

		/// <summary>
		/// Serializes the tapped item to JSON and opens WarehouseItemCountActivity. The list
		/// position is passed along, and OnActivityResult uses it to write the edited counts back
		/// into the same item.
		/// </summary>
		private void WH_ItemEdit(object sender, AdapterView.ItemClickEventArgs e)
		{
			Intent intent = new Intent(this, typeof(WarehouseItemCountActivity));

			PCWarehouseItem currentitem = this.CurrentData.Items[e.Position];

			var stream = new MemoryStream();
			var ser = new DataContractJsonSerializer(typeof(PCWarehouseItem));
			ser.WriteObject(stream, currentitem);

			// Rewinds the stream after writing; without this, ReadToEnd would start at the end and
			// return an empty string.
			stream.Position = 0;
			StreamReader sr = new StreamReader(stream);

			var contentText = sr.ReadToEnd();

			intent.PutExtra("AddEditView", "edit");
			intent.PutExtra("pcitemobject", contentText);
			intent.PutExtra("currentitemindex", e.Position);

			intent.AddFlags(ActivityFlags.ClearTop);
			StartActivityForResult(intent, WH_ITEM_EDIT_REQUEST);
		}

		/// <summary>
		/// Maps a field key to a CurrentData property; keys not listed here are ignored.
		/// </summary>
		private void FieldTextChanged(string field, string sendertextvalue)
		{
			switch (field)
			{
				case "whcount_documentid":
					this.CurrentData.DocumentID = sendertextvalue;
					break;
			}
		}



		/// <summary>
		/// Android caches the dialog for each id and calls this only when it has no cached dialog.
		/// Cancel removes the cache, so the next open is rebuilt from the current AccountingDate.
		/// </summary>
		protected override Dialog OnCreateDialog(int id)
		{
			string date = "";

			switch (id)
			{
				case ACCOUNTING_DATE:
					date = this.CurrentData.AccountingDate;
					break;
			}

			// With no accounting date set, the picker opens on today. The stored date (the
			// server's, or the month-first one written by Done) parses under the invariant
			// culture, whatever the device culture.
			date = ((date ?? "") == "") ? string.Format(CultureInfo.InvariantCulture, "{0:MM/dd/yyyy}", DateTime.Now) : date;

			var pickerdate = DateTime.Parse(date, CultureInfo.InvariantCulture);

			// DatePickerDialog months are zero-based, so month 3 of the parsed date is passed as
			// 2.
			DatePickerDialog piker = new DatePickerDialog(this, OnDateSet, pickerdate.Year, pickerdate.Month - 1, pickerdate.Day);

			// The Done button reads the picker directly; OnDateSet is empty, and the date is
			// stored only through this handler.
			piker.SetButton("Done", (sender, e) => OnDateDialogDone(sender, id));
			piker.SetButton2("Cancel", (sender, e) => OnDateDialogCancel(sender, e));
			return piker;
		}

		/// <summary>
		/// Required by the DatePickerDialog constructor; it does nothing because the Done button
		/// handles the result.
		/// </summary>
		void OnDateSet(object sender, DatePickerDialog.DateSetEventArgs e)
		{ }

		/// <summary>
		/// Stores the picked date as invariant month-first text; month 3, day 5 becomes "03/05/"
		/// followed by the four-digit year. It then redraws the field.
		/// </summary>
		private void OnDateDialogDone(object sender, int dialogId)
		{
			var myDate = ((DatePickerDialog)sender).DatePicker.DateTime;
			string dateString = string.Format(CultureInfo.InvariantCulture, "{0:MM/dd/yyyy}", myDate);

			switch (dialogId)
			{
				case ACCOUNTING_DATE:
					CurrentData.AccountingDate = dateString;
					break;
			}

			UpdateDate(dialogId);
		}

		/// <summary>
		/// Closes the dialog and drops it from Android's cache so the next open rebuilds it.
		/// </summary>
		private void OnDateDialogCancel(object sender, DialogClickEventArgs e)
		{
			((Dialog)sender).Cancel();
			RemoveDialog(ACCOUNTING_DATE);
		}

		/// <summary>
		/// Redraws the date field from CurrentData.AccountingDate, parsed under the invariant
		/// culture.
		/// </summary>
		private void UpdateDate(int dialogId)
		{
			switch (dialogId)
			{
				case ACCOUNTING_DATE:
					CommonFunctions.SetFieldValue(this, Resource.Id.accountingdate, DateTime.Parse(CurrentData.AccountingDate, CultureInfo.InvariantCulture).ToString("MM/dd/yyyy"), "textview");
					break;
			}
		}

		private void SaveWarehouseCountingData(object sender, EventArgs e)
		{
			if (ValidateData())
				this.AsyncSaveWarehouseCountingData("Saving warehouse counts data.", "edit");

		}

		/// <summary>
		/// WHSvc returns an empty string when CurrentData is valid. The local sMessage hides the
		/// field of the same name, so this text is shown here only and not again by resetscreen.
		/// </summary>
		private bool ValidateData()
		{
			string sMessage = "";

			sMessage = this.WHSvc.ValidateWarehouseData(CurrentData);

			if (sMessage != "")
			{
				CommonFunctions.ShowMessage(sMessage, this, false);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Shows a modal spinner that cannot be cancelled, then posts through the same transport
		/// choice used for loading. On false, resetscreen(false) closes the spinner, shows sMessage
		/// and keeps the user's edits on screen. On true, the response handler has already called
		/// resetscreen(true).
		/// </summary>
		public async void AsyncSaveWarehouseCountingData(string waitmessage, string actionType)
		{
			sMessage = "";

			pb = new ProgressDialog(this);
			pb.Indeterminate = true;
			pb.SetProgressStyle(ProgressDialogStyle.Spinner);
			pb.SetTitle(waitmessage);
			pb.SetMessage("Please wait...");
			pb.SetCanceledOnTouchOutside(false);
			pb.SetCancelable(false);
			pb.Show();

			if (CommonFunctions.UseMingle(this))
			{
				if (await this.SaveWHDataIONAPI(actionType) == false)
					resetscreen(false);
			}
			else
			{
				if (await this.SaveWHData(actionType) == false)
					resetscreen(false);
			}
		}

		/// <summary>
		/// Closes the spinner and shows any pending sMessage. With goback set, it also returns to
		/// the warehouse list.
		/// </summary>
		public void resetscreen(bool goback = false)
		{
			if (pb != null)
				pb.Dismiss();

			if (sMessage != "")
				CommonFunctions.ShowMessage(sMessage, this, false);

			if (goback)
				GoBackToWarehouseList();
		}

		/// <summary>
		/// Posts the whole record to /WarehousePC?action=actionType, where the action is "edit",
		/// "apply" or "delete". PostToGL is read from the switch only when the warehouse values
		/// inventory and is false otherwise.
		/// </summary>
		public async Task<bool> SaveWHDataIONAPI(string actionType)
		{
			try
			{
				CurrentData.PostToGL = CurrentData.ValueInventory ? FindViewById<Switch>(Resource.Id.warehousecount_postToGl).Checked : false;

				var stream = new MemoryStream();
				var ser = new DataContractJsonSerializer(typeof(WarehousePC));
				ser.WriteObject(stream, this.CurrentData);

				stream.Position = 0;
				StreamReader sr = new StreamReader(stream);

				var jsonparam = sr.ReadToEnd();
				
				switch (this.AddEditView)
				{
					case "E":
						var editstatus = await XPlatCommon.PostAuthorizedData(string.Concat("/WarehousePC?action=", actionType), XPlatCommon.HttpContentTypes.JSON, jsonparam, "POST");

						// The helper answers an expired session or a refused request with the text
						// "unauthorized" or "badrequest" instead of throwing; like a missing reply,
						// that is a failure, so the screen stays with its edits and shows sMessage.
						if (editstatus == null || editstatus == "unauthorized" || editstatus == "badrequest")
						{
							sMessage = editstatus == "unauthorized" ? "Invalid session." : "The physical count was not updated.";
							return false;
						}

						// ProcessResponseIONAPI leaves through its finally block, which returns to
						// the list.
						this.ProcessResponseIONAPI();
						break;
					default:
						break;
				}

				return true;
			}
			catch (Exception ex)
			{
				bool gotologin = false;
				sMessage = CommonFunctions.GetErrorMessage(ex, ref gotologin);
				return false;
			}
		}

		/// <summary>
		/// Returns true, and its finally block runs resetscreen(true), which closes the spinner,
		/// shows any sMessage and then navigates back.
		/// </summary>
		public bool ProcessResponseIONAPI()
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
				this.resetscreen(true);
			}
		}



		/// <summary>
		/// Loads the record through a cookie-authenticated HttpWebRequest GET. An invalid session
		/// goes to login; otherwise the body is parsed and drawn the same way as in HandleResponse.
		/// </summary>
		private async void SetupScreen()
		{
			try
			{
				HttpWebResponse response = (HttpWebResponse)await
					XPlatCommon.PELDEVIOWebRequest(
						"GET", "WarehousePC", "WHKeyGUID=" + WHKeyGUID,
						"application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(this)).GetResponseAsync();

				if (CommonFunctions.SessionIsNotValid(response))
				{
					CommonFunctions.ShowMessage("Invalid session.", this, false).DismissEvent += (sender, e) =>
					{
						CommonFunctions.RedirectToLogin(this, "");
					};

					return;
				}

				// Reads the whole body before Close releases the response.
				var result = new StreamReader(response.GetResponseStream()).ReadToEnd();
				response.Close();
				JsonValue json = JsonValue.Parse(result);

				if (json != null)
				{
					this.CurrentData = this.WHSvc.GetWarehousePCDetail(json, this.CurrentData);

					NavBarTitle = "Physical Counts";
					CommonFunctions.CustomizeActionBar(this, NavBarTitle, false);

					this.DefaultInFields();

					CreateListViewAdapter("items");

					this.whitemsscreen.Visibility = ViewStates.Visible;
					this.llBusyView.Visibility = ViewStates.Gone;
				}
			}
			catch (Exception ex)
			{
				this.llBusyView.Visibility = ViewStates.Gone;

				bool gotologin = false;
				CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(ex, ref gotologin), this, false).DismissEvent += (sender, e) =>
				{
					if (gotologin == true)
						CommonFunctions.RedirectToLogin(this, "");

					return;
				};
			}
		}
		#endregion

		#region - data retrieval and saving -
		/// <summary>
		/// Sends the same JSON payload as SaveWHDataIONAPI, but as an HttpWebRequest POST with
		/// action=actionType.
		/// </summary>
		public async Task<bool> SaveWHData(string actionType)
		{
			try
			{
				CurrentData.PostToGL = CurrentData.ValueInventory ? FindViewById<Switch>(Resource.Id.warehousecount_postToGl).Checked : false;

				var stream = new MemoryStream();
				var ser = new DataContractJsonSerializer(typeof(WarehousePC));
				ser.WriteObject(stream, this.CurrentData);

				stream.Position = 0;
				StreamReader sr = new StreamReader(stream);

				var jsonparam = sr.ReadToEnd();

				HttpWebRequest httpReq = null;
				
				switch (this.AddEditView)
				{
					case "E":
						httpReq = XPlatCommon.PELDEVIOWebRequest(
						  "POST", "WarehousePC", "action=" + actionType,
						  "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(this));
						break;
					default:
						break;
				}

				// The body has to be written, and the stream closed, before GetResponseAsync sends
				// the request.
				using (var stremWriter = new StreamWriter(httpReq.GetRequestStream()))
				{
					stremWriter.Write(jsonparam);
					stremWriter.Close();
				}

					
				HttpWebResponse httpRes = (HttpWebResponse)await httpReq.GetResponseAsync();

				// On an invalid session it returns false, so the caller's resetscreen(false)
				// closes the spinner. sMessage is still empty, so only the session message shows.
				if (CommonFunctions.SessionIsNotValid(httpRes))
				{
					CommonFunctions.ShowMessage("Invalid session.", this, false).DismissEvent += (sender, e) =>
					{
						CommonFunctions.RedirectToLogin(this, "");
					};

					return false;
				}

				return this.ProcessResponse(httpRes);
			}
			catch (Exception ex)
			{
				bool gotologin = false;
				sMessage = CommonFunctions.GetErrorMessage(ex, ref gotologin);
				return false;
			}
		}

		/// <summary>
		/// Reads and drops the reply body, then closes the response. Its finally block runs
		/// resetscreen(true), so any read error placed in sMessage is shown before the list opens.
		/// </summary>
		public bool ProcessResponse(HttpWebResponse httpRes)
		{
			try
			{
				var result = new StreamReader(httpRes.GetResponseStream()).ReadToEnd();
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
				this.resetscreen(true);
			}
		}

		/// <summary>
		/// Opens WarehouseList with the key. With ClearTop, if WarehouseList is already in the
		/// task, the activities above it, including this one, are finished.
		/// </summary>
		private void GoBackToWarehouseList()
		{
			Intent intent;
			
			intent = new Intent(this, typeof(WarehouseList));

			intent.PutExtra("whkeyguid", this.WHKeyGUID);
			intent.AddFlags(ActivityFlags.ClearTop);
			StartActivity(intent);

		}

		#endregion

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			base.OnCreateOptionsMenu(menu);

			menu.FindItem(Resource.Id.action_overflow).SetVisible(true);
			// The overflow item's title is set to "Delete/Apply Physical Count"; its tap reaches
			// QTRightItemClicked.
			mnuMORE = menu.FindItem(Resource.Id.action_overflow).SetIcon(Resource.Drawable.ic_actions_overflow);
			this.mnuMORE.SetTitle("Delete/Apply Physical Count");

			return true;
		}

		public bool OnMenuItemClick(IMenuItem item)
		{
			return this.OnPopUpItemSelected(item);
		}

		/// <summary>
		/// action_modify maps to "apply" and action_complete to "delete"; every id returns true.
		/// </summary>
		public bool OnPopUpItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
				case Resource.Id.action_modify:
					this.ProcessAction("apply");
					return true;
				case Resource.Id.action_complete:
					this.ProcessAction("delete");
					return true;
			}

			return true;
		}

		/// <summary>
		/// "apply" validates before posting, while "delete" posts the record without validating it.
		/// </summary>
		private void ProcessAction(string actiontype)
		{
			switch (actiontype)
			{
				case "apply":
					if (this.ValidateData())
						AsyncSaveWarehouseCountingData("Applying warehouse counts data.", "apply");
					break;
				case "delete":
					AsyncSaveWarehouseCountingData("Deleting warehouse counts data.", "delete");
					break;
 
			}
		}

		/// <summary>
		/// The popup is built once, anchored to the overflow view, and reused on later taps.
		/// </summary>
		public override void QTRightItemClicked()
		{
			if (this.menuanchor == null)
				this.menuanchor = FindViewById(Resource.Id.action_overflow);

			if (this.ActionsOnActivityMenu == null)
			{
				this.ActionsOnActivityMenu = new PopupMenu(this, this.menuanchor);
				this.ActionsOnActivityMenu.Inflate(Resource.Menu.actionsonworkorder);
				this.ActionsOnActivityMenu.SetOnMenuItemClickListener(this);
			}

			this.ActionsOnActivityMenu.Show();
		}

	}
	/// <summary>
	/// Copies the item references into its own list when it is built, so a later change to
	/// CurrentData.Items needs a new adapter.
	/// </summary>
	public class PCWarehouseItemListAdapter : BaseAdapter<PCWarehouseItem>
	{
		Activity context;
		public List<PCWarehouseItem> ItemsData = new List<PCWarehouseItem>();

		public PCWarehouseItemListAdapter(Activity context, List<PCWarehouseItem> alldata)
		{
			this.context = context;

			for (int i = 0; i <= alldata.Count - 1; i++)
			{
				if (ItemsData == null)
					ItemsData = new List<PCWarehouseItem>();

				ItemsData.Add(alldata[i]);
			}

		}

		public override int Count
		{
			get { return ItemsData.Count; }
		}

		/// <summary>
		/// The row position doubles as the item id.
		/// </summary>
		public override long GetItemId(int position)
		{
			return position;
		}

		public override PCWarehouseItem this[int position]
		{
			get { return ItemsData[position]; }
		}

		/// <summary>
		/// Reuses convertView only when it is a LinearLayout. The header reads "SeqNo. ItemID:
		/// Description", for example "3. A100: Filter".
		/// </summary>
		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			PCWarehouseItem item = ItemsData[position];

			View view = convertView;
			if (convertView == null || !(convertView is LinearLayout))
				view = context.LayoutInflater.Inflate(Resource.Layout.eqmodellistshade, parent, false);

			(view.FindViewById(Resource.Id.groupheadertext) as TextView).SetText(item.SeqNo.ToString() + ". "+ item.ItemID + ": " + item.ItemDescription, TextView.BufferType.Normal);
						
			TextView  qtyValue = (view.FindViewById(Resource.Id.groupheaderstatus) as TextView);

			String qtyString = "";
			// An asterisk marks a quantity the user has set. For example, a NewQuantity of 1234
			// shows as "1,234*" under an English-US culture; otherwise OldQuantity is shown
			// without the asterisk.
			if (item.NewQuantitySet)
				qtyString = String.Format("{0:N0}", item.NewQuantity) + "*";
			else
				qtyString = String.Format("{0:N0}", item.OldQuantity);

			qtyValue.SetText(qtyString, TextView.BufferType.Normal);
					
			return view;
		}
	}

}

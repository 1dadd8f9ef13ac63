/*
 * Shows one invoice's header fields and its line items, fetched by the invoice GUID that the
 * starting intent carries. OnCreate reads the GUID and calls SetupScreen, which picks one of two
 * loaders by CommonFunctions.UseMingle. LoadInvoice sends a cookie-based GET to InvoiceApi itself,
 * while LoadInvoiceIONAPI fetches through XPlatCommon.GetAuthorizedData and passes the text to
 * HandleResponse. Either path turns the JSON into thisInvoice with InvoiceService, then
 * SetupInvoiceFields fills the text views and CreateListViewAdapter binds the lines before the
 * detail layout is made visible. Errors are shown as a message, and closing it goes to login when
 * GetErrorMessage sets its flag.
 */
using System;
using System.Net;
using System.IO;
using Android.App;
using Android.OS;
using Android.Widget;
using Android.Text;
using Android.Graphics;
using Xamarin.Forms.Platform.Android;
using Dorveren.IPM.QuickTask.DataAccess;
using Dorveren.PropMgmt.QuickTask.Shared;
using Dorveren.PropMgmt.QuickTask.Model;

namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
	[Activity(Label = "")]
	public class InvoiceAuthDetailActivity : QuickTaskBaseActivity
	{
        /// <summary>
        /// Set from the "InvoiceGUID" intent extra in OnCreate; it becomes null if the extra is
        /// absent.
        /// </summary>
        public string InvoiceGUID = "";
        private LinearLayout llBusyView;
        /// <summary>
        /// Replaced by the parsed invoice once a loader succeeds; until then it is an empty
        /// InvoiceData.
        /// </summary>
        public InvoiceData thisInvoice = new InvoiceData();
		/// <summary>
		/// The detail layout, made visible only after the fields and the line list have been
		/// filled.
		/// </summary>
		private LinearLayout invauthdetailscreen;
		private ListView invlineitemslistview;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			SetContentView(Resource.Layout.invoiceauthdetailscreen);

			ActionBar.SetIcon(Android.Resource.Color.Transparent);

            llBusyView = null;
            // Busy overlay shared by SetupScreen, both loaders and the line-list setup, which hide
            // it on their success or error paths.
            llBusyView = FindViewById(Resource.Id.llBusyView) as LinearLayout;

			invauthdetailscreen = FindViewById<LinearLayout>(Resource.Id.invauthdetailscreen);

            InvoiceGUID = Intent.GetStringExtra("InvoiceGUID");

            // Loading starts from OnCreate, so it runs once per activity instance and not again on
            // OnStart or OnResume.
            SetupScreen();
        }

		protected override void OnStart()
		{
            base.OnStart();
            CommonFunctions.CustomizeActionBar(this, "Invoice Details", true);
      	}

        void SetupScreen()
        {
			bool gotologin;

            llBusyView.Visibility = Android.Views.ViewStates.Visible;
            try
            {
                // UseMingle chooses the transport: the authorized-data path through
                // HandleResponse, or the direct web request with session cookies.
                if (CommonFunctions.UseMingle(this))
                {
                    LoadInvoiceIONAPI();
                }
                else
                {
                    LoadInvoice();
                }
                // Both loaders are async void and return to this point at their first await, so
                // the overlay is hidden while the request is still running. Exceptions raised
                // after that await are caught inside the loaders, not by the catch below.
                llBusyView.Visibility = Android.Views.ViewStates.Gone;
            }
            catch(Exception ex)
            {
                llBusyView.Visibility = Android.Views.ViewStates.Gone;
                gotologin = false;
                CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(ex, ref gotologin), this, false).DismissEvent += (sender, e) => {
                    if (gotologin)
                    {
                        CommonFunctions.RedirectToLogin(this, "");
                    }
                };
            }

        }
		void HandleResponse(string responsemessage)
		{
			
			try
			{
                // The literal "unauthorized" marks a rejected session. The handler on the
                // message's DismissEvent redirects once the user closes it, and the return stops
                // any parsing.
                if (responsemessage == "unauthorized")
                {
                    CommonFunctions.ShowMessage("Invalid session.", this, false).DismissEvent += (sender, e) => {
                        CommonFunctions.RedirectToLogin(this, "");
                    }; return;
                }
                
                else
                {
                    InvoiceData thisInvoiceData = new InvoiceData();
                    // GetInvoice receives the JSON text and a fresh InvoiceData. Its result
                    // becomes thisInvoice, which the two setup calls that follow read.
                    thisInvoice = new InvoiceService().GetInvoice(responsemessage, thisInvoiceData);

                    SetupInvoiceFields();

                    SetupInvoiceLineItemsListView();

                    invauthdetailscreen.Visibility = Android.Views.ViewStates.Visible;
                }
            }
            catch (Exception ex)
			{
				bool gotologin = false;

                // The null check lets this catch run even if the overlay was not found in the
                // layout.
                if (llBusyView != null)
                {
                    llBusyView.Visibility = Android.Views.ViewStates.Gone;
                }

                CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(ex, ref gotologin), this, false).DismissEvent += (sender, e) => {
                    if (gotologin)
                    {
                        CommonFunctions.RedirectToLogin(this, "");
                    }
                };
			}
		}
        private async void LoadInvoice()
        {
            try
            {
                string sWhere = "";

                // The GUID is percent-escaped so it travels as a single query value; a null GUID
                // throws here and ends in the catch below.
                sWhere = "invoiceguid=" + System.Uri.EscapeDataString(InvoiceGUID);

                HttpWebResponse resp;
                // Builds a GET against InvoiceApi carrying the where clause, the JSON content
                // type, the stored cookies and the server URL resolved for this activity.
                HttpWebRequest httpWebRequest = XPlatCommon.PELDEVIOWebRequest("GET", "InvoiceApi", sWhere, "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(this));

                resp = (HttpWebResponse)(await httpWebRequest.GetResponseAsync());
                // On an invalid session the user is told, is sent to login after closing the
                // message, and nothing is parsed.
                if (CommonFunctions.SessionIsNotValid(resp))
                {
                    CommonFunctions.ShowMessage("Invalid session.", this, false).DismissEvent += (sender, e) => {
                        CommonFunctions.RedirectToLogin(this, "");
                    }; return;
                }

                StreamReader reader = new StreamReader(resp.GetResponseStream());
                string content = reader.ReadToEnd();
                // The whole body is read into a string before the response is closed.
                resp.Close();

                InvoiceData thisInvoiceData = new InvoiceData();
                thisInvoice = new InvoiceService().GetInvoice(content, thisInvoiceData);

                SetupInvoiceFields();

                SetupInvoiceLineItemsListView();

                invauthdetailscreen.Visibility = Android.Views.ViewStates.Visible;
            }
            catch (Exception ex)
            {
                llBusyView.Visibility = Android.Views.ViewStates.Gone;

                bool gotologin = false;

                CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(ex, ref gotologin), this, false).DismissEvent += (sender, e) =>
                    {
                        if (gotologin)
                        {
                            CommonFunctions.RedirectToLogin(this, "");
                        }
                    };
            }
        }

        private async void LoadInvoiceIONAPI()
        {
            try
            {
                string sWhere = "";

                sWhere = "invoiceguid=" + System.Uri.EscapeDataString(InvoiceGUID);
                // The same query is sent as a relative path. A null result leaves the screen as it
                // is, and HandleResponse is not called.
                var response = await XPlatCommon.GetAuthorizedData("/InvoiceApi?" + sWhere);
                if (response != null) { HandleResponse(response); }
            }
            catch (Exception ex)
            {
                llBusyView.Visibility = Android.Views.ViewStates.Gone;

                bool gotologin = false;

                CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(ex, ref gotologin), this, false).DismissEvent += (sender, e) =>
                    {
                        if (gotologin)
                        {
                            CommonFunctions.RedirectToLogin(this, "");
                        }
                    };
            }
        }
        private void SetupInvoiceFields()
        {
            // A null invoice number shows as empty text.
            CommonFunctions.SetFieldValue(this, Resource.Id.txtInvNumber, thisInvoice.InvoiceID ?? "", "textview");

            // The month-first strings InvoiceService wrote are read back in the invariant culture
            // and shown in the device culture; an unparseable value throws to the caller's catch.
            CommonFunctions.SetFieldValue(this, Resource.Id.txtInvDate, thisInvoice.InvoiceDate == null ? "" : DateTime.Parse(thisInvoice.InvoiceDate.ToString(), System.Globalization.CultureInfo.InvariantCulture).ToString("MM/dd/yyyy"), "textview");

            // {0:C} uses the device culture's currency format; for example 1234.5 shows as
            // $1,234.50 under en-US.
            CommonFunctions.SetFieldValue(this, Resource.Id.txtInvAmount, String.Format("{0:C}", thisInvoice.InvoiceAmount), "textview");

            string sType = "";
            sType = thisInvoice.Type ?? "";

            // Type codes map to labels, and an empty or unrecognised code, including a null Type,
            // shows as Regular.
            switch (sType)
            {
                case "R":
                    sType = "Regular"; break;
                case "C":
                    sType = "Credit"; break;
                case "A":
                    sType = "Adjustment"; break;
                default:
                    sType = "Regular"; break;
            }

            CommonFunctions.SetFieldValue(this, Resource.Id.txtType, sType, "textview");

            CommonFunctions.SetFieldValue(this, Resource.Id.txtInvDesc, thisInvoice.InvoiceDesc, "textview");

            CommonFunctions.SetFieldValue(this, Resource.Id.txtInvDueDate, thisInvoice.DueDate == null ? "" : DateTime.Parse(thisInvoice.DueDate.ToString(), System.Globalization.CultureInfo.InvariantCulture).ToString("MM/dd/yyyy"), "textview");

            string sStatus = "";
            sStatus = thisInvoice.Status ?? "";

            // Status codes map the same way, but anything unrecognised, including a null Status,
            // shows as Unknown.
            switch (sStatus)
            {
                case "N":
                    sStatus = "Normal"; break;
                case "V":
                    sStatus = "Void"; break;
                case "P":
                    sStatus = "Paid"; break;
                case "R":
                    sStatus = "Partially Paid"; break;
                default:
                    sStatus = "Unknown"; break;
            }

            CommonFunctions.SetFieldValue(this, Resource.Id.txtStatus, sStatus, "textview");

            string sVendShortName = "";
            sVendShortName = thisInvoice.VendorShortName ?? "";

            CommonFunctions.SetFieldValue(this, Resource.Id.txtVendShortName, sVendShortName, "textview");

            string sVendAddress = "";
            // The two address lines are joined by a newline. A null VendorAddress2 adds nothing,
            // so "12 Main St" becomes "12 Main St\n".
            sVendAddress = thisInvoice.VendorAddress1 ?? "";
            sVendAddress += "\n";
            sVendAddress += thisInvoice.VendorAddress2;

            CommonFunctions.SetFieldValue(this, Resource.Id.txtVendAddress, sVendAddress, "textview");

            CommonFunctions.SetFieldValue(this, Resource.Id.txtVendCity, thisInvoice.VendorCity == null ? "" : thisInvoice.VendorCity, "textview");

            CommonFunctions.SetFieldValue(this, Resource.Id.txtVendState, thisInvoice.VendorState == null ? "" : thisInvoice.VendorState, "textview");

            CommonFunctions.SetFieldValue(this, Resource.Id.txtVendZip, thisInvoice.VendorZip == null ? "" : thisInvoice.VendorZip, "textview");
        }
        private void SetupInvoiceLineItemsListView()
        {
            CreateListViewAdapter();
        }
        private void CreateListViewAdapter()
        {
            try
            {
                // With no DetailData the line list is left unbound, and the overlay stays as the
                // caller left it.
                if (thisInvoice.DetailData != null)
                {
                    invlineitemslistview = FindViewById(Resource.Id.invoice_lineitems) as ListView;

                    var vLP = (LinearLayout.LayoutParams)invlineitemslistview.LayoutParameters;
                    // Each row is given 58 dp, converted to pixels for this device; for example 3
                    // lines give 174 dp. The list's height is set to hold every row.
                    int height = CommonFunctions.DIPs_in_IntValue((thisInvoice.DetailData.Count * 58), this);
                    vLP.Height = height;

                    invlineitemslistview.Adapter = new LineItemListAdapter(this, thisInvoice.DetailData);
                    llBusyView.Visibility = Android.Views.ViewStates.Gone;
                }
            }
            catch (Exception ex)
            {
                llBusyView.Visibility = Android.Views.ViewStates.Gone;
                // Failures here are only written to the console, so the header fields that were
                // already filled remain on screen.
                System.Console.WriteLine(ex.Message);
            }
        }
		protected override void OnResume()
		{
			base.OnResume();
		}
    }
}

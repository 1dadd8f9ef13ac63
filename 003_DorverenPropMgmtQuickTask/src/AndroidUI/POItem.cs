/*
 * Shows one purchase-order line item: its property, amount, expense code and description, plus
 * month-to-date and year-to-date bars comparing actual and budget. The line key comes from the
 * "poitemkeyguid" extra, and every OnStart fetches the line again. The fetch goes through
 * XPlatCommon.GetAuthorizedData when CommonFunctions.UseMingle is true and through a
 * PELDEVIOWebRequest GET otherwise. Both routes show a busy view while waiting, parse the reply
 * with PurchaseOrders.GetPOItemDetail, fill the same fields and call SetupItemGraphs twice. Errors
 * hide the busy view and show a message, and dismissing it goes to login only when GetErrorMessage
 * sets gotologin.
 */
using System;

using Android.App;
using Android.OS;
using Android.Widget;

using Dorveren.PropMgmt.QuickTask.Shared;
using Android.Views;
using Android.Content;
using Dorveren.PropMgmt.QuickTask.Model;
using Android.Util;

namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
    [Activity(Label = "")]
    public class POItem : QuickTaskBaseActivity
    {
        /// <summary>
        /// Key of the line item, sent as TranKeyGUID in both fetch routes.
        /// </summary>
        string sTranKeyGUID = "";
        /// <summary>
        /// Busy indicator, looked up again at the start of each fetch. It is hidden once the data
        /// is shown or an error is caught.
        /// </summary>
        LinearLayout llBusyView;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.poitem_layout);
            ActionBar.SetIcon(Android.Resource.Color.Transparent);
            sTranKeyGUID = Intent.GetStringExtra("poitemkeyguid");
        }
        protected override void OnStart()
        {
            base.OnStart();
            // Runs on every start, including a return from another screen, so the line is fetched
            // again each time.
            if (CommonFunctions.UseMingle(this))
            {
                SetupScreenIONAPI();
            }
            else
            {
            SetupScreen();
        }
        }
        /// <summary>
        /// Display step for the ION API route. The literal reply "unauthorized" marks an expired
        /// session, and any other text is parsed as the line item. Errors from parsing or from
        /// filling the views land in the catch, which hides the busy view if it was found.
        /// </summary>
        private void HandleResponseIONAPI(string responsemessage)
        {
            try
            {
                // In this case the busy view is left shown, and the login screen opens when the
                // message is dismissed.
                if (responsemessage == "unauthorized")
                {
                    Dialog Dialogview = CommonFunctions.ShowMessage("Invalid session.", this, false);
                    Dialogview.DismissEvent += (sender, e) => { CommonFunctions.RedirectToLogin(this, ""); };
                }
                else
                {
                    // want to get everything from the JSON array.
                    POLineItem polineItem = new PurchaseOrders().GetPOItemDetail(responsemessage);
                    llBusyView.Visibility = ViewStates.Gone;

                    LinearLayout mainview = FindViewById<LinearLayout>(Resource.Id.llmainview);
                    mainview.Visibility = ViewStates.Visible;

                    TextView tvProperty = FindViewById<TextView>(Resource.Id.tvProperty);
                    tvProperty.Text = polineItem.Property;
                    TextView tvAmount = FindViewById<TextView>(Resource.Id.tvAmount);
                    // "{0:C}" formats with the current culture's currency, so 1234.5 shows as
                    // $1,234.50 under en-US.
                    tvAmount.Text = string.Format("{0:C}", polineItem.LineItemAmt);
                    TextView tvDescription = FindViewById<TextView>(Resource.Id.tvExpenseCodeDesc);
                    tvDescription.Text = polineItem.ExpenseCodeDesc;
                    TextView tvGLAccount = FindViewById<TextView>(Resource.Id.tvExpenseCode);
                    tvGLAccount.Text = polineItem.ExpenseCode;
                    // The two calls are independent: each one sizes its own pair of bars and fills
                    // its own labels.
                    SetupItemGraphs("mtd", polineItem.MTDActual, polineItem.MTDBudget);
                    SetupItemGraphs("ytd", polineItem.YTDActual, polineItem.YTDBudget);
                    CommonFunctions.CustomizeActionBar(this, polineItem.TransDesc, true);
                }
            }
            catch (Exception exe)
            {
                bool gotologin = false;
                if (llBusyView != null)
                {
                    llBusyView.Visibility = ViewStates.Gone;
                }
                Dialog Dialogview = CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(exe, ref gotologin), this, false);
                Dialogview.DismissEvent += (sender, e) =>
                {
                    if (gotologin) { CommonFunctions.RedirectToLogin(this, ""); }
                };
            }     
        }
        /// <summary>
        /// Legacy route: a GET built by PELDEVIOWebRequest with the session cookies and the server
        /// URL from AMSIURL. The response is checked with SessionIsNotValid before the body is
        /// read. The display steps in the else branch repeat those in HandleResponseIONAPI, so a
        /// change to the shown fields needs making in both places.
        /// </summary>
        private async void SetupScreen()
        {
            llBusyView = null;
            // Assigned before the try so the catch can hide it.
            llBusyView = this.FindViewById(Resource.Id.llBusyView) as LinearLayout;
            llBusyView.Visibility = ViewStates.Visible;
            try
            {
                // ask for the PO line item.
                System.Net.HttpWebRequest request = XPlatCommon.PELDEVIOWebRequest("GET", "PO",
                                                                                    "TranKeyGUID=" + sTranKeyGUID,
                                                                                    "application/json",
                                                                                    CommonFunctions.GetCookies(),
                                                                                    CommonFunctions.AMSIURL(this));
                System.Net.HttpWebResponse response = (System.Net.HttpWebResponse) await request.GetResponseAsync();

                if (CommonFunctions.SessionIsNotValid(response))
                {
                    Dialog Dialogview = CommonFunctions.ShowMessage("Invalid session.", this, false);
                    Dialogview.DismissEvent += (sender, e) => { CommonFunctions.RedirectToLogin(this, ""); };
                }
                else
                {                 
                    var rep = response.GetResponseStream();
                    var reader = new System.IO.StreamReader(rep);
                    var output = reader.ReadToEnd();
                    // The body is read in full before the response is closed, and the parse works
                    // on that string.
                    response.Close();

                    // want to get everything from the JSON array.
                    POLineItem polineItem = new PurchaseOrders().GetPOItemDetail(output);
                    llBusyView.Visibility = ViewStates.Gone;

                    LinearLayout mainview = FindViewById<LinearLayout>(Resource.Id.llmainview);
                    mainview.Visibility = ViewStates.Visible;

                    TextView tvProperty = FindViewById<TextView>(Resource.Id.tvProperty);
                    tvProperty.Text = polineItem.Property;
                    TextView tvAmount = FindViewById<TextView>(Resource.Id.tvAmount);
                    tvAmount.Text = string.Format("{0:C}", polineItem.LineItemAmt);
                    TextView tvDescription = FindViewById<TextView>(Resource.Id.tvExpenseCodeDesc);
                    tvDescription.Text = polineItem.ExpenseCodeDesc;
                    TextView tvGLAccount = FindViewById<TextView>(Resource.Id.tvExpenseCode);
                    tvGLAccount.Text = polineItem.ExpenseCode;
                    SetupItemGraphs("mtd", polineItem.MTDActual, polineItem.MTDBudget);
                    SetupItemGraphs("ytd", polineItem.YTDActual, polineItem.YTDBudget);
                    CommonFunctions.CustomizeActionBar(this, polineItem.TransDesc, true);
                }
            }
            catch (Exception exe)
            {
                llBusyView.Visibility = ViewStates.Gone;
                bool gotologin = false;
                Dialog Dialogview = CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(exe, ref gotologin), this, false);
                Dialogview.DismissEvent += (sender, e) =>
                {
                    if (gotologin) { CommonFunctions.RedirectToLogin(this, ""); }
                };
            }
        }
        private async void SetupScreenIONAPI()
        {
            llBusyView = null;
            llBusyView = this.FindViewById(Resource.Id.llBusyView) as LinearLayout;
            llBusyView.Visibility = ViewStates.Visible;
            try
            {
                string url = "/PO?TranKeyGUID=" + sTranKeyGUID;

                // GET /PO
                var data = await XPlatCommon.GetAuthorizedData(url);
                // When data is null, nothing further runs and the busy view stays visible.
                if (data != null)
                {
                    HandleResponseIONAPI(data);
                }
            }
            catch (Exception exe)
            {
                llBusyView.Visibility = ViewStates.Gone;
                bool gotologin = false;
                Dialog Dialogview = CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(exe, ref gotologin), this, false);
                Dialogview.DismissEvent += (sender, e) =>
                {
                    if (gotologin)
                    {
                        CommonFunctions.RedirectToLogin(this, "");
                    }
                };
            }
        }
        /// <summary>
        /// Turns one actual/budget pair into two bar widths on a shared scale: the larger value
        /// gets the full length and the smaller one is drawn in proportion. Example with a width of
        /// 1000: the full length is 1000 - 400 = 600. Actual 150 and budget 100 then give an actual
        /// bar of 600 and a budget bar of 100 * 600 / 150 = 400.
        /// </summary>
        private void SetupItemGraphs(string type, float itemactual, float itembudget)
        {
            int maxwidth = CommonFunctions.ScreenWidthInIntegers(this);
            double percentToStrech = 0.40; //We add a PercentToStrectch on the left and right side of the graph.
            // Convert.ToInt32 rounds 0.40 * width to the nearest integer before it is subtracted,
            // so the full bar is about 60% of the width.
            int mPercentage = maxwidth - Convert.ToInt32(percentToStrech * maxwidth); //This becomes the maximum possible size of the bar.
            int mBudgetActivity = 0, mActualActivity = 0;

            float mBudgetCount = itembudget;
            float mActualCount = itemactual;

            //Going to cover zero amount scenarios first.
            if (mBudgetCount == 0)
            {
                //No budget, make the actual bar the smallest size.
                mActualActivity = 1;
            }
            // These widths of 1 survive only when both values are zero. If one value is positive,
            // the branch below overwrites them: budget 0 and actual 50 end as an actual bar of 600
            // and a budget bar of 0.
            if (mActualCount == 0)
            {
                //No actual, make the budget bar the smallest size.
                mBudgetActivity = 1;
            }

            //Now we move on to non-zero amounts.
            if (mActualCount > mBudgetCount)
            {
                if (mActualCount > 0)
                {
                    mActualActivity = mPercentage;
                }
                if (mBudgetCount > 0)
                {
                    // Computed in float and truncated by the cast. A budget of 1 against an actual
                    // of 7 on a 600 bar gives 600 / 7 = 85.7, stored as 85.
                    mBudgetActivity = (int)(mBudgetCount * mActualActivity / mActualCount);
                }
            }
            else
            {
                if (mBudgetCount > 0)
                {
                    mBudgetActivity = mPercentage;
                }
                if (mActualCount > 0)
                {
                    mActualActivity = (int)(mActualCount * mBudgetActivity / mBudgetCount);
                }
            }

            // The names passed become "mtdactual", "mtdbudget", "ytdactual" or "ytdbudget", the
            // four names SetupGraphs maps to a bar.
            SetupGraphs(type + "actual", mActualActivity);
            SetupGraphs(type + "budget", mBudgetActivity);

            // The labels show the raw amounts as currency, not the bar widths. A type other than
            // mtd or ytd sets no labels.
            switch (type.ToLower())
            {
                case "mtd":
                    TextView tvmtdactual = FindViewById<TextView>(Resource.Id.tvMTDActuals);
                    tvmtdactual.Text = string.Format("{0:C}", mActualCount);
                    TextView tvmtdbudget = FindViewById<TextView>(Resource.Id.tvMTDBudget);
                    tvmtdbudget.Text = string.Format("{0:C}", mBudgetCount);
                    break;
                case "ytd":
                    TextView tvytdactual = FindViewById<TextView>(Resource.Id.tvYTDActuals);
                    tvytdactual.Text = string.Format("{0:C}", mActualCount);
                    TextView tvytdbudget = FindViewById<TextView>(Resource.Id.tvYTDBudget);
                    tvytdbudget.Text = string.Format("{0:C}", mBudgetCount);
                    break;
            }
        }
        /// <summary>
        /// Finds the bar for the lowercased name and writes the new width back through
        /// LayoutParameters. Assigning the property again is what makes the view apply the change.
        /// </summary>
        private void SetupGraphs(string graphtype, int barwidth)
        {
            //Setup Graphtype with correct barwidth.
            View barhandle = null;
            switch (graphtype.ToLower())
            {
                case "mtdactual":
                    barhandle = FindViewById(Resource.Id.barMTDActuals);
                    break;
                case "mtdbudget":
                    barhandle = FindViewById(Resource.Id.barMTDBudget);
                    break;
                case "ytdactual":    
                    barhandle = FindViewById(Resource.Id.barYTDActuals);
                    break;
                case "ytdbudget":
                    barhandle = FindViewById(Resource.Id.barYTDBudget);
                    break;
            }

            ViewGroup.LayoutParams layoutParams = barhandle.LayoutParameters;
            layoutParams.Width = barwidth;
            barhandle.LayoutParameters = layoutParams;
        }
    }
}

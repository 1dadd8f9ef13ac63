/*
 * Shows one warehouse item for a physical count and returns the edited item to the calling
 * activity. OnCreate deserializes the item from the "pcitemobject" JSON extra, then fills the
 * screen; in edit mode SetupScreen also shows the bin, units and conversion factors. Tapping the
 * calculator section opens CountCalculatorFragment, whose SendData callback turns the unit counts
 * into a new quantity and adjustment on currItem. Unit cost edits update currItem as they are
 * typed. The save handler serializes currItem back to JSON with the item index and ends the
 * activity with Result.Ok.
 */
using System;
using System.Runtime.Serialization.Json;
using Android.App;
using Android.OS;
using Android.Content;
using Android.Widget;
using Android.Views;
using Android.Text;
using Android.Views.InputMethods;
using Dorveren.PropMgmt.QuickTask.Model;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
    [Activity(Label = "")]
    public class WarehouseItemCountActivity : QuickTaskBaseActivity, CountCalculatorFragment.OnSendData
    {
        /// <summary>
        /// One dialog instance is created with the activity and reused every time the calculator is
        /// opened.
        /// </summary>
        CountCalculatorFragment ccf = new CountCalculatorFragment();
        FragmentManager fm;
        /// <summary>
        /// Index of the item in the caller's list, read from the intent and returned unchanged with
        /// the result; -1 when the extra is absent.
        /// </summary>
        int CurrentItemIndex = -1;
        string AddEditView = "edit";
        LinearLayout llBusyView;
        LinearLayout whitemscreen;
        PCWarehouseItem currItem;

        // ---------------------------- Activity Methods ----------------------------
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            this.SetContentView(Resource.Layout.WarehouseItemScreen2);
            CurrentItemIndex = Intent.GetIntExtra("currentitemindex", -1);
            AddEditView = Intent.GetStringExtra("AddEditView");
            var pcitemobject = Intent.GetStringExtra("pcitemobject");
            var des = new DataContractJsonSerializer(typeof(PCWarehouseItem));
            // The JSON is read as UTF-8 bytes, so characters outside ASCII in the item text
            // survive this round trip.
            var ms = new MemoryStream(Encoding.UTF8.GetBytes(pcitemobject));
            currItem = (PCWarehouseItem)des.ReadObject(ms);
            InitializeScreen();
            ActionBar.SetIcon(Android.Resource.Color.Transparent);
        }
        public void SendData(Dictionary<string, string> data)
        {
            if (data["update"].ToString() == "1")
            {
                currItem.NewQuantitySet = true;
                // Empty fields count as 0, and each count is scaled by its conversion factor into
                // base units. For example 3 base units, 2 store units with IssuePerStore 12 and an
                // empty order field give 3 + 24 + 0 = 27; with OldQuantity 30 the adjustment is
                // -3.
                int newQty = (int.Parse(data["uomcount"].ToString() == "" ? "0" : data["uomcount"].ToString())
                                + (int.Parse(data["boxcount"].ToString() == "" ? "0" : data["boxcount"].ToString()) * currItem.IssuePerStore)
                                + (int.Parse(data["casecount"].ToString() == "" ? "0" : data["casecount"].ToString()) * currItem.IssuePerOrder));
                currItem.NewQuantity = newQty;
                // The adjustment is the signed difference from the on-hand quantity, so a count
                // below stock gives a negative value.
                currItem.AdjustmentQuantity = currItem.NewQuantity.Value - currItem.OldQuantity;
                SetupQuantityFields();
            }
        }

        // ---------------------------- Local Methods ----------------------------
        void InitializeScreen()
        {
            llBusyView = null;
            llBusyView = (FindViewById(Resource.Id.linlaybusy)) as LinearLayout;
            whitemscreen = FindViewById<LinearLayout>(Resource.Id.whiteitemscreen);
            // The busy view stays visible until a branch below reveals the item screen.
            llBusyView.Visibility = ViewStates.Visible;
            // Handlers are wired before SetupScreen writes the initial unit cost, so the cost
            // field's TextChanged handler is already attached when that value is set.
            SetupScreenControls();
            CommonFunctions.CustomizeActionBar(this, "Warehouse Item",false);
            CommonFunctions.SetFieldValue(this, Resource.Id.txtitemdescription, (currItem.ItemID + " - " + currItem.ItemDescription).ToUpper(), "textview");
            // Any mode other than "edit", including a missing extra, skips SetupScreen and shows
            // the screen with only the description filled.
            if (AddEditView == "edit")
            {
                SetupScreen();
            }
            else
            {
                whitemscreen.Visibility = ViewStates.Visible;
                llBusyView.Visibility = ViewStates.Gone;
            }
            CommonFunctions.CustomizeActionBar(this, "Warehouse Item", false);
        }
        void SetupScreen()
        {
            bool gotologin;
            try
            {
                CommonFunctions.SetFieldValue(this, Resource.Id.txtbindescription, currItem.Bin, "textview");
                CommonFunctions.SetFieldValue(this, Resource.Id.txtstorename, currItem.UOM, "textview");
                CommonFunctions.SetFieldValue(this, Resource.Id.txtquantitystoreper, ("Per " + currItem.StoreUOM + ":"), "textview");
                CommonFunctions.SetFieldValue(this, Resource.Id.txtquantityper, currItem.IssuePerStore.ToString(), "textview");
                // A factor of 1 makes the per-store row add nothing, so it and its divider are
                // hidden; the per-order row below follows the same rule.
                if (currItem.IssuePerStore == 1)
                {
                    ((LinearLayout)FindViewById(Resource.Id.layquantityperstore)).Visibility = ViewStates.Gone;
                    FindViewById(Resource.Id.hrlayquantityperstore).Visibility = ViewStates.Gone;
                }
                CommonFunctions.SetFieldValue(this, Resource.Id.txtquantityboxper, ("Per " + currItem.OrderUOM + ":"), "textview");
                CommonFunctions.SetFieldValue(this, Resource.Id.txtquantitybox, currItem.IssuePerOrder.ToString(), "textview");
                if (currItem.IssuePerOrder == 1)
                {
                    ((LinearLayout)FindViewById(Resource.Id.layquantityperorder)).Visibility = ViewStates.Gone;
                    FindViewById(Resource.Id.hrlayquantityperorder).Visibility = ViewStates.Gone;
                }
                SetupQuantityFields();
                // The "##.0000" format always prints four decimals and drops a leading zero, so
                // 5.5 shows as "5.5000" and 0.25 as ".2500".
                CommonFunctions.SetFieldValue(this, Resource.Id.txtunitcost, currItem.PhysicalCountUnitCost.ToString("##.0000"), "edittext");
                whitemscreen.Visibility = ViewStates.Visible;
                llBusyView.Visibility = ViewStates.Gone;
            }
            catch (Exception ex)
            {
                llBusyView.Visibility = ViewStates.Gone;
                gotologin = false;
                // GetErrorMessage sets gotologin through ref before the message is shown, and the
                // dismiss handler reads the captured variable, so the redirect to login happens
                // only after the user closes the message.
                CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(ex, ref gotologin), this, false).DismissEvent += (sender, e) =>
                {
                    if (gotologin)
                    {
                        CommonFunctions.RedirectToLogin(this, "");
                    }
                };
            }
        }
        void SetupQuantityFields()
        {
            CommonFunctions.SetFieldValue(this, Resource.Id.txtonhandqty, currItem.OldQuantity.ToString(), "textview");
            // The counted quantity is written only after the calculator has set one, so before
            // that the field keeps whatever text the layout gives it.
            if (currItem.NewQuantitySet)
            {
                CommonFunctions.SetFieldValue(this, Resource.Id.txtcountqty, currItem.NewQuantity.ToString(), "textview");
            }
            CommonFunctions.SetFieldValue(this, Resource.Id.txtadjustmentqty, currItem.AdjustmentQuantity.ToString(), "textview");
        }
        void SetupScreenControls()
        {
            FindViewById<EditText>(Resource.Id.txtunitcost).TextChanged += WHItemUnitCostChanged;
            View caculatecount = FindViewById<LinearLayout>(Resource.Id.layshowcalculator);
            caculatecount.SetBackgroundResource(Resource.Drawable.custom_card_section_selector);
            caculatecount.Click += CountsCalulator;
            FindViewById<Button>(Resource.Id.btncancel).Click += saveItemUpdates;
        }
        void CountsCalulator(Object sender, EventArgs e)
        {
            fm = FragmentManager;
            ccf.Show(fm, "dialog");
        }
        void saveItemUpdates(object sender, EventArgs e)
        {
            if (ValidateData())
            {
                var result_intent = new Intent();
                var ms = new MemoryStream();
                var ser = new DataContractJsonSerializer(typeof(PCWarehouseItem));
                ser.WriteObject(ms, currItem);
                // The stream is rewound after writing so the reader returns the whole JSON instead
                // of nothing.
                ms.Position = 0;
                StreamReader sr = new StreamReader(ms);
                string itemserdata = sr.ReadToEnd();
                // The item goes back under the same "pcitemobject" key it arrived in.
                result_intent.PutExtra("pcitemobject", itemserdata);
                result_intent.PutExtra("currentitemindex", CurrentItemIndex);
                SetResult(Result.Ok, result_intent);
                Finish();
            }
        }
        bool ValidateData()
        {
            string vmsg = "";
            if (vmsg != "")
            {
                CommonFunctions.ShowMessage(vmsg, this, false);
                return false;
            }
            else
            {
                return true;
            }
        }
        void WHItemUnitCostChanged(object sender, TextChangedEventArgs e)
        {
            if ((((TextView)sender).Text != ""))
            {
                float unitCost;
                // Empty or unparsable text leaves the last valid cost in currItem; parsing follows
                // the current culture's number format.
                if (float.TryParse(((TextView)sender).Text, out unitCost))
                {
                    currItem.PhysicalCountUnitCost = unitCost;
                }
            }
        }
    }
}

/*
 * Shows one inventory receipt line for viewing or editing and hands it back to the calling screen
 * as JSON. OnCreate reads the line and its screen flags from the intent extras, wires the
 * controls, then fills the fields and decides which job, drop-ship, reserve-date, expense-code and
 * tax sections are visible. Lookup taps start LookUpActivity with a request code, and
 * OnActivityResult unpacks the delimited reply into CurrentReceiptWHItem before redrawing through
 * SetupScreen. Quantity and unit-cost edits recompute tax and line total on the shared item, and
 * Save validates it and returns it with its list index.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Dorveren.PropMgmt.QuickTask.Shared;
using Dorveren.PropMgmt.QuickTask.Model;
using System.Collections.Generic;
using System;
using System.Runtime.Serialization.Json;
using System.Text;
using System.IO;
using System.Globalization;

namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
    /// <summary>
    /// Orientation and screen-size changes are handled by the activity itself, so it is not
    /// recreated on rotation and the edited item held in fields survives.
    /// </summary>
    [Activity(ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize, Label = "")]
    public class InvReceiptItemDetailActivity : QuickTaskBaseActivity
    {
        #region Form Event Handlers

        /// <summary>
        /// Every extra is read before InitializeScreen runs, because the layout rules and field
        /// values all depend on these flags and on the deserialized item.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.IRItemDetail);

            // The keyboard stays hidden on entry, so no field grabs focus and pops it up before
            // the user taps one.
            Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);

            // An index of -1 means the caller sent none; it is handed back unchanged on save so
            // the caller can match the returned line.
            CurrentWHItemIndex = Intent.GetIntExtra("currentwhitemindex", -1);
            AddEditView = Intent.GetStringExtra("AddEditView");
            ItemAddEditMode = Intent.GetStringExtra("ItemAddEditMode");
            // Only the exact string "Y" turns a flag on; a missing extra or any other value leaves
            // it false.
            IsSimplified = Intent.GetStringExtra("issimplified") == "Y" ? true : false;
            ViewOnly = Intent.GetStringExtra("viewonly") == "Y" ? true : false;
            TrackJobs = Intent.GetStringExtra("trackjobs") == "Y" ? true : false;
            ValueInventory = Intent.GetStringExtra("valueinventory") == "Y" ? true : false;
            Credit = Intent.GetStringExtra("credit") == "Y" ? true : false;
            // Defaults to 0 when absent; in add mode ValidateData copies it into the item's
            // sequence number.
            ReceiptDetailsCount = Intent.GetIntExtra("receiptdetailscount", 0);

            // A caller that sends no mode is treated as adding a new line.
            if (AddEditView == null)
            {
                AddEditView = "add";
            }

            /* Deserialize the data */
            string s = Intent.GetStringExtra("whitemobject");

            // The item travels between screens as DataContract JSON, read back here from its UTF-8
            // bytes into the object every handler then edits in place.
            var ser = new DataContractJsonSerializer(typeof(ReceiptWHItem));
            var stream = new MemoryStream(Encoding.UTF8.GetBytes(s));
            CurrentReceiptWHItem = (ReceiptWHItem)ser.ReadObject(stream);

            // Matching is case-insensitive; any value other than add or edit leaves
            // CurrentDataFormMode at its initial "add".
            switch (AddEditView.ToLower())
            {
                case "add":
                    CurrentDataFormMode = "add";
                    break;
                case "edit":
                    CurrentDataFormMode = "edit";
                    break;
            }

            InitializeScreen();
            // A transparent colour resource serves as the icon, so the action bar shows no icon.
            ActionBar.SetIcon(Android.Resource.Color.Transparent);
        }

        /// <summary>
        /// The order matters: handlers are attached before the fields are filled, and
        /// ReceiptReadOnly_TrackJobs runs after SetupScreen so its hiding overrides any section
        /// SetupScreen made visible.
        /// </summary>
        private void InitializeScreen()
        {
            llBusyView = null;
            llBusyView = this.FindViewById(Resource.Id.main_busy_view) as LinearLayout;
            iriscreen = this.FindViewById<LinearLayout>(Resource.Id.ir_item_details_page);

            // The busy view covers the page while controls are wired and filled, and is hidden
            // again once the page is shown.
            llBusyView.Visibility = ViewStates.Visible;
            SetupScreenControls();
            CommonFunctions.CustomizeActionBar(this, "Receipt Item Details", false);
            SetupScreen();
            ReceiptReadOnly_TrackJobs();
            iriscreen.Visibility = ViewStates.Visible;
            llBusyView.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Applies the screen-level flags that no item value can override: view-only mode and
        /// whether job costing and unit cost apply at all.
        /// </summary>
        private void ReceiptReadOnly_TrackJobs()
        {
            if (ViewOnly == true)
            {
                // In view-only mode the Save button is removed, so SaveInventoryReceiptItem can
                // never run and nothing is returned.
                this.FindViewById<Button>(Resource.Id.IR_SaveButton).Visibility = ViewStates.Gone;
            }

            // Job costing needs job tracking on, inventory valued and a non-credit receipt; if any
            // one fails, every job, cost type, drop-ship, reserve-date and expense-code section
            // and its separator is hidden.
            if ((TrackJobs == false) || (Credit == true) || (ValueInventory == false))
            {
                this.FindViewById<LinearLayout>(Resource.Id.ir_item_cost_type_section).Visibility = ViewStates.Gone;
                this.FindViewById(Resource.Id.IRItem_CostTypeTopSep).Visibility = ViewStates.Gone;
                this.FindViewById<LinearLayout>(Resource.Id.ir_item_job_section).Visibility = ViewStates.Gone;
                this.FindViewById(Resource.Id.IRItem_CurrentPhaseTopSep).Visibility = ViewStates.Gone;
                this.FindViewById<LinearLayout>(Resource.Id.ir_item_type_section).Visibility = ViewStates.Gone;
                this.FindViewById(Resource.Id.IRItem_QtyReceivedTopSep).Visibility = ViewStates.Gone;
                this.FindViewById<LinearLayout>(Resource.Id.ir_item_currentphase_section).Visibility = ViewStates.Gone;
                this.FindViewById(Resource.Id.IRItem_UnitCostTopSep).Visibility = ViewStates.Gone;
                this.FindViewById<LinearLayout>(Resource.Id.ir_item_phase_section).Visibility = ViewStates.Gone;
                this.FindViewById(Resource.Id.IRItem_WarehouseTopSep).Visibility = ViewStates.Gone;
                this.FindViewById<LinearLayout>(Resource.Id.ir_item_dropship_switch_section).Visibility = ViewStates.Gone;
                this.FindViewById(Resource.Id.IR_PhaseTopSep).Visibility = ViewStates.Gone;
                this.FindViewById<LinearLayout>(Resource.Id.ir_item_reserveneededdate_section).Visibility = ViewStates.Gone;
                this.FindViewById(Resource.Id.IRItemReservedDate_TopSep).Visibility = ViewStates.Gone;
                this.FindViewById<LinearLayout>(Resource.Id.ir_item_expense_code_section).Visibility = ViewStates.Gone;
                this.FindViewById(Resource.Id.IR_ReservedDateTopSep).Visibility = ViewStates.Gone;
            }

            // Without inventory valuation the unit cost section also goes, even on a receipt where
            // job sections stay visible.
            if (ValueInventory == false)
            {
                this.FindViewById<LinearLayout>(Resource.Id.ir_item_unitcost_section).Visibility = ViewStates.Gone;
                this.FindViewById(Resource.Id.IRItem_UnitCostSectionTopSep).Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Copies every item value into its view, substituting an empty string for null text and 0
        /// for null numbers, and reapplies the job and tax visibility rules. It is called again
        /// after each lookup result, so it must stay repeatable on a partly filled item.
        /// </summary>
        private void SetupScreen()
        {
            bool gotologin = false;
            try
            {
                CommonFunctions.SetFieldValue(this, Resource.Id.IRItem_InventorySeqNo, CurrentReceiptWHItem.InventorySeqNoValue.ToString(), "textview");
                CommonFunctions.SetFieldValue(this, Resource.Id.IRItem_Warehouse, (CurrentReceiptWHItem.WarehouseID ?? "").ToString(), "textview");
                CommonFunctions.SetFieldValue(this, Resource.Id.IRItem_PropertyCompany, (CurrentReceiptWHItem.PropertyID ?? "").ToString(), "textview");
                CommonFunctions.SetFieldValue(this, Resource.Id.IRItem_PropertyCompanyLabel, IsSimplified ? "Company ID:" : "Property ID:", "textview");
                CommonFunctions.SetFieldValue(this, Resource.Id.IRItem_ItemID, (CurrentReceiptWHItem.ItemID ?? "").ToString(), "textview");
                CommonFunctions.SetFieldValue(this, Resource.Id.IRItem_Job, (CurrentReceiptWHItem.Job ?? "").ToString(), "textview");
                CommonFunctions.SetFieldValue(this, Resource.Id.IRItem_Phase, (CurrentReceiptWHItem.Phase ?? "").ToString(), "textview");
                CommonFunctions.SetFieldValue(this, Resource.Id.IRItem_CurrentPhase, (CurrentReceiptWHItem.Cost ?? "").ToString(), "textview");
                CommonFunctions.SetFieldValue(this, Resource.Id.IRItem_Type, (CurrentReceiptWHItem.Type ?? "").ToString(), "textview");
                // Runs between the job fields and the quantity fields so the drop-ship and
                // reserve-date sections match the job just shown.
                DoJobSectionAdjustments();
                CommonFunctions.SetFieldValue(this, Resource.Id.IRItem_QuantityRecd, CurrentReceiptWHItem.QuantityEntered.GetValueOrDefault().ToString(), "textview");
                CommonFunctions.SetFieldValue(this, Resource.Id.IRItem_UnitOfMeasure, (CurrentReceiptWHItem.UOM ?? "").ToString(), "textview");
                CommonFunctions.SetFieldValue(this, Resource.Id.IRItem_UnitCost, CurrentReceiptWHItem.UnitCost.GetValueOrDefault().ToString(), "textview");
                DoQuantityAndCostSectionAdjustments();
                CommonFunctions.SetFieldValue(this, Resource.Id.IRItem_LineTotal, CurrentReceiptWHItem.LineTotal.GetValueOrDefault().ToString(), "textview");
                // The title tag comes from the item's own mode field, not from
                // CurrentDataFormMode: "add" gives *new*, anything else *edit*.
                CommonFunctions.CustomizeActionBar(this, "Receipt Item Details(" + (CurrentReceiptWHItem.mode == "add" ? "*new*" : "*edit*") + ")", false);

                iriscreen.Visibility = ViewStates.Visible;
                llBusyView.Visibility = ViewStates.Gone;
            }
            catch (Exception ex)
            {
                // On failure only the busy view is hidden; the message is shown, and closing it
                // goes to the login screen when GetErrorMessage sets gotologin through its ref
                // argument.
                llBusyView.Visibility = ViewStates.Gone;

                gotologin = false;
                CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(ex, ref gotologin), this, false).DismissEvent += (sender, e) =>
                {
                    if (gotologin)
                        CommonFunctions.RedirectToLogin(this, "");
                };

                return;
            }
        }

        /// <summary>
        /// Visibility here follows two item values: a job shows the drop-ship switch, and the
        /// drop-ship flag chooses between the expense code and the reserve date. With a job and
        /// DropShip false the switch and reserve date show and the expense code hides; with
        /// DropShip true the expense code shows even when no job is set.
        /// </summary>
        private void DoJobSectionAdjustments()
        {
            // The asterisk marks the cost type as required whenever a job is set, the same case in
            // which ValidateData demands a Type.
            CommonFunctions.SetFieldValue(this, Resource.Id.IRItemCostType_CaptionLabel, ((CurrentReceiptWHItem.Job ?? "") == "" ? "" : "*") + "Cost Type:", "textview");

            LinearLayout dropshipswitchsection = this.FindViewById<LinearLayout>(Resource.Id.ir_item_dropship_switch_section);
            View dropshipswitchsectiontopsep = this.FindViewById(Resource.Id.IR_PhaseTopSep);
            if ((CurrentReceiptWHItem.Job ?? "") == "")
            {
                dropshipswitchsectiontopsep.Visibility = ViewStates.Gone;
                dropshipswitchsection.Visibility = ViewStates.Gone;
            }
            else
            {
                dropshipswitchsectiontopsep.Visibility = ViewStates.Visible;
                dropshipswitchsection.Visibility = ViewStates.Visible;
                // The switch is set only when it is visible, from DropShip true as "Y" and
                // anything else as "N".
                CommonFunctions.SetFieldValue(this, Resource.Id.IR_DropShip, (CurrentReceiptWHItem.DropShip == true ? "Y" : "N"), "switch");
            }

            string sReserveNeededDate = "";

            LinearLayout reservedropshipswitchsection = this.FindViewById<LinearLayout>(Resource.Id.ir_item_reserveneededdate_section);
            View reservedropshipswitchsectiontopsep = this.FindViewById(Resource.Id.IRItemReservedDate_TopSep);
            LinearLayout expensecodesection = this.FindViewById<LinearLayout>(Resource.Id.ir_item_expense_code_section);
            View expensecodesectiontopsep = this.FindViewById(Resource.Id.IR_ReservedDateTopSep);

            if (CurrentReceiptWHItem.ReserveNeededDate != null && CurrentReceiptWHItem.ReserveNeededDate != "")
            {
                // The stored date is parsed as the app writes it, month first, and shown as MM/dd/yyyy.
                sReserveNeededDate = DateTime.Parse(CurrentReceiptWHItem.ReserveNeededDate, CultureInfo.InvariantCulture).ToString("MM/dd/yyyy");
            }
            // A drop-shipped line takes an expense code instead of a reserve date, so the two
            // sections are never both shown by this method.
            if (CurrentReceiptWHItem.DropShip == true)
            {
                reservedropshipswitchsection.Visibility = ViewStates.Gone;
                reservedropshipswitchsectiontopsep.Visibility = ViewStates.Gone;
                expensecodesection.Visibility = ViewStates.Visible;
                expensecodesectiontopsep.Visibility = ViewStates.Visible;
                CommonFunctions.SetFieldValue(this, Resource.Id.IRItem_ExpenseCode, (CurrentReceiptWHItem.ExpenseCode ?? ""), "textview");
            }
            else
            {
                expensecodesection.Visibility = ViewStates.Gone;
                expensecodesectiontopsep.Visibility = ViewStates.Gone;
                // Without drop ship the reserve date is asked for only when a job is set; with no
                // job both sections stay hidden.
                if ((CurrentReceiptWHItem.Job ?? "") != "")
                {
                    reservedropshipswitchsection.Visibility = ViewStates.Visible;
                    reservedropshipswitchsectiontopsep.Visibility = ViewStates.Visible;
                    CommonFunctions.SetFieldValue(this, Resource.Id.IR_ItemReserveDate, sReserveNeededDate, "textview");
                }
                else
                {
                    reservedropshipswitchsectiontopsep.Visibility = ViewStates.Gone;
                    reservedropshipswitchsection.Visibility = ViewStates.Gone;
                }
            }
        }

        /// <summary>
        /// The three tax sections are shown only for a non-credit line that has an expense code and
        /// whose warehouse accrues tax as-is; every other case hides all three with their
        /// separators.
        /// </summary>
        private void DoQuantityAndCostSectionAdjustments()
        {
            LinearLayout taxcodesection = this.FindViewById<LinearLayout>(Resource.Id.ir_item_taxcode_section);
            View taxcodesectiontopsep = this.FindViewById(Resource.Id.IRItem_TaxCodeSep);

            LinearLayout taxamountsection = this.FindViewById<LinearLayout>(Resource.Id.ir_item_taxamount_section);
            View taxamountsectiontopsep = this.FindViewById(Resource.Id.IRItem_TaxAmountSep);

            LinearLayout taxpctsection = this.FindViewById<LinearLayout>(Resource.Id.ir_item_taxpct_section);
            View taxpctsectiontopsep = this.FindViewById(Resource.Id.IRItem_TaxPctSep);

            if (Credit != true)
            {
                if ((CurrentReceiptWHItem.ExpenseCode ?? "") != "")
                {
                    // The flag is compared with true, so a null value takes the hiding branch.
                    if ((CurrentReceiptWHItem.WarehouseAccrueTaxAsIs == true))
                    {
                        taxcodesection.Visibility = ViewStates.Visible;
                        taxcodesectiontopsep.Visibility = ViewStates.Visible;

                        taxamountsection.Visibility = ViewStates.Visible;
                        taxamountsectiontopsep.Visibility = ViewStates.Visible;

                        taxpctsection.Visibility = ViewStates.Visible;
                        taxpctsectiontopsep.Visibility = ViewStates.Visible;

                        CommonFunctions.SetFieldValue(this, Resource.Id.IRItem_SalesTaxCode, (CurrentReceiptWHItem.SalesTaxCode ?? "").ToString(), "textview");
                        // Tax amount and percent show 0 when null, matching how the other numeric
                        // fields are displayed.
                        CommonFunctions.SetFieldValue(this, Resource.Id.IRItem_SalesTaxAmt, CurrentReceiptWHItem.TaxAmtValue.GetValueOrDefault().ToString(), "textview");
                        CommonFunctions.SetFieldValue(this, Resource.Id.IRItem_TaxPct, CurrentReceiptWHItem.TaxPct.GetValueOrDefault().ToString(), "textview");
                    }
                    else
                    {
                        taxcodesection.Visibility = ViewStates.Gone;
                        taxcodesectiontopsep.Visibility = ViewStates.Gone;

                        taxamountsection.Visibility = ViewStates.Gone;
                        taxamountsectiontopsep.Visibility = ViewStates.Gone;

                        taxpctsection.Visibility = ViewStates.Gone;
                        taxpctsectiontopsep.Visibility = ViewStates.Gone;
                    }
                }
                else
                {
                    taxcodesection.Visibility = ViewStates.Gone;
                    taxcodesectiontopsep.Visibility = ViewStates.Gone;

                    taxamountsection.Visibility = ViewStates.Gone;
                    taxamountsectiontopsep.Visibility = ViewStates.Gone;

                    taxpctsection.Visibility = ViewStates.Gone;
                    taxpctsectiontopsep.Visibility = ViewStates.Gone;
                }
            }
            else
            {
                taxcodesection.Visibility = ViewStates.Gone;
                taxcodesectiontopsep.Visibility = ViewStates.Gone;

                taxamountsection.Visibility = ViewStates.Gone;
                taxamountsectiontopsep.Visibility = ViewStates.Gone;

                taxpctsection.Visibility = ViewStates.Gone;
                taxpctsectiontopsep.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Attaches every handler once per screen build; calling it again would attach the handlers
        /// a second time and fire each of them twice.
        /// </summary>
        private void SetupScreenControls()
        {
            var IRItem_WarehouseEditButton = this.FindViewById<LinearLayout>(Resource.Id.ir_item_warehouse_section);
            // Each tappable section gets the list-item background so it gives touch feedback like
            // a list row.
            IRItem_WarehouseEditButton.SetBackgroundResource(Resource.Drawable.ListItemBackgroundDrawable);
            IRItem_WarehouseEditButton.Click += IRIWarehouseLookUp;

            var IRItem_ItemLookupButton = this.FindViewById<LinearLayout>(Resource.Id.ir_item_itemid_section);
            IRItem_ItemLookupButton.SetBackgroundResource(Resource.Drawable.ListItemBackgroundDrawable);
            IRItem_ItemLookupButton.Click += IRIItemLookUp;

            var IRItem_JobLookupButton = this.FindViewById<LinearLayout>(Resource.Id.ir_item_job_section);
            IRItem_JobLookupButton.SetBackgroundResource(Resource.Drawable.ListItemBackgroundDrawable);
            IRItem_JobLookupButton.Click += IRIJobLookUp;
            // A long press on the job section opens the context menu built in OnCreateContextMenu,
            // which offers clearing the job details.
            RegisterForContextMenu(IRItem_JobLookupButton);

            var IRItem_CostTypeLookupButton = this.FindViewById<LinearLayout>(Resource.Id.ir_item_phase_section);
            IRItem_CostTypeLookupButton.SetBackgroundResource(Resource.Drawable.ListItemBackgroundDrawable);
            IRItem_CostTypeLookupButton.Click += IRICostTypeLookUp;

            var IRItem_ExpenseCodeLookupButton = this.FindViewById<LinearLayout>(Resource.Id.ir_item_expense_code_section);
            IRItem_ExpenseCodeLookupButton.SetBackgroundResource(Resource.Drawable.ListItemBackgroundDrawable);
            IRItem_ExpenseCodeLookupButton.Click += IRIExpenseCodeLookUp;

            var IRItem_UOMButton = this.FindViewById<LinearLayout>(Resource.Id.ir_item_uom_section);
            IRItem_UOMButton.SetBackgroundResource(Resource.Drawable.ListItemBackgroundDrawable);
            IRItem_UOMButton.Click += IRIUOMLookUp;

            var IRItem_SalesTaxButton = this.FindViewById<LinearLayout>(Resource.Id.ir_item_taxcode_section);
            IRItem_SalesTaxButton.SetBackgroundResource(Resource.Drawable.ListItemBackgroundDrawable);
            IRItem_SalesTaxButton.Click += IRITaxCodeLookUp;

            // Both edit boxes recompute cost on every keystroke, so the tax amount and line total
            // follow the typed values.
            this.FindViewById<EditText>(Resource.Id.IRItem_UnitCost).TextChanged += IRItemUnitCostChanged;

            this.FindViewById<EditText>(Resource.Id.IRItem_QuantityRecd).TextChanged += IRItemQtyRecd_TextChanged;

            var IRItem_ReservedDateButton = this.FindViewById<LinearLayout>(Resource.Id.ir_item_reserveneededdate_section);
            IRItem_ReservedDateButton.SetBackgroundResource(Resource.Drawable.ListItemBackgroundDrawable);
            IRItem_ReservedDateButton.Click += (sender, e) =>
            {
                // RESERVE_DATE is the dialog id that OnCreateDialog and the Done and Cancel
                // handlers check.
                ShowDialog(RESERVE_DATE);
            };

            // Toggling drop ship swaps the reserve date for the expense code and clears the data
            // of the side being hidden.
            this.FindViewById<Switch>(Resource.Id.IR_DropShip).CheckedChange += HandleToggle;

            this.FindViewById<Button>(Resource.Id.IR_SaveButton).Click += SaveInventoryReceiptItem;
        }

        /// <summary>
        /// Refreshes just the expense code text, used after HandleToggle may have cleared it.
        /// </summary>
        private void SetupExpenseCode()
        {
            CommonFunctions.SetFieldValue(this, Resource.Id.IRItem_ExpenseCode, (CurrentReceiptWHItem.ExpenseCode ?? ""), "textview");
        }

        /// <summary>
        /// Shows the stored reserve date reformatted as MM/dd/yyyy, or an empty field when none is
        /// stored.
        /// </summary>
        private void SetupReserveNeededDate()
        {
            string sReserveNeededDate = "";

            if (CurrentReceiptWHItem.ReserveNeededDate != null && CurrentReceiptWHItem.ReserveNeededDate != "")
            {
                sReserveNeededDate = DateTime.Parse(CurrentReceiptWHItem.ReserveNeededDate, CultureInfo.InvariantCulture).ToString("MM/dd/yyyy");
            }
            CommonFunctions.SetFieldValue(this, Resource.Id.IR_ItemReserveDate, sReserveNeededDate, "textview");
        }

        /// <summary>
        /// Writes the new drop-ship state into the item first, then clears whatever belongs to the
        /// side now hidden: checking clears the reserve date, unchecking clears the expense code
        /// and every tax value. The refresh calls at the end run in both cases so the texts and tax
        /// sections match the changed item.
        /// </summary>
        private void HandleToggle(object sender, Android.Widget.CompoundButton.CheckedChangeEventArgs e)
        {
            LinearLayout reservedatesection = this.FindViewById<LinearLayout>(Resource.Id.ir_item_reserveneededdate_section);
            LinearLayout expensecodesection = this.FindViewById<LinearLayout>(Resource.Id.ir_item_expense_code_section);
            View reservedatesectiontopsep = this.FindViewById(Resource.Id.IRItemReservedDate_TopSep);
            View expensecodesectiontopsep = this.FindViewById(Resource.Id.IR_ReservedDateTopSep);

            CurrentReceiptWHItem.DropShip = e.IsChecked;

            if (e.IsChecked == true)
            {
                CurrentReceiptWHItem.ReserveNeededDate = null;
                reservedatesection.Visibility = ViewStates.Gone;
                reservedatesectiontopsep.Visibility = ViewStates.Gone;
                expensecodesection.Visibility = ViewStates.Visible;
                expensecodesectiontopsep.Visibility = ViewStates.Visible;
            }
            else
            {
                expensecodesection.Visibility = ViewStates.Gone;
                expensecodesectiontopsep.Visibility = ViewStates.Gone;

                CurrentReceiptWHItem.ExpenseCode = null;
                // Tax amount and percent are set to 0 rather than null, unlike the clearing done
                // in ReinitJobDetailsSection.
                CurrentReceiptWHItem.TaxAmtValue = default(decimal);
                CurrentReceiptWHItem.SalesTaxCode = null;
                CurrentReceiptWHItem.SalesTaxKey = null;
                CurrentReceiptWHItem.TaxPct = default(decimal);

                // Recomputed after the tax values are cleared, so the item's line total reflects
                // the current cost and quantity.
                GetCurrentItemLineTotal();

                reservedatesection.Visibility = ViewStates.Visible;
                reservedatesectiontopsep.Visibility = ViewStates.Visible;
            }
            SetupExpenseCode();
            SetupReserveNeededDate();
            DoQuantityAndCostSectionAdjustments();
        }

        /// <summary>
        /// Line total is unit cost times quantity, rounded to two decimals. If either operand is
        /// null the lifted product is null and GetValueOrDefault turns it into 0. Decimal.Round
        /// uses banker's rounding by default, so 3.333 × 3 = 9.999 becomes 10.00 while a product of
        /// 0.125 becomes 0.12.
        /// </summary>
        private void GetCurrentItemLineTotal()
        {
            CurrentReceiptWHItem.LineTotal = (CurrentReceiptWHItem.UnitCost * CurrentReceiptWHItem.QuantityEntered);

            CurrentReceiptWHItem.LineTotal = Decimal.Round(CurrentReceiptWHItem.LineTotal.GetValueOrDefault(), 2);
        }

        private void IRItemUnitCostChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            // Text that does not parse, including an empty box, sets unit cost to 0 rather than
            // keeping the last good value; parsing follows the device culture.
            string sValue = ((sender as EditText).Text);
            decimal dResult;
            if (!Decimal.TryParse(sValue, out dResult))
            {
                CurrentReceiptWHItem.UnitCost = default(decimal);
            }
            else
            {
                CurrentReceiptWHItem.UnitCost = Decimal.Parse((sValue == "" ? "0" : sValue));
            }
            RecalcCostInfo();
            return;
        }

        private void IRItemQtyRecd_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            // Same parsing rule as unit cost: unparseable or empty text gives a quantity of 0,
            // which ValidateData later rejects for every receipt type.
            string sValue = ((sender as EditText).Text);
            decimal dResult;
            if (!Decimal.TryParse(sValue, out dResult))
            {
                CurrentReceiptWHItem.QuantityEntered = default(decimal);
            }
            else
            {
                CurrentReceiptWHItem.QuantityEntered = Decimal.Parse((sValue == "" ? "0" : sValue));
            }
            RecalcCostInfo();
            return;
        }

        /// <summary>
        /// Recomputes tax only for a line with an expense code, then always the line total, the tax
        /// section visibility and the shown line total. Example: unit cost 12.50, quantity 4 and
        /// tax percent 8 give 50 × 0.08 = 4.00 tax; with a cap of 3 picked on this screen the tax
        /// becomes 3, and the line total is 50.00, tax excluded.
        /// </summary>
        private void RecalcCostInfo()
        {
            // Turns a percent into a fraction: a TaxPct of 8 becomes 0.08.
            int iToPcntFactor = 100;
            if ((CurrentReceiptWHItem.ExpenseCode ?? "") != "")
            {
                // The accrue flag is read only for a line with an expense code.
                if ((bool)CurrentReceiptWHItem.WarehouseAccrueTaxAsIs)
                {
                    CurrentReceiptWHItem.TaxAmtValue = (CurrentReceiptWHItem.UnitCost * CurrentReceiptWHItem.QuantityEntered);
                    decimal? dSalesTaxPct = (CurrentReceiptWHItem.TaxPct / (decimal)iToPcntFactor);
                    // A null cost, quantity or percent makes the tax amount null instead of 0,
                    // which leaves it null and skips the cap below.
                    CurrentReceiptWHItem.TaxAmtValue = (CurrentReceiptWHItem.TaxAmtValue == null || dSalesTaxPct == null ? null : CurrentReceiptWHItem.TaxAmtValue * dSalesTaxPct);
                    if (CurrentReceiptWHItem.TaxAmtValue != null)
                    {
                        // Formatting with "F" and parsing back rounds the tax to the culture's
                        // default decimal digits, two in common cultures, so 4.0025 becomes 4.00.
                        CurrentReceiptWHItem.TaxAmtValue = Decimal.Parse(((decimal)CurrentReceiptWHItem.TaxAmtValue).ToString("F"));
                        // The tax code's cap, kept from its lookup, still applies.
                        if (CurrentReceiptWHItem.TaxAmtValue > TaxCodeLimit)
                        {
                            CurrentReceiptWHItem.TaxAmtValue = TaxCodeLimit;
                        }
                    }
                }
            }
            GetCurrentItemLineTotal();
            DoQuantityAndCostSectionAdjustments();
            // The cast cannot fail here because GetCurrentItemLineTotal has just stored a non-null
            // rounded value.
            CommonFunctions.SetFieldValue(this, Resource.Id.IRItem_LineTotal, ((decimal)CurrentReceiptWHItem.LineTotal).ToString(), "textview");
        }

        /// <summary>
        /// The menu is inflated only for the job section, the only view registered for a context
        /// menu in SetupScreenControls.
        /// </summary>
        public override void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
        {
            base.OnCreateContextMenu(menu, v, menuInfo);

            MenuInflater inflater = new MenuInflater(this);
            if (v.Id == Resource.Id.ir_item_job_section)
                inflater.Inflate(Resource.Menu.ir_item_job_details_context_menu, menu);
        }

        public override bool OnContextItemSelected(IMenuItem item)
        {
            var info = (AdapterView.AdapterContextMenuInfo)item.MenuInfo;

            // Clearing wipes the job, cost type, drop-ship, expense and tax values, then redraws
            // the whole screen and the two texts SetupScreen itself does not always refresh.
            if (item.ItemId == Resource.Id.ir_item_jobdetails_clearvalues)
            {
                ReinitJobDetailsSection();
                SetupScreen();
                SetupExpenseCode();
                SetupReserveNeededDate();
                return true;
            }
            return base.OnContextItemSelected(item);
        }

        /// <summary>
        /// Nothing is returned unless validation passes; on success the item is serialized the same
        /// way OnCreate read it and the activity closes with Ok.
        /// </summary>
        private void SaveInventoryReceiptItem(object sender, EventArgs e)
        {
            if (ValidateData())
            {
                var resultIntent = new Intent();

                /* Serialize the form data */
                MemoryStream ms1 = new MemoryStream();
                (new DataContractJsonSerializer(typeof(ReceiptWHItem))).WriteObject(ms1, CurrentReceiptWHItem);
                // The stream is rewound after writing so the reader starts at the first byte of
                // the JSON.
                ms1.Position = 0;
                StreamReader sr = new StreamReader(ms1);
                string data = sr.ReadToEnd();

                resultIntent.PutExtra("whitemobject", data);
                // The index received in OnCreate is echoed back so the caller knows which line
                // this result replaces, or -1 when it sent none.
                resultIntent.PutExtra("currentwhitemindex", CurrentWHItemIndex);
                SetResult(Result.Ok, resultIntent);
                Finish();
            }
        }

        /// <summary>
        /// Builds the date picker for ShowDialog, starting from the stored reserve date or today.
        /// The string is parsed three times, once each for year, month and day.
        /// </summary>
        protected override Dialog OnCreateDialog(int id)
        {
            string sValue = "";

            if (id == RESERVE_DATE)
            {
                sValue = CurrentReceiptWHItem.ReserveNeededDate;
            }

            // With no reserve date stored, the picker opens on today's date. The date string is
            // written and parsed month first, whatever the device culture.
            sValue = (sValue ?? "") == "" ? (string.Format(CultureInfo.InvariantCulture, "{0:MM/dd/yyyy}", (DateTime.Now).Date)) : sValue;
            // Android date pickers count months from 0, so one is subtracted from the parsed
            // month.
            var dialog = new DatePickerDialog(this, OnDateSet, DateTime.Parse(sValue, CultureInfo.InvariantCulture).Year, DateTime.Parse(sValue, CultureInfo.InvariantCulture).Month - 1, DateTime.Parse(sValue, CultureInfo.InvariantCulture).Day);

            // The Done button reads the picker's current date itself, so OnDateSet is not needed
            // to pick up the choice.
            dialog.SetButton("Done", (sender, e) =>
            {
                OnDateDialogDone(sender, id);
            });
            dialog.SetButton2("Cancel", OnDateDialogCancel);
            return dialog;
        }

        /// <summary>
        /// Left empty; the date is read in OnDateDialogDone instead.
        /// </summary>
        void OnDateSet(object sender, DatePickerDialog.DateSetEventArgs e)
        {
        }

        private void OnDateDialogDone(object sender, int dialogId)
        {
            if (dialogId == RESERVE_DATE)
            {
                // Stored with the invariant culture as MM/dd/yyyy, the format every Parse of this
                // field expects; a one-digit month or day is zero-padded.
                CurrentReceiptWHItem.ReserveNeededDate = string.Format(CultureInfo.InvariantCulture, "{0:MM/dd/yyyy}", (sender as DatePickerDialog).DatePicker.DateTime);
            }
            UpdateDate(dialogId);
        }

        /// <summary>
        /// Removing the dialog drops the instance ShowDialog keeps, so the next tap builds a fresh
        /// picker from the current stored date.
        /// </summary>
        private void OnDateDialogCancel(object sender, DialogClickEventArgs e)
        {
            var dialog = sender as Dialog;
            dialog.Cancel();
            RemoveDialog(RESERVE_DATE);
        }

        /// <summary>
        /// Rebuilds the shown reserve date from the stored string, so screen and item cannot drift
        /// apart.
        /// </summary>
        private void UpdateDate(int dialogId)
        {
            if (dialogId == RESERVE_DATE)
            {
                CommonFunctions.SetFieldValue(this, Resource.Id.IR_ItemReserveDate, DateTime.Parse(CurrentReceiptWHItem.ReserveNeededDate, CultureInfo.InvariantCulture).ToString("MM/dd/yyyy"), "textview");
            }
        }

        /// <summary>
        /// Each failing check overwrites sMessage, so only the last failure is shown: a missing
        /// item wins over all others, and a bad quantity wins over the job checks. Example: no item
        /// and quantity 0 shows only "Please select an item."
        /// </summary>
        private bool ValidateData()
        {
            string sMessage = "";

            if (CurrentDataFormMode.ToLower() == "add")
            {
                // In add mode the new line's sequence number is the caller's detail count; this
                // and the null tax default are set before any check, so they stick even when
                // validation fails.
                CurrentReceiptWHItem.InventorySeqNoValue = ReceiptDetailsCount;
                CurrentReceiptWHItem.TaxAmtValue = CurrentReceiptWHItem.TaxAmtValue == null ? 0 : CurrentReceiptWHItem.TaxAmtValue;
            }

            if (Credit != true)
            {
                if ((CurrentReceiptWHItem.Job ?? "") != "")
                {
                    // A job line needs either drop ship with an expense code or a reserve date,
                    // matching the sections DoJobSectionAdjustments shows.
                    if (CurrentReceiptWHItem.DropShip == true)
                    {
                        if (CurrentReceiptWHItem.ExpenseCode == null || CurrentReceiptWHItem.ExpenseCode == "")
                        {
                            sMessage = "Expense code needed when Inventory Job receipt item(s) is/are being drop shipped.";
                        }
                    }
                    else
                    {
                        if (CurrentReceiptWHItem.ReserveNeededDate == null || CurrentReceiptWHItem.ReserveNeededDate == "")
                        {
                            sMessage = "Drop Shipment or Reserve Needed required for an Inventory Job receipt";
                        }
                    }

                    // Checked after the drop-ship rules, so a missing cost type replaces their
                    // message.
                    if (CurrentReceiptWHItem.Type == null || CurrentReceiptWHItem.Type == "")
                    {
                        sMessage = "Please select a valid Cost Type for the specified job - " + CurrentReceiptWHItem.Job;
                    }
                }

                // Non-credit receipts need a positive quantity; 0 or any negative value fails.
                if (CurrentReceiptWHItem.QuantityEntered.GetValueOrDefault() <= 0)
                {
                    sMessage = "Please specify a valid value for quantity received.";
                }
            }
            else
            {
                // Credits are the reverse: 0 and every positive quantity fail, so only a negative
                // quantity passes.
                if (CurrentReceiptWHItem.QuantityEntered.GetValueOrDefault() >= 0)
                {
                    sMessage = "Please specify a valid value for quantity received. Credits require a negative value.";
                }
            }
            if ((CurrentReceiptWHItem.ItemID ?? "") == "")
            {
                sMessage = "Please select an item.";
            }

            if (sMessage != "")
            {
                CommonFunctions.ShowMessage(sMessage, this, false);
                return false;
            }
            return true;
        }

        /*** Constants ***/
        private const int WAREHOUSE_LOOKUP_REQUEST = 1;
        /// <summary>
        /// Request codes are distinct so OnActivityResult can tell which lookup answered.
        /// </summary>
        private const int ITEM_LOOKUP_REQUEST = 2;
        private const int JOB_LOOKUP_REQUEST = 3;
        private const int COSTTYPE_LOOKUP_REQUEST = 4;
        private const int EXPENSECODE_LOOKUP_REQUEST = 5;
        private const int UOM_LOOKUP_REQUEST = 6;
        private const int TAXCODE_LOOKUP_REQUEST = 7;
        /// <summary>
        /// Used as a dialog id, not a request code, so sharing no value with them is not required.
        /// </summary>
        private const int RESERVE_DATE = 0;

        /*** Class Variables ***/
        private bool IsSimplified = false;
        private bool TrackJobs = true;
        private bool ValueInventory = true;
        private bool POBasedReceipt = false;
        private bool Credit = false;
        private string sMessage = "";
        private string CurrentDataFormMode = "add";

        public List<ReceiptWHItem> WHItemsData = new List<ReceiptWHItem>();
        private InvReceipts IRSvc = new InvReceipts();

        private string AddEditView = "add";
        private string ItemAddEditMode = "add";

        private string IRKeyGUID = "";
        private string InventoryID = "";
        private bool ViewOnly = false;

        private ProgressDialog pb;
        /// <summary>
        /// Stays -1 unless the caller sent an index.
        /// </summary>
        private int CurrentWHItemIndex = -1;
        private LinearLayout llBusyView;
        private LinearLayout iriscreen;
        /// <summary>
        /// Read once in OnCreate and used only as the sequence number for an added line.
        /// </summary>
        private int ReceiptDetailsCount;

        /// <summary>
        /// The one item every handler reads and changes; OnCreate creates it and Save serializes it
        /// back.
        /// </summary>
        private ReceiptWHItem CurrentReceiptWHItem;
        // The cap of the tax code picked on this screen (field 3 of its lookup); null until one is picked.
        private decimal? TaxCodeLimit;

        private string CalledFrom = "";

        #endregion Form Event Handlers

        #region LookUp calls and its handlers

        /// <summary>
        /// Starts LookUpActivity with the lookup kind, the current key and display value, and extra
        /// filters that depend on the kind. The request code comes back in OnActivityResult, which
        /// decides how the reply is unpacked.
        /// </summary>
        private void CallLookup(string lookupcode, string callerscreen, string incomingid, string incomingvalue, int requestcode, string sCodeKey)
        {
            Intent intent = new Intent(this, typeof(LookUpActivity));
            intent.PutExtra("LookupCode", lookupcode);
            intent.PutExtra("CallerScreen", callerscreen);
            intent.PutExtra("CodeKey", sCodeKey);
            intent.PutExtra("incomingid", incomingid);
            intent.PutExtra("incomingvalue", incomingvalue);

            // Each lookup is narrowed by the values it depends on: items by warehouse, jobs and
            // tax codes by property, cost types by property and job key, expense codes by
            // property, job and cost type category, units by warehouse item.
            switch (lookupcode)
            {
                case "whitem":
                    intent.PutExtra("warehouseid", (CurrentReceiptWHItem.WarehouseID ?? ""));
                    break;
                case "jobforir":
                    intent.PutExtra("jobforirpropid", (CurrentReceiptWHItem.PropertyID ?? ""));
                    break;
                case "costtypeforir":
                    intent.PutExtra("costtypeforirpropid", (CurrentReceiptWHItem.PropertyID ?? ""));
                    intent.PutExtra("costtypeforirjobid", (CurrentReceiptWHItem.JobKey ?? ""));
                    break;
                case "ecforir":
                    intent.PutExtra("ecforirpropid", (CurrentReceiptWHItem.PropertyID ?? ""));
                    intent.PutExtra("ecforirjobid", (CurrentReceiptWHItem.Job ?? ""));
                    intent.PutExtra("ecforircosttype", (CurrentReceiptWHItem.CostTypeCategory ?? ""));
                    break;
                case "taxcodeforir":
                    intent.PutExtra("taxcodeforirpropid", (CurrentReceiptWHItem.PropertyID ?? ""));
                    break;
                case "uomforir":
                    intent.PutExtra("uomforirwhitemkey", (CurrentReceiptWHItem.WarehouseItemKey ?? ""));
                    break;
                default:
                    break;
            }

            // ReorderToFront brings an existing LookUpActivity instance to the top instead of
            // stacking a new one.
            intent.AddFlags(ActivityFlags.ReorderToFront);
            StartActivityForResult(intent, requestcode);
        }

        private void IRIWarehouseLookUp(object sender, EventArgs e)
        {
            // The warehouse has no separate key here, so its ID serves as both incoming id and
            // incoming value.
            CallLookup("wh", "", (CurrentReceiptWHItem.WarehouseID ?? ""), (CurrentReceiptWHItem.WarehouseID == null ? "" : CurrentReceiptWHItem.WarehouseID), WAREHOUSE_LOOKUP_REQUEST, "");
        }

        private void IRIItemLookUp(object sender, EventArgs e)
        {
            CallLookup("whitem", "", (CurrentReceiptWHItem.WarehouseItemKey ?? ""), (CurrentReceiptWHItem.ItemID == null ? "" : CurrentReceiptWHItem.ItemID), ITEM_LOOKUP_REQUEST, "");
        }

        private void IRIJobLookUp(object sender, EventArgs e)
        {
            CallLookup("jobforir", "", (CurrentReceiptWHItem.JobKey == null ? "" : CurrentReceiptWHItem.JobKey), (CurrentReceiptWHItem.Job == null ? "" : CurrentReceiptWHItem.Job), JOB_LOOKUP_REQUEST, "");
        }

        private void IRICostTypeLookUp(object sender, EventArgs e)
        {
            // The cost type's key is the job activity estimate key, which the cost type reply
            // sets.
            CallLookup("costtypeforir", "", (CurrentReceiptWHItem.JobActivityEstimateKey == null ? "" : CurrentReceiptWHItem.JobActivityEstimateKey), (CurrentReceiptWHItem.CostTypeCategory == null ? "" : CurrentReceiptWHItem.CostTypeCategory), COSTTYPE_LOOKUP_REQUEST, "");
        }

        private void IRIExpenseCodeLookUp(object sender, EventArgs e)
        {
            CallLookup("ecforir", "", (CurrentReceiptWHItem.ExpenseCode == null ? "" : CurrentReceiptWHItem.ExpenseCode), (CurrentReceiptWHItem.ExpenseCode == null ? "" : CurrentReceiptWHItem.ExpenseCode), EXPENSECODE_LOOKUP_REQUEST, "");
        }

        private void IRIUOMLookUp(object sender, EventArgs e)
        {
            CallLookup("uomforir", "", (CurrentReceiptWHItem.UOM == null ? "" : CurrentReceiptWHItem.UOM), (CurrentReceiptWHItem.UOM == null ? "" : CurrentReceiptWHItem.UOM), UOM_LOOKUP_REQUEST, "");
        }

        private void IRITaxCodeLookUp(object sender, EventArgs e)
        {
            // The tax code lookup sends the stored key and code, so the list can mark the current
            // choice.
            CallLookup("taxcodeforir", "", (CurrentReceiptWHItem.SalesTaxKey == null ? "" : CurrentReceiptWHItem.SalesTaxKey), (CurrentReceiptWHItem.SalesTaxCode == null ? "" : CurrentReceiptWHItem.SalesTaxCode), TAXCODE_LOOKUP_REQUEST, "");
        }
        #endregion LookUp calls and its handlers

        #region Reinitialization
        /// <summary>
        /// With all set, everything tied to the item is cleared too, down to a zero line total;
        /// either way the job details are cleared.
        /// </summary>
        private void ReinitializeSections(bool all)
        {
            if (all)
            {
                CurrentReceiptWHItem.WarehouseItemKey = null;
                CurrentReceiptWHItem.ItemID = null;
                CurrentReceiptWHItem.PropertyID = null;
                CurrentReceiptWHItem.PropertyKey = null;
                CurrentReceiptWHItem.UOM = null;
                CurrentReceiptWHItem.QuantityOnHand = null;
                CurrentReceiptWHItem.QuantityOrdered = null;
                CurrentReceiptWHItem.UnitCost = null;
                CurrentReceiptWHItem.WarehouseAccrueTaxAsIs = false;

                CurrentReceiptWHItem.LineTotal = default(decimal);
            }
            ReinitJobDetailsSection();
        }

        /// <summary>
        /// Clears the job and everything that depends on it, including drop ship, expense code and
        /// all tax values, because each is only valid for the job it was picked under.
        /// </summary>
        private void ReinitJobDetailsSection()
        {
            CurrentReceiptWHItem.Job = null;
            CurrentReceiptWHItem.JobKey = null;
            CurrentReceiptWHItem.DropShip = false;
            CurrentReceiptWHItem.Phase = null;
            CurrentReceiptWHItem.Cost = null;
            CurrentReceiptWHItem.CostTypeCategory = null;
            CurrentReceiptWHItem.Type = null;
            CurrentReceiptWHItem.ExpenseCode = null;
            CurrentReceiptWHItem.SalesTaxCode = null;
            CurrentReceiptWHItem.TaxPct = null;
            CurrentReceiptWHItem.SalesTaxKey = null;
            CurrentReceiptWHItem.TaxAmtValue = null;
        }
        #endregion Reinitialization

        /// <summary>
        /// Lookup replies arrive as "key|_|fields", where the fields after the marker are split on
        /// '|' and read by position. Only Ok results change the item; each case then redraws
        /// through SetupScreen.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            // Turns a tax percent into a fraction, 7 into 0.07.
            int taxcodepcntto100factor = 100;
            if (resultCode == Result.Ok)
            {
                string sValue = "";

                if (data != null)
                {
                    sValue = data.GetStringExtra("id");
                    string sValue2 = data.GetStringExtra("value");
                }

                switch (requestCode)
                {
                    case WAREHOUSE_LOOKUP_REQUEST:
                        {
                            CurrentReceiptWHItem.WarehouseID = sValue;
                            CommonFunctions.SetFieldValue(this, Resource.Id.IRItem_Warehouse, CurrentReceiptWHItem.WarehouseID, "textview");
                            // A new warehouse clears the item and all job data, since both belong
                            // to the previous warehouse.
                            ReinitializeSections(true);
                            SetupScreen();
                            break;
                        }
                    case ITEM_LOOKUP_REQUEST:
                        {
                            string[] bigdelimiters = new string[] { "|_|" };
                            // The part before "|_|" is the warehouse item key; the part after
                            // holds the item fields.
                            string[] bigDelimValues = sValue.Split(bigdelimiters, StringSplitOptions.None);
                            CurrentReceiptWHItem.WarehouseItemKey = bigDelimValues[0];
                            char[] delimiters = new char[] { '|' };
                            string[] ItemValues = bigDelimValues[1].Split(delimiters);

                            // Field positions: 0 item ID, 2 warehouse, 4 property ID, 5 property
                            // key, 7 unit, 8 unit cost, 9 accrue flag, 10 on hand, 11 ordered; at
                            // least twelve fields must arrive.
                            CurrentReceiptWHItem.WarehouseID = ItemValues[2];
                            CurrentReceiptWHItem.ItemID = ItemValues[0];
                            CurrentReceiptWHItem.PropertyID = ItemValues[4];
                            CurrentReceiptWHItem.PropertyKey = ItemValues[5];
                            CurrentReceiptWHItem.UOM = ItemValues[7];
                            // Numbers are parsed in the device culture, and the flag accepts
                            // "True" or "False" in any case.
                            CurrentReceiptWHItem.QuantityOnHand = Decimal.Parse(ItemValues[10]);
                            CurrentReceiptWHItem.QuantityOrdered = Decimal.Parse(ItemValues[11]);
                            CurrentReceiptWHItem.UnitCost = Decimal.Parse(ItemValues[8]);
                            CurrentReceiptWHItem.WarehouseAccrueTaxAsIs = Boolean.Parse(ItemValues[9]);
                            CurrentReceiptWHItem.LineTotal = (CurrentReceiptWHItem.UnitCost * CurrentReceiptWHItem.QuantityEntered);
                            CurrentReceiptWHItem.LineTotal = Decimal.Round(CurrentReceiptWHItem.LineTotal.GetValueOrDefault(), 2);

                            // A new item keeps its own fields just set but drops the job details
                            // chosen for the previous one.
                            ReinitializeSections(false);
                            SetupScreen();
                            break;
                        }
                    case JOB_LOOKUP_REQUEST:
                        {
                            string[] bigdelimiters = new string[] { "|_|" };
                            string[] bigDelimValues = sValue.Split(bigdelimiters, StringSplitOptions.None);

                            char[] delimiters = new char[] { '|' };
                            string[] sJobValues = bigDelimValues[1].Split(delimiters);

                            CurrentReceiptWHItem.Job = sJobValues[0];
                            CurrentReceiptWHItem.JobKey = bigDelimValues[0];

                            // A new job clears the cost type and everything after it, which were
                            // picked under the old job.
                            CurrentReceiptWHItem.JobActivityEstimateKey = null;
                            CurrentReceiptWHItem.Phase = null;
                            CurrentReceiptWHItem.Cost = null;
                            CurrentReceiptWHItem.CostTypeCategory = null;
                            CurrentReceiptWHItem.Type = null;
                            CurrentReceiptWHItem.ExpenseCode = null;
                            CurrentReceiptWHItem.SalesTaxCode = null;
                            CurrentReceiptWHItem.TaxPct = null;
                            CurrentReceiptWHItem.SalesTaxKey = null;
                            CurrentReceiptWHItem.TaxAmtValue = null;
                            SetupScreen();
                            break;
                        }
                    case COSTTYPE_LOOKUP_REQUEST:
                        {
                            string[] bigdelimiters = new string[] { "|_|" };
                            string[] bigDelimValues = sValue.Split(bigdelimiters, StringSplitOptions.None);

                            char[] delimiters = new char[] { '|' };
                            string[] sCostTypeValues = bigDelimValues[1].Split(delimiters);

                            // Field order in the reply is phase, cost, type, category; the key
                            // before the marker becomes the job activity estimate key that the
                            // cost type lookup sends back next time.
                            CurrentReceiptWHItem.Phase = sCostTypeValues[0];
                            CurrentReceiptWHItem.Cost = sCostTypeValues[1];
                            CurrentReceiptWHItem.CostTypeCategory = sCostTypeValues[3];
                            CurrentReceiptWHItem.Type = sCostTypeValues[2];
                            CurrentReceiptWHItem.JobActivityEstimateKey = bigDelimValues[0];
                            SetupScreen();
                            break;
                        }
                    case EXPENSECODE_LOOKUP_REQUEST:
                        {
                            string[] bigdelimiters = new string[] { "|_|" };
                            string[] bigDelimValues = sValue.Split(bigdelimiters, StringSplitOptions.None);

                            char[] delimiters = new char[] { '|' };
                            string[] sExpenseCodeValues = bigDelimValues[1].Split(delimiters, StringSplitOptions.None);

                            CurrentReceiptWHItem.ExpenseCode = sExpenseCodeValues[0];
                            // Tax values hang off the expense code, so picking a new code clears
                            // them.
                            CurrentReceiptWHItem.SalesTaxCode = null;
                            CurrentReceiptWHItem.TaxPct = null;
                            CurrentReceiptWHItem.SalesTaxKey = null;
                            CurrentReceiptWHItem.TaxAmtValue = null;
                            SetupScreen();
                            break;
                        }
                    case UOM_LOOKUP_REQUEST:
                        {
                            string[] bigdelimiters = new string[] { "|_|" };
                            string[] bigDelimValues = sValue.Split(bigdelimiters, StringSplitOptions.None);

                            char[] delimiters = new char[] { '|' };
                            string[] sUOMValues = bigDelimValues[1].Split(delimiters, StringSplitOptions.None);

                            CurrentReceiptWHItem.UOM = sUOMValues[0];
                            // Picking a unit also takes its unit cost from field 1 and recomputes
                            // the rounded line total.
                            CurrentReceiptWHItem.UnitCost = Decimal.Parse(sUOMValues[1]);
                            CurrentReceiptWHItem.LineTotal = (CurrentReceiptWHItem.UnitCost * CurrentReceiptWHItem.QuantityEntered);
                            CurrentReceiptWHItem.LineTotal = Decimal.Round(CurrentReceiptWHItem.LineTotal.GetValueOrDefault(), 2);
                            SetupScreen();
                            break;
                        }
                    case TAXCODE_LOOKUP_REQUEST:
                        {
                            string[] bigdelimiters = new string[] { "|_|" };
                            string[] bigDelimValues = sValue.Split(bigdelimiters, StringSplitOptions.None);

                            char[] delimiters = new char[] { '|' };
                            string[] sTaxCodeValues = bigDelimValues[1].Split(delimiters, StringSplitOptions.None);

                            CurrentReceiptWHItem.SalesTaxCode = sTaxCodeValues[0];
                            // Field 2 is the tax percent and field 3 the cap, which is kept in
                            // TaxCodeLimit for later recalculation.
                            CurrentReceiptWHItem.TaxPct = Decimal.Parse(sTaxCodeValues[2]);
                            CurrentReceiptWHItem.SalesTaxKey = bigDelimValues[0];
                            TaxCodeLimit = Decimal.Parse(sTaxCodeValues[3]);

                            // Tax is cost times quantity times the percent fraction, capped at
                            // field 3. Example: cost 20, quantity 5 and percent 7 give 100 × 0.07
                            // = 7.00; with a cap of 5 the tax becomes 5.
                            CurrentReceiptWHItem.TaxAmtValue = (CurrentReceiptWHItem.UnitCost * CurrentReceiptWHItem.QuantityEntered) * (CurrentReceiptWHItem.TaxPct / (decimal)taxcodepcntto100factor);
                            if (CurrentReceiptWHItem.TaxAmtValue > Decimal.Parse(sTaxCodeValues[3]))
                            {
                                CurrentReceiptWHItem.TaxAmtValue = Decimal.Parse(sTaxCodeValues[3]);
                            }
                            // The line total excludes tax and is rounded to two decimals as in
                            // GetCurrentItemLineTotal.
                            CurrentReceiptWHItem.LineTotal = (CurrentReceiptWHItem.UnitCost * CurrentReceiptWHItem.QuantityEntered);
                            CurrentReceiptWHItem.LineTotal = Decimal.Round(CurrentReceiptWHItem.LineTotal.GetValueOrDefault(), 2);
                            
                            SetupScreen();
                            break;
                        }
                    default:
                        break;
                }
            }
        }
    }
}

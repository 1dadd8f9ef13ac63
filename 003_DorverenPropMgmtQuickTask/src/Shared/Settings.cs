using Android.Widget;
using Dorveren.IPM.QuickTask.DataAccess;
using Dorveren.PropMgmt.QuickTask.Model;
using Dorveren.PropMgmt.QuickTask.Shared;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Json;

namespace Dorveren.PropMgmt.QuickTask.Shared
{
    /// <summary>
    /// Matches the receipt service but works on settings detail records; the fields are read the
    /// same way.
    /// </summary>
    public class Settings : IDisposable
    {
        public Settings()
        {
        }

        /// <summary>
        /// For "A" it fills in defaults for a new record; for "E" or "V" it only records the key;
        /// any other mode does nothing.
        /// </summary>
        public void InitializeSettings(string IRKeyGUID, CurrSettingsDetails CurrentData, string AddEditView = "", bool ValueInventory = true, bool TrackJobs = true, bool IsSimplifiedSetup = false)
        {
            switch (AddEditView)
            {
                case "A":
                    CurrentData.AccountingDate = DateTime.Now.ToString("MM/dd/yyyy");
                    CurrentData.FormMode = "add";
                    CurrentData.ValueInventory = ValueInventory;
                    CurrentData.TrackJobs = TrackJobs;
                    CurrentData.IsSimplifiedSetup = IsSimplifiedSetup;
                    // When inventory is not valued the batch key is set to the all-zero GUID
                    // string.
                    if (!CurrentData.ValueInventory)
                        CurrentData.BatchKey = Guid.Empty.ToString();
                    break;
                case "E":
                case "V":
                    CurrentData.Key = IRKeyGUID;
                    break;
            }
        }

        /// <summary>
        /// Every flag must be present as a JSON boolean, or the cast throws.
        /// </summary>
        public InventorySettings GetInvSettings(string sResponseMessage, InventorySettings InvSettings)
        {
            JsonValue json = JsonValue.Parse(sResponseMessage);
            InvSettings.TrackJobs = (bool)json["TrackJobs"];
            InvSettings.ValueInventory = (bool)json["ValueInventory"];
            InvSettings.IsSimplifiedSetup = (bool)json["IsSimplifiedSetup"];
            return InvSettings;
        }

        /// <summary>
        /// Appends to the list passed in; a null list skips every element and is returned as null.
        /// </summary>
        public List<InvReceipt> GetInvReceiptsList(string sResponseMessage, List<InvReceipt> InvReceipts)
        {
            JsonValue json = JsonValue.Parse(sResponseMessage);
            foreach (JsonValue IR in json)
            {
                if (InvReceipts != null)
                {
                    InvReceipts.Add(new InvReceipt
                    {
                        InventoryID = (IR["InventoryID"]).ToString(),
                        DocumentID = (string)IR["DocumentID"],
                        VendorID = (string)IR["VendorID"],
                        AccountingDate = (string)IR["AccountingDate"],
                        TotalAmount = (float)IR["TotalAmount"],
                        POID = (string)IR["POID"],
                        AllowDelete = (string)IR["AllowDelete"],
                        Key = (string)IR["Key"]
                    });
                }
            }
            return InvReceipts;
        }

        /// <summary>
        /// Copies a header and its detail lines into the given record; the required keys must be
        /// present with their types.
        /// </summary>
        public CurrSettingsDetails GetIRDetails(CurrSettingsDetails CurrentData, JsonValue obj)
        {
            CurrentData.DocumentID = (string)obj["DocumentID"];
            CurrentData.AccountingDate = (string)obj["AccountingDate"];
            CurrentData.VendorID = (string)obj["VendorID"];
            CurrentData.VendorKey = (string)obj["VendorKey"];
            CurrentData.VendorName = (string)obj["VendorName"];
            CurrentData.TotalAmount = (decimal)obj["TotalAmount"];
            CurrentData.ProrateAmount = (decimal)obj["ProrateAmount"];
            CurrentData.Key = (string)obj["Key"];
            CurrentData.TransType = (string)obj["TransType"];
            CurrentData.AllowQtyReceivedToExceedOrdered = (bool)obj["AllowQtyReceivedToExceedOrdered"];
            CurrentData.AllowOverrideUnitCostAtReceiving = (bool)obj["AllowOverrideUnitCostAtReceiving"];
            CurrentData.BatchApproved = (bool)obj["BatchApproved"];
            CurrentData.BatchKey = (string)obj["BatchKey"];
            CurrentData.BatchID = (string)obj["BatchID"];
            CurrentData.DetailLineItems1For1 = (bool)obj["DetailLineItems1For1"];
            CurrentData.mode = (string)obj["mode"];
            CurrentData.PhysicalCount = (string)obj["PhysicalCount"];
            CurrentData.POComment = (string)obj["POComment"];
            CurrentData.POID = (string)obj["POID"];
            CurrentData.TrackJobs = (bool)obj["TrackJobs"];
            CurrentData.ValueInventory = (bool)obj["ValueInventory"];
            // Only the exact label "Company" turns on simplified setup.
            CurrentData.IsSimplifiedSetup = (string)obj["EntityCompanyLabel"] == "Company" ? true : false;
            CurrentData.ViewOnly = (bool)obj["ViewOnly"];
            CurrentData.FormMode = (string)obj["FormMode"];
            CurrentData.InventoryID = (int)obj["InventoryID"];

            // A missing "ReceiptDetails" keeps the old list; a present one replaces it completely.
            if (obj["ReceiptDetails"] != null)
            {
                CurrentData.ReceiptDetails = new List<ReceiptWHItem>();

                for (int i = 0; i < obj["ReceiptDetails"].Count; i++)
                {
                    ReceiptWHItem item = new ReceiptWHItem
                    {
                        WarehouseID = (string)obj["ReceiptDetails"][i]["WarehouseID"],
                        ItemID = (string)obj["ReceiptDetails"][i]["ItemID"],
                        WarehouseItemKey = (string)obj["ReceiptDetails"][i]["WarehouseItemKey"],
                        InventorySeqNoValue = (int)obj["ReceiptDetails"][i]["InventorySeqNoValue"],
                        QuantityEntered = (decimal)obj["ReceiptDetails"][i]["QuantityEntered"],
                        Deleted = (bool?)obj["ReceiptDetails"][i]["Deleted"],
                        AllJobs = (bool?)obj["ReceiptDetails"][i]["AllJobs"],
                        DetailLineItems1For1 = (bool)obj["ReceiptDetails"][i]["DetailLineItems1For1"],
                        DropShip = (bool)obj["ReceiptDetails"][i]["DropShip"],
                        JobRelated = (string)obj["ReceiptDetails"][i]["JobRelated"],
                        Job = (string)obj["ReceiptDetails"][i]["Job"],
                        JobActivityEstimateKey = (string)obj["ReceiptDetails"][i]["JobActivityEstimateKey"],
                        JobKey = (string)obj["ReceiptDetails"][i]["JobKey"],
                        LineTotal = (decimal)obj["ReceiptDetails"][i]["LineTotal"],
                        MissingGLData = (bool?)obj["ReceiptDetails"][i]["MissingGLData"],
                        PoLineKey = (string)obj["ReceiptDetails"][i]["PoLineKey"],
                        PropertyID = (string)obj["ReceiptDetails"][i]["PropertyID"],
                        PropertyKey = (string)obj["ReceiptDetails"][i]["PropertyKey"],
                        Cost = (string)obj["ReceiptDetails"][i]["Cost"],
                        CostLevel = (string)obj["ReceiptDetails"][i]["CostLevel"],
                        CostTypeCategory = (string)obj["ReceiptDetails"][i]["CostTypeCategory"],
                        Phase = (string)obj["ReceiptDetails"][i]["Phase"],
                        ExpenseCode = (string)obj["ReceiptDetails"][i]["ExpenseCode"],
                        ExpenseCodePO = (string)obj["ReceiptDetails"][i]["ExpenseCodePO"],
                        QuantityOnHand = (decimal)obj["ReceiptDetails"][i]["QuantityOnHand"],
                        QuantityOrdered = (decimal)obj["ReceiptDetails"][i]["QuantityOrdered"],
                        QuantityRemaining = (decimal)obj["ReceiptDetails"][i]["QuantityRemaining"],
                        ReserveNeededDate = (string)obj["ReceiptDetails"][i]["ReserveNeededDate"],
                        SalesTaxCode = (string)obj["ReceiptDetails"][i]["SalesTaxCode"],
                        SalesTaxCodePO = (string)obj["ReceiptDetails"][i]["SalesTaxCodePO"],
                        SalesTaxKey = (string)obj["ReceiptDetails"][i]["SalesTaxKey"],
                        TaxAmtValue = (decimal)obj["ReceiptDetails"][i]["TaxAmtValue"],
                        Type = (string)obj["ReceiptDetails"][i]["Type"],
                        UnitCost = (decimal)obj["ReceiptDetails"][i]["UnitCost"],
                        UOM = (string)obj["ReceiptDetails"][i]["UOM"],
                        WarehouseAccrueTax = (bool?)obj["ReceiptDetails"][i]["WarehouseAccrueTax"],
                        WarehouseAccrueTaxAsIs = (bool?)obj["ReceiptDetails"][i]["WarehouseAccrueTaxAsIs"]
                    };
                    // Rounds to cents with banker's rounding, for example 2.345 becomes 2.34.
                    item.LineTotal = Math.Round(item.LineTotal ?? 0, 2);
                    // A missing tax percent stays null instead of making the decimal cast fail.
                    if (obj["ReceiptDetails"][i]["TaxPct"] == null)
                        item.TaxPct = null;
                    else
                        item.TaxPct = (decimal)obj["ReceiptDetails"][i]["TaxPct"];

                    CurrentData.ReceiptDetails.Add(item);
                    item = null;
                }
            }
            return CurrentData;
        }



        public void Dispose()
        {

        }



    }
}

/*
 * Supports physical counts of warehouses. It seeds a WarehousePC for a new count, lists warehouses
 * from a JSON array, copies a count header and its items from a parsed object, and checks the one
 * required field. It keeps no state and is not IDisposable.
 */
using Android.Widget;
using Dorveren.PropMgmt.QuickTask.Model;
using Dorveren.PropMgmt.QuickTask.Shared;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Json;

namespace Dorveren.PropMgmt.QuickTask.Shared
{
    public class WarehouseService
    {
        /// <summary>
        /// Modes "A", "E" and "V" leave CurrentData unchanged. Only an unrecognized or empty mode
        /// stores WHKeyGUID on it.
        /// </summary>
        public void InitializeWarehousePC(string WHKeyGUID, WarehousePC CurrentData, string AddEditView = "")
        {
            switch (AddEditView)
            {
                case "A":
                case "E":
                case "V":
                    break;
                default:
                    //not add or edit or view so this is a new PC request
                    CurrentData.WarehouseKeyGUID = WHKeyGUID;
                    break;
            }
        }

        /// <summary>
        /// Appends one Warehouse per array element to the caller's list. A null list adds nothing
        /// and returns null.
        /// </summary>
        public List<Warehouse> GetWarehousesList(string sResponseMessage, List<Warehouse> Warehouses)
        {
            JsonValue json = JsonValue.Parse(sResponseMessage);
            foreach (JsonValue WH in json)
            {
                if (Warehouses != null)
                {
                    Warehouses.Add(new Warehouse
                    {
                        WarehouseID = (string)WH["WarehouseID"],
                        WarehouseDesc = (string)WH["WarehouseDesc"],
                        KeyGUID = (string)WH["KeyGUID"],
                        PropertyGUID = (string)WH["PropertyGUID"],
                        IsPCInProgress = (bool)WH["IsPCInProgress"],
                        WHItemCount = (int)WH["WHItemCount"]
                    });
                }
            }

            return Warehouses;
        }

        /// <summary>
        /// Copies the count header onto CurrentData and returns that same instance. An absent or
        /// wrongly typed header key throws partway through, leaving CurrentData partly updated.
        /// </summary>
        public WarehousePC GetWarehousePCDetail(JsonValue obj, WarehousePC CurrentData)
        {
            CurrentData.KeyGUID = (string)obj["KeyGUID"];
            CurrentData.InventoryID = (int)obj["InventoryID"];
            CurrentData.DocumentID = (string)obj["DocumentID"];
            CurrentData.AccountingDate = (string)obj["AccountingDate"];
            CurrentData.PostToGL = (bool)obj["PostToGL"];
            CurrentData.ValueInventory = (bool)obj["ValueInventory"];
            CurrentData.WarehouseKeyGUID = (string)obj["WarehouseKeyGUID"];
            CurrentData.WarehouseID = (string)obj["WarehouseID"];
            CurrentData.WarehouseDescription = (string)obj["WarehouseDescription"];
            
            // ContainsKey is checked first, so a response without an Items key skips the list
            // instead of failing. Items set to JSON null is skipped too, and any earlier list is
            // kept.
            if (obj.ContainsKey("Items") && obj["Items"] != null)
            {
                CurrentData.Items = new List<PCWarehouseItem>();

                for (int i = 0; i < obj["Items"].Count; i++)
                {
                    // NewQuantity falls back to 0 through ?? when its JSON value is null, so an
                    // uncounted item reads as 0 instead of failing the cast.
                    PCWarehouseItem item = new PCWarehouseItem()
                    {
                        DetailKeyGUID = (string)obj["Items"][i]["DetailKeyGUID"],
                        HeaderKeyGUID = (string)obj["Items"][i]["HeaderKeyGUID"],
                        SeqNo = (int)obj["Items"][i]["SeqNo"],
                        ItemKeyGUID = (string)obj["Items"][i]["ItemKeyGUID"],
                        ItemID = (string)obj["Items"][i]["ItemID"],
                        ItemDescription = (string)obj["Items"][i]["ItemDescription"],
                        OldQuantity = (float)obj["Items"][i]["OldQuantity"],
                        NewQuantity = (float)(obj["Items"][i]["NewQuantity"] ?? 0),
                        NewQuantitySet = (bool)obj["Items"][i]["NewQuantitySet"],
                        PhysicalCountUnitCost = (float)obj["Items"][i]["PhysicalCountUnitCost"],
                        UOM = (string)obj["Items"][i]["UOM"],
                        OrderUOM = (string)obj["Items"][i]["OrderUOM"],
                        StoreUOM = (string)obj["Items"][i]["StoreUOM"],
                        IssueUOM = (string)obj["Items"][i]["IssueUOM"],
                        IssuePerStore = (int)obj["Items"][i]["IssuePerStore"],
                        IssuePerOrder = (int)obj["Items"][i]["IssuePerOrder"],
                        StorePerOrder = (int)obj["Items"][i]["StorePerOrder"],
                        AdjustmentQuantity = (float)obj["Items"][i]["AdjustmentQuantity"],
                        Bin = (string)obj["Items"][i]["Bin"]
                    };

                    // Once a new quantity has been set, AdjustmentQuantity is recomputed as new
                    // minus old, replacing the server's figure; for example, old 12 and new 9 give
                    // -3. Otherwise the server value stands.
                    if (item.NewQuantitySet)
                        item.AdjustmentQuantity = item.NewQuantity.Value - item.OldQuantity;

                    CurrentData.Items.Add(item);
                    item = null;
                }
            }
            return CurrentData;
        }

        /// <summary>
        /// Returns an empty string when valid, and otherwise one newline-terminated message per
        /// failed rule. Only a null or empty DocumentID is rejected, so whitespace passes.
        /// </summary>
        public string ValidateWarehouseData(WarehousePC CurrentData)
        {
            string sErrors = "";

            //basic validations
            if (CurrentData.DocumentID == null || CurrentData.DocumentID == "")
            {
                sErrors = sErrors + "Document ID is required.\n";
            }

            return sErrors;
        }
    }
}

/*
 * Turns JSON response text from the property management API into PO and POLineItem model objects:
 * lists for summary screens and single objects for detail screens. Each method parses its own
 * string with System.Json and keeps no state, so the calls can come in any order. Dispose does
 * nothing, so wrapping an instance in a using block releases nothing.
 */
using System;
using System.Collections.Generic;
using Dorveren.PropMgmt.QuickTask.Model;
using System.Json;

namespace Dorveren.PropMgmt.QuickTask.Shared
{
    public class PurchaseOrders:IDisposable
    {
        public PurchaseOrders()
        {
        }

        
        /// <summary>
        /// Expects the response to be a JSON array with one purchase order object per element, and
        /// reads only the four summary keys from each.
        /// </summary>
        public List<PO> GetPOData(string sResponseMessage)
        {
            JsonValue json = JsonValue.Parse(sResponseMessage);
            List<PO> POlist = new List<PO>();
            foreach (JsonValue jsonItem in json)
            {
                if (POlist != null)
                {
                    POlist.Add(new PO
                    {
                        POId =jsonItem["POId"],
                        PODesc = jsonItem["PODesc"],
                        POAmount = jsonItem["POAmount"],
                        KeyGUID = jsonItem["KeyGUID"],
                    });
                }
            }
            return POlist;
        }

        public PO GetPODetail(string sResponseMessage)
        {
            JsonValue json = JsonValue.Parse(sResponseMessage);
            
                return new PO
                {
                    POId = json["POId"],
                    PODesc = json["PODesc"],
                    POAmount = json["POAmount"],
                    KeyGUID = json["KeyGUID"],
                    Vendor = json["Vendor"],
                    PODate = String.Format("{0:MM/dd/yyyy}", DateTime.Parse((string)json["PODate"])),
                };
            
        }

        public POLineItem GetPOItemDetail(string sResponseMessage)
        {
            JsonValue json = JsonValue.Parse(sResponseMessage);

            return new POLineItem
            {
                ExpenseCode = json["ExpenseCode"],
                ExpenseCodeDesc = json["CodeDesc"],
                LineItemAmt = json["LineItemAmount"],
                TransDesc = json["TransDesc"],
                MTDActual = json["MTDActual"],
                MTDBudget = json["MTDBudget"],
                YTDActual = json["YTDActual"],
                YTDBudget = json["YTDBudget"],
                Property = (string)json["PropertyID"] + " - " +  (string)json["PropertyName"],
            };

        }

        public List<POLineItem> GetPOLineItems(string sResponseMessage)
        {
            JsonValue json = JsonValue.Parse(sResponseMessage);
            List<POLineItem> POlist = new List<POLineItem>();

            // The line items sit in the response object's "POItems" array and use different keys
            // (POItemDesc, POItemAmount, TranKeyGUID) from the single item detail.
            var poLineItems = json["POItems"];

            foreach (JsonValue jsonItem in poLineItems)
            {
                if (POlist != null)
                {
                    POlist.Add(new POLineItem
                    {
                        LineItemDesc = (string)jsonItem["POItemDesc"],
                        LineItemAmt = jsonItem["POItemAmount"],
                        ItemKeyGUID = (string)jsonItem["TranKeyGUID"]
                    });
                }
            }
            return POlist;
        }
        
        #region IDisposable implementation

        public void Dispose()
        {
        }

        #endregion


    }
}

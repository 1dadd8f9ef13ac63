/*
 * Maps invoice JSON responses onto invoice models: a summary list of invoices to authorize, and a
 * single invoice with its detail lines. Both methods parse raw response text with System.Json and
 * rewrite the date fields as MM/dd/yyyy text under the invariant culture. The class keeps no
 * state, and Dispose does nothing.
 */
using Android.Widget;
using Dorveren.PropMgmt.QuickTask.Model;
using System;
using System.Collections.Generic;
using System.Json;

namespace Dorveren.PropMgmt.QuickTask.Shared
{
    public class InvoiceService : IDisposable
    {
        public InvoiceService()
        {

        }

        /// <summary>
        /// Adds one InvoiceToAuth per array element to the caller's list. With a null list nothing
        /// is added and null is returned.
        /// </summary>
        public List<InvoiceToAuth> GetInvoiceList(string sResponseMessage, List<InvoiceToAuth> InvoicesList)
        {
            JsonValue json = JsonValue.Parse(sResponseMessage);
            foreach (JsonValue IR in json)
            {
                if (InvoicesList != null)
                {
                    // Dates are parsed with DateTime.Parse under the device's current culture and
                    // written back with the invariant culture, so the output always uses slashes.
                    // DueDate may be null and then stays null; InvoiceDate has no such check.
                    InvoicesList.Add(new InvoiceToAuth
                    {
                        InvoiceGUID = (string)IR["InvoiceGUID"],
                        InvoiceID = (string)IR["InvoiceID"],
                        InvoiceDesc = (string)IR["InvoiceDesc"],
                        InvoiceDate = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:MM/dd/yyyy}", DateTime.Parse((string)IR["InvoiceDate"])),
                        VendorID = (string)IR["VendorID"],
                        VendorShortName = (string)IR["VendorShortName"],
                        DueDate = (string)IR["DueDate"] == null ? null : string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:MM/dd/yyyy}", DateTime.Parse((string)IR["DueDate"])),
                        InvoiceAmount = (float)IR["InvoiceAmount"],
                    });
                }
            }
            return InvoicesList;
        }

        /// <summary>
        /// A non-null inv acts only as a switch. It is replaced by a new InvoiceData built from the
        /// response, so the caller must use the return value, since its own reference still points
        /// at the old object. Passing null returns null after the text has been parsed.
        /// </summary>
        public InvoiceData GetInvoice(string sResponseMessage, InvoiceData inv)
        {
            JsonValue json = JsonValue.Parse(sResponseMessage);

            if (inv != null)
            {
                inv = new InvoiceData
                {
                    Key = (string)json["Key"],
                    InvoiceID = (string)json["InvoiceID"],
                    InvoiceDesc = (string)json["InvoiceDesc"],
                    InvoiceDate = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:MM/dd/yyyy}", DateTime.Parse((string)json["InvoiceDate"])),
                    VendorID = (string)json["VendorID"],
                    VendorShortName = (string)json["VendorShortName"],
                    DueDate = (string)json["DueDate"] == null ? null : string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:MM/dd/yyyy}", DateTime.Parse((string)json["DueDate"])),
                    InvoiceAmount = (float)json["InvoiceAmount"],
                    Type = (string)json["Type"],
                    VendorAddress1 = (string)json["VendorAddress1"],
                    VendorAddress2 = (string)json["VendorAddress2"],
                    VendorCity = (string)json["VendorCity"],
                    VendorState = (string)json["VendorState"],
                    VendorZip = (string)json["VendorZip"],
                    Status = (string)json["Status"],
                };

                // Detail lines are built only when DetailData is not JSON null; otherwise
                // DetailData keeps the new object's default.
                if (json["DetailData"] != null)
                {
                    inv.DetailData = new List<InvoiceDetailData>();

                    for (int i = 0; i < json["DetailData"].Count; i++)
                    {
                        InvoiceDetailData item = new InvoiceDetailData
                        {
                            LineDesc = (string)json["DetailData"][i]["LineDesc"],
                            LineItemAmount = (float)json["DetailData"][i]["LineItemAmount"],
                            LineItemKey = (string)json["DetailData"][i]["LineItemKey"],
                        };

                        inv.DetailData.Add(item);
                        item = null;
                    }
                }
            }

            return inv;
        }

        public void Dispose()
        {

        }
    }    
}

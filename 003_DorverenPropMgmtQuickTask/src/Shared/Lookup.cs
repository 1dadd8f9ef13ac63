/*
 * Turns lookup codes into display titles and into lists of LookupData entries (Id, Value,
 * sometimes MoreInfo) for pick lists. Entries come from three sources: a JSON response string,
 * tenant profiles read through DataAccess.GetAll, or fixed lists written into the code. The same
 * lowercase code string selects the behaviour in every method, and matching is exact and
 * case-sensitive. GetLookupDataList parses the response and appends one entry per element, shaped
 * by the code. The SQLite and static methods build fresh lists only for the codes they know and
 * hand back the passed list untouched for any other code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Json;
using Dorveren.IPM.QuickTask.DataAccess;
using Dorveren.PropMgmt.QuickTask.Model;

namespace Dorveren.PropMgmt.QuickTask.Shared
{
    /// <summary>
    /// Has no fields, so each call depends only on its arguments and one instance can serve any
    /// number of lookups.
    /// </summary>
    public class Lookup
    {
        public Lookup()
        {

        }

        /// <summary>
        /// Picks a title with a switch on the exact code string. CodeKey is read only for
        /// "guestunitsubtype" and "propertyefin", and every other case ignores it.
        /// </summary>
        public string LookupTitle(string LookupCode, string CodeKey = "")
        {
            string sLookupTitle = string.Empty;
            if (LookupCode != null)
            {
                switch (LookupCode)
                {
                    case "tenantid":
                        sLookupTitle = "Tenant";
                        break;
                    case "priority":
                        sLookupTitle = "Priority";
                        break;
                    case "type":
                        sLookupTitle = "Type";
                        break;
                    case "item":
                        sLookupTitle = "Item";
                        break;
                    case "problem":
                        sLookupTitle = "Problem";
                        break;
                    case "resident":
                        sLookupTitle = "Resident";
                        break;
                    case "building":
                        sLookupTitle = "Building";
                        break;
                    case "unit":
                        sLookupTitle = "Unit";
                        break;
                    case "location":
                        sLookupTitle = "Location";
                        break;
                    case "assignedto":
                        sLookupTitle = "Employee/Vendor";
                        break;
                    case "typeofcontact":
                        sLookupTitle = "Contact Type";
                        break;
                    case "contactactiontaken":
                        sLookupTitle = "Contact Action Taken";
                        break;
                    case "leasingagent":
                        sLookupTitle = "Leasing Agent";
                        break;
                    case "guestunittype":
                        sLookupTitle = "Unit Type";
                        break;
                    case "availabilityunittype":
                        sLookupTitle = "Type/Sub-Type";
                        break;
                    case "availabilitysortorder":
                        sLookupTitle = "Sort Order";
                        break;
                    case "availabilitybedrooms":
                        sLookupTitle = "No. of Bedrooms";
                        break;
                    case "guestunitsubtype":
                        // CodeKey is placed inside the parentheses as given. For example, "A"
                        // gives "Unit Sub Type (A)" and the default empty CodeKey gives "Unit Sub
                        // Type ()".
                        sLookupTitle = "Unit Sub Type (" + CodeKey + ")";
                        break;
                    case "guestmktgsourcecode":
                        sLookupTitle = "Marketing Source";
                        break;
                    case "guestactiontaken":
                        sLookupTitle = "Guest Action Taken";
                        break;
                    case "pricerange":
                        sLookupTitle = "Price Range";
                        break;
                    case "community":
                        sLookupTitle = "Community";
                        break;
                    case "movingreason":
                        sLookupTitle = "Moving Reason";
                        break;
                    case "preferredcontact":
                        sLookupTitle = "Preferred Contact";
                        break;
                    case "class":
                        sLookupTitle = "Class";
                        break;
                    case "guestmemos":
                        sLookupTitle = "Guest Card Memo Form";
                        break;
                    case "invvendor":
                    case "invauthvendor":
                        sLookupTitle = "Vendor";
                        break;
                    case "propertyefin":
                        // Appending "" turns a null CodeKey into an empty string, so null and ""
                        // both fall back to "Property". Any other CodeKey becomes the whole title.
                        if (CodeKey + "" != "")
                            sLookupTitle = CodeKey;
                        else
                            sLookupTitle = "Property";
                        break;
                    case "whitem":
                        sLookupTitle = "Warehouse Item";
                        break;
                    case "jobforir":
                        sLookupTitle = "Job";
                        break;
                    case "costtypeforir":
                        sLookupTitle = "Cost Activity";
                        break;
                    case "ecforir":
                    case "ecforia":
                        sLookupTitle = "Expense Code";
                        break;
                    case "taxcodeforir":
                        sLookupTitle = "Sales Tax Code";
                        break;
                    case "uomforir":
                        sLookupTitle = "UOM";
                        break;
                    default:
                        // Codes with no case here come back unchanged as their own title. For
                        // example, "wh" and "batch" are filled by GetLookupDataList but show as
                        // "wh" and "batch" here.
                        sLookupTitle = LookupCode;
                        break;
                }
            }
            else
            {
                // A null code returns null, not an empty string.
                sLookupTitle = LookupCode;
            }

            return sLookupTitle;
        }

        /// <summary>
        /// Appends server rows to the given list rather than replacing it, so entries already in
        /// the list stay in front. Returns the same list, or a new list for bedrooms; null when no
        /// list is passed.
        /// </summary>
        public List<LookupData> GetLookupDataList(string sResponseMessage, List<LookupData> LookupTableData, string LookupCode)
        {
            // The parsed response is enumerated element by element, and each element is read as an
            // object with named string fields. A parse error throws before anything is added. An
            // empty array adds nothing and goes on to the post-loop steps.
            foreach (JsonValue dItem in JsonValue.Parse(sResponseMessage))
            {
                // With no list passed, the response is still parsed and looped over, but nothing
                // is kept and null is returned.
                if (LookupTableData != null)
                {
                    if (LookupCode != null && LookupCode == "resident")
                    {
                        // The Id packs four keys in a fixed order,
                        // property|building|unit|resident, e.g. "P1|B2|101|7". Callers that split
                        // it depend on this order. ResiId may arrive as a number or as a string;
                        // a string is taken without its JSON quotes.
                        LookupTableData.Add(new LookupData { Id = (string)dItem["PropertyId"] + "|" + (string)dItem["BldgId"] + "|" + (string)dItem["UnitId"] + "|" + (dItem["ResiId"].JsonType == JsonType.String ? (string)dItem["ResiId"] : dItem["ResiId"].ToString()), Value = (string)dItem["Last"] + ", " + (string)dItem["First"] });
                    }
                    else if (LookupCode != null && LookupCode == "location")
                    {
                        // The location GUID becomes the Id, so the caller gets the GUID back when
                        // the user picks the description.
                        LookupTableData.Add(new LookupData { Id = (string)dItem["LocationGUID"], Value = (string)dItem["LocationDesc"] });
                    }
                    else if (LookupCode != null && LookupCode == "assignedto")
                    {
                        // Id joins the GUID and its type with "|", so a caller can split them
                        // apart again. For example, "g1" and "T" give "g1|T". Value shows only the
                        // name.
                        LookupTableData.Add(new LookupData { Id = (string)dItem["AssignedToGUID"] + "|" + (string)dItem["AssignedToType"], Value = (string)dItem["AssignedToValue"] });
                    }
                    else if (LookupCode != null && LookupCode == "building")
                    {
                        // Building, unit, bedrooms and class use one field for both Id and Value,
                        // so the list shows the raw code.
                        LookupTableData.Add(new LookupData { Id = (string)dItem["BldgId"], Value = (string)dItem["BldgId"] });
                    }
                    else if (LookupCode != null && LookupCode == "unit")
                    {
                        LookupTableData.Add(new LookupData { Id = (string)dItem["UnitId"], Value = (string)dItem["UnitId"] });
                    }
                    else if (LookupCode != null && LookupCode == "type")
                    {
                        // Type, item and problem share this exact mapping, from KeyGUID to Desc.
                        LookupTableData.Add(new LookupData { Id = (string)dItem["KeyGUID"], Value = (string)dItem["Desc"] });
                    }
                    else if (LookupCode != null && LookupCode == "item")
                    {
                        LookupTableData.Add(new LookupData { Id = (string)dItem["KeyGUID"], Value = (string)dItem["Desc"] });
                    }
                    else if (LookupCode != null && LookupCode == "problem")
                    {
                        LookupTableData.Add(new LookupData { Id = (string)dItem["KeyGUID"], Value = (string)dItem["Desc"] });
                    }
                    else if (LookupCode != null && LookupCode == "contactactiontaken")
                    {
                        // Value appends the Id in parentheses, so users see the code beside its
                        // text. For example, Id "X" and Value "Called" give "Called (X)". Guest
                        // actions, leasing agents, communities, moving reasons, "wh" and marketing
                        // sources follow the same pattern with their own field names.
                        LookupTableData.Add(new LookupData { Id = (string)dItem["Id"], Value = (string)dItem["Value"] + " (" + (string)dItem["Id"] + ")" });
                    }
                    else if (LookupCode != null && LookupCode == "leasingagent")
                    {
                        LookupTableData.Add(new LookupData { Id = (string)dItem["Code"], Value = (string)dItem["AgentName"] + " (" + (string)dItem["Code"] + ")" });
                    }
                    else if (LookupCode != null && LookupCode == "guestunittype")
                    {
                        // The sub-type and its dash appear only when UnitSubType is non-empty. For
                        // example, "A", "1" and "Studio" give "A - 1 (Studio)", while "A", "" and
                        // "Studio" give "A (Studio)". Id keeps the combined TypeSubType field.
                        LookupTableData.Add(new LookupData { Id = (string)dItem["TypeSubType"], Value = (string)dItem["UnitType"] + (((string)dItem["UnitSubType"] == "") ? "" : " - " + (string)dItem["UnitSubType"]) + " (" + (string)dItem["UnitTypeDesc"] + ")" });
                    }
                    else if (LookupCode != null && LookupCode == "availabilityunittype")
                    {
                        // Same mapping as "guestunittype", kept as a separate branch for the
                        // availability code.
                        LookupTableData.Add(new LookupData { Id = (string)dItem["TypeSubType"], Value = (string)dItem["UnitType"] + (((string)dItem["UnitSubType"] == "") ? "" : " - " + (string)dItem["UnitSubType"]) + " (" + (string)dItem["UnitTypeDesc"] + ")" });
                    }
                    else if (LookupCode != null && LookupCode == "availabilitybedrooms")
                    {
                        // Bedrooms values can repeat across rows, so duplicates are removed after
                        // the loop.
                        LookupTableData.Add(new LookupData { Id = (string)dItem["Bedrooms"], Value = (string)dItem["Bedrooms"] });
                    }
                    else if (LookupCode != null && LookupCode == "guestactiontaken")
                    {
                        LookupTableData.Add(new LookupData { Id = (string)dItem["Id"], Value = (string)dItem["Value"] + " (" + (string)dItem["Id"] + ")" });
                    }
                    else if (LookupCode != null && LookupCode == "class")
                    {
                        LookupTableData.Add(new LookupData { Id = (string)dItem["Value"], Value = (string)dItem["Value"] });
                    }
                    else if (LookupCode != null && LookupCode == "pricerange")
                    {
                        // RangeLowEnd and RangeHighEnd are money amounts, read as decimals from a
                        // JSON number or numeric string. Each end is shown in the device culture's
                        // currency format, e.g. 500 and 750 give "$500.00 - $750.00" under en-US.
                        LookupTableData.Add(new LookupData { Id = (string)dItem["Code"], Value = string.Format("{0:c}", (decimal)dItem["RangeLowEnd"]) + " - " + string.Format("{0:c}", (decimal)dItem["RangeHighEnd"]) });
                    }
                    else if (LookupCode != null && LookupCode == "community")
                    {
                        // Same code-in-parentheses shape as the action-taken codes.
                        LookupTableData.Add(new LookupData { Id = (string)dItem["Code"], Value = (string)dItem["Desc"] + " (" + (string)dItem["Code"] + ")" });
                    }
                    else if (LookupCode != null && LookupCode == "movingreason")
                    {
                        LookupTableData.Add(new LookupData { Id = (string)dItem["Code"], Value = (string)dItem["Desc"] + " (" + (string)dItem["Code"] + ")" });
                    }
                    else if (LookupCode != null && (LookupCode == "invvendor" || LookupCode == "invauthvendor"))
                    {
                        // Desc must hold at least two "|"-separated parts, or reading
                        // OutputList[1] throws. For example, Code "C9" with Desc "V100|North"
                        // gives Id "C9|V100" and Value "V100 - North".
                        char[] delimiterChars = { '|' };

                        string[] OutputList = ((string)dItem["Desc"]).Split(delimiterChars);
                        LookupTableData.Add(new LookupData { Id = (string)dItem["Code"] + "|" + OutputList[0], Value = OutputList[0] + " - " + OutputList[1] });
                    }
                    else if (LookupCode != null && LookupCode == "propertyefin")
                    {
                        // Same split and Id shape as the vendor codes, so Id is Code joined with
                        // the first Desc part.
                        char[] delimiterChars = { '|' };

                        string[] OutputList = ((string)dItem["Desc"]).Split(delimiterChars);
                        LookupTableData.Add(new LookupData { Id = (string)dItem["Code"] + "|" + OutputList[0], Value = OutputList[0] + " - " + OutputList[1] });
                    }
                    else if (LookupCode != null && LookupCode == "batch")
                    {
                        // Same Code|first-part Id as the vendor codes. The extra batch entry is
                        // added only after the loop.
                        char[] delimiterChars = { '|' };

                        string[] OutputList = ((string)dItem["Desc"]).Split(delimiterChars);
                        LookupTableData.Add(new LookupData { Id = (string)dItem["Code"] + "|" + OutputList[0], Value = OutputList[0] + " - " + OutputList[1] });
                    }
                    else if (LookupCode != null && LookupCode == "wh")
                    {
                        // Same code-in-parentheses display as "community".
                        LookupTableData.Add(new LookupData { Id = (string)dItem["Code"], Value = (string)dItem["Desc"] + " (" + (string)dItem["Code"] + ")" });
                    }
                    else if (LookupCode != null && LookupCode == "whitem")
                    {
                        char[] delimiterChars = { '|' };

                        string[] OutputList = ((string)dItem["Desc"]).Split(delimiterChars);
                        // Desc needs at least three parts, and the third is shown before the
                        // first. For example, "A|B|C" displays "C - A". The unsplit Desc is kept
                        // in MoreInfo for later use.
                        LookupTableData.Add(new LookupData { Id = (string)dItem["Code"], Value = OutputList[2] + " - " + OutputList[0], MoreInfo = (string)dItem["Desc"] });
                    }
                    else if (LookupCode != null && LookupCode == "jobforir")
                    {
                        char[] delimiterChars = { '|' };

                        string[] OutputList = ((string)dItem["Desc"]).Split(delimiterChars);
                        // Shows the first two Desc parts and keeps the whole Desc in MoreInfo. Id
                        // is the plain Code.
                        LookupTableData.Add(new LookupData { Id = (string)dItem["Code"], Value = OutputList[0] + " - " + OutputList[1], MoreInfo = (string)dItem["Desc"] });
                    }
                    else if (LookupCode != null && LookupCode == "costtypeforir")
                    {
                        char[] delimiterChars = { '|' };

                        string[] OutputList = ((string)dItem["Desc"]).Split(delimiterChars);
                        // Desc needs four parts. For example, "01|200|L|Labor" displays "Labor -
                        // [Phase: 01]; [Cost: 200]; [Cost Type: L]", with two spaces after the
                        // dash. MoreInfo here comes from its own response field, not from Desc.
                        LookupTableData.Add(new LookupData { Id = (string)dItem["Code"], Value = OutputList[3] + " -  [Phase: " + OutputList[0] + "]; [Cost: " + OutputList[1] + "]; [Cost Type: " + OutputList[2] + "]", MoreInfo = (string)dItem["MoreInfo"] });
                    }
                    else if (LookupCode != null && (LookupCode == "ecforir" || LookupCode == "ecforia"))
                    {
                        char[] delimiterChars = { '|' };

                        string[] OutputList = ((string)dItem["Desc"]).Split(delimiterChars);
                        // Unlike the other split codes, Id is the first Desc part rather than
                        // Code. Both expense-code variants share this mapping.
                        LookupTableData.Add(new LookupData { Id = OutputList[0], Value = OutputList[0] + " - " + OutputList[1], MoreInfo = (string)dItem["MoreInfo"] });
                    }
                    else if (LookupCode != null && LookupCode == "taxcodeforir")
                    {
                        char[] delimiterChars = { '|' };

                        string[] OutputList = ((string)dItem["Desc"]).Split(delimiterChars);
                        // Id is Code, Value is the first two Desc parts, and MoreInfo is copied
                        // from the response.
                        LookupTableData.Add(new LookupData { Id = (string)dItem["Code"], Value = OutputList[0] + " - " + OutputList[1], MoreInfo = (string)dItem["MoreInfo"] });
                    }
                    else if (LookupCode != null && LookupCode == "uomforir")
                    {
                        // Desc is shown whole, and MoreInfo is passed through from the response.
                        LookupTableData.Add(new LookupData { Id = (string)dItem["Code"], Value = (string)dItem["Desc"], MoreInfo = (string)dItem["MoreInfo"] });
                    }
                    else if (LookupCode != null && LookupCode == "guestmktgsourcecode")
                    {
                        // Marketing sources use their own field names but the same
                        // code-in-parentheses display.
                        LookupTableData.Add(new LookupData { Id = (string)dItem["MktgSourceCode"], Value = (string)dItem["MktgSourceDesc"] + " (" + (string)dItem["MktgSourceCode"] + ")" });
                    }
                    else
                    {
                        // Any code not matched above, including ones LookupTitle names such as
                        // "tenantid", is read generically. Objects with an "Id" field show "Value
                        // (Id)", dropping the parentheses when Id is empty, so Id "" with Value
                        // "None" shows "None". Objects without one use Value for both.
                        if (dItem.ContainsKey("Id"))
                        {
                            LookupTableData.Add(new LookupData { Id = (string)dItem["Id"], Value = (string)dItem["Value"] + (((string)dItem["Id"] == "") ? "" : " (" + (string)dItem["Id"] + ")") });
                        }
                        else
                        {
                            LookupTableData.Add(new LookupData { Id = (string)dItem["Value"], Value = (string)dItem["Value"] });
                        }
                    }
                }
            }

            // Runs once after every server row, so this entry lands last in the list. The
            // null-conditional call skips it when no list was passed.
            if (LookupCode != null && LookupCode == "batch")
            {
                LookupTableData?.Add(new LookupData { Id = System.Guid.Empty.ToString() + "|0", Value = "AUTO GENERATE BATCH" });
            }
            else if (LookupCode != null && LookupCode == "availabilitybedrooms")
            {
                // Grouping by Id keeps the first entry of each Id in first-seen order, and this
                // includes entries already in the list. For example, Ids "1", "2", "1" become "1",
                // "2". ToList makes a new list, so the list the caller passed in keeps its
                // duplicates.
                LookupTableData = LookupTableData?.GroupBy(i => i.Id).Select(v => v.First()).ToList().GroupBy(i => i.Id).Select(v => v.First()).ToList();
            }

            return LookupTableData;
        }

        /// <summary>
        /// Only "tenantid" is served from local storage. The passed list is dropped and a new one
        /// is built, so the caller must use the returned reference.
        /// </summary>
        public List<LookupData> GetSQLiteLookupDataList(List<LookupData> LookupTableData, string LookupCode)
        {
            if (LookupCode != null && LookupCode == "tenantid")
            {
                LookupTableData = null;
                LookupTableData = new List<LookupData>();
                // Each stored profile row gives one entry, with TenantID as both Id and Value. A
                // null result from GetAll leaves the new list empty rather than null.
                List<QTProfileData> oList = DataAccess.GetAll();
                if (oList != null)
                {
                    foreach (var row in oList)
                    {
                        LookupTableData.Add(new LookupData { Id = row.TenantID, Value = row.TenantID });
                    }
                }
            }
            // For any other code, the passed list, or null, comes back unchanged.
            return LookupTableData;
        }

        /// <summary>
        /// Builds fixed lists for four codes, each time replacing the passed list with a new one,
        /// so the caller's original list is never modified.
        /// </summary>
        public List<LookupData> GetStaticLookupDataList(List<LookupData> LookupTableData, string LookupCode)
        {
            if (LookupCode != null && LookupCode == "priority")
            {
                LookupTableData = null;
                LookupTableData = new List<LookupData>();
                if (LookupTableData != null)
                {
                    // Entries appear in the order added, which for priority is alphabetical by Id
                    // (E, H, L, M) rather than by urgency.
                    LookupTableData.Add(new LookupData { Id = "E", Value = "Emergency" });
                    LookupTableData.Add(new LookupData { Id = "H", Value = "High" });
                    LookupTableData.Add(new LookupData { Id = "L", Value = "Low" });
                    LookupTableData.Add(new LookupData { Id = "M", Value = "Medium" });
                }

            }
            else if (LookupCode != null && LookupCode == "typeofcontact")
            {
                LookupTableData = null;
                LookupTableData = new List<LookupData>();
                if (LookupTableData != null)
                {
                    LookupTableData.Add(new LookupData { Id = "P", Value = "Phoned" });
                    LookupTableData.Add(new LookupData { Id = "V", Value = "Visited" });
                    LookupTableData.Add(new LookupData { Id = "I", Value = "Internet" });
                }
            }
            else if (LookupCode != null && LookupCode == "preferredcontact")
            {
                LookupTableData = null;
                LookupTableData = new List<LookupData>();
                if (LookupTableData != null)
                {
                    LookupTableData.Add(new LookupData { Id = "P1", Value = "Phone 1" });
                    LookupTableData.Add(new LookupData { Id = "P2", Value = "Phone 2" });
                    LookupTableData.Add(new LookupData { Id = "F", Value = "Fax" });
                    LookupTableData.Add(new LookupData { Id = "E", Value = "Email" });
                    // The last entry has an empty Id and Value, so the list offers a blank fifth
                    // choice after the four contact methods.
                    LookupTableData.Add(new LookupData { Id = "", Value = "" });
                }
            }
            else if (LookupCode != null && LookupCode == "availabilitysortorder")
            {
                LookupTableData = null;
                LookupTableData = new List<LookupData>();
                if (LookupTableData != null)
                {
                    // Ids are the strings "1" through "5", in the same order as they are
                    // displayed.
                    LookupTableData.Add(new LookupData { Id = "1", Value = "Type + Days Vacant" });
                    LookupTableData.Add(new LookupData { Id = "2", Value = "Type + Expect Ready Date" });
                    LookupTableData.Add(new LookupData { Id = "3", Value = "Type + Market Rent" });
                    LookupTableData.Add(new LookupData { Id = "4", Value = "Type + ID" });
                    LookupTableData.Add(new LookupData { Id = "5", Value = "ID" });
                }
            }

            // Codes without a fixed list return the passed list, or null, as given.
            return LookupTableData;
        }
    }
}

/*
 * Turns guest card, memo and save responses from JSON into model objects, sets up records for the
 * add, edit and view screens, and checks them before saving. ApplyPolicy turns a property's policy
 * list into a required-field marker "*". ValidateGuestCardData calls it once per field and
 * collects newline-ended messages. Memos follow a similar path: GetMemoDetails loads the prompts
 * and inserts an extra row after each prompt of type "D", and ValidateMemoData checks the dates
 * and then the prompt values, stopping at the first problem. The class holds no fields, so every
 * method works only on the objects passed to it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Dorveren.PropMgmt.QuickTask.Model;
using System.Json;

namespace Dorveren.PropMgmt.QuickTask.Shared
{
    public class GuestCardsCommon
    {
        public GuestCardsCommon()
        {
        }

        /// <summary>
        /// Reads a stored date. The MM/dd/yyyy text that the date pickers write is month first on
        /// every device; any other text (the server's dates, the device's own long forms) is read
        /// with the device culture.
        /// </summary>
        public static DateTime ParseStoredDate(string value)
        {
            // When the text is not MM/dd/yyyy, DateTime.Parse throws a FormatException if it
            // cannot read it either, so callers get a date or an exception, never a default value.
            return DateTime.TryParseExact(value, "MM/dd/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date) ? date : DateTime.Parse(value);
        }

        /// <summary>
        /// Appends one Guestcards per element of the JSON array to the caller's list rather than
        /// replacing it, so earlier items stay. With a null list the text is still parsed and null
        /// is returned. Permission fields are copied as the raw strings the server sends.
        /// </summary>
        public List<Dorveren.PropMgmt.QuickTask.Model.Guestcards> GetGuestCardsList(String sResponseMessage, List<Dorveren.PropMgmt.QuickTask.Model.Guestcards> GuestCards)
        {
            foreach (JsonValue item in JsonValue.Parse(sResponseMessage))
            {
                if (GuestCards != null)
                {
                    // GuestCardNo must be a JSON number that fits an int for the explicit cast.
                    GuestCards.Add(new Dorveren.PropMgmt.QuickTask.Model.Guestcards { PropertyId = (string)item["PropertyId"], GuestCardNo = (int)item["GuestCardNo"], GuestFirstName = (string)item["GuestFirstName"], GuestLastName = (string)item["GuestLastName"], GuestStatus = (string)item["GuestStatus"], _permitAdd = (string)item["_permitAdd"], _permitDelete = ((string)item["_permitDelete"]), _permitEdit = (string)item["_permitEdit"], _permitView = (string)item["_permitView"], _permitMemos = (string)item["_permitMemos"], _permitAddMemo = (string)item["_permitAddMemo"] });
                }
            }

            return GuestCards;
        }

        /// <summary>
        /// Prepares CurrentData for the screen mode given by a one-letter code, compared
        /// case-sensitively: "A" add, "E" edit, "V" view. Any other code leaves the object
        /// unchanged. Only add mode builds new child objects. Edit and view set only the keys and
        /// leave everything else as the caller's object already has it.
        /// </summary>
        public void InitializeGuestDetails(String PID, int GuestCardNo, string AddEditView, Dorveren.PropMgmt.QuickTask.Model.GuestC CurrentData)
        {
            switch (AddEditView)
            {
                // Add mode replaces any roommates with one blank primary entry, which
                // ValidateGuestCardData relies on when it reads Roommates[0]. Its GuestOccuSeqNo
                // of -1 and mode "add" set it apart from roommates loaded by GetGuestCardDetail,
                // which carry server sequence numbers and mode "edit".
                case "A":
                    CurrentData.PropertyId = PID;
                    CurrentData.Roommates = new List<Dorveren.PropMgmt.QuickTask.Model.GCRoommate>();
                    CurrentData.Roommates.Add(new Dorveren.PropMgmt.QuickTask.Model.GCRoommate
                    {
                        OccuLastName = "",
                        OccuFirstName = "",
                        OccuMiddleName = "",
                        OccuSalutaion = "",
                        GuestOccuSeqNo = -1,
                        mode = "add",
                        Primary = true
                    });
                    // A blank address is created so the address-based policy checks in
                    // ValidateGuestCardData can read its fields without a null Address.
                    CurrentData.Address = new Dorveren.PropMgmt.QuickTask.Model.GCAddress { AddrLine2 = "", mode = "add", AddrLine3 = "", PreferredContact = "" };
                    CurrentData.mode = "add";
                    break;

                case "E":
                    CurrentData.PropertyId = PID;
                    CurrentData.GuestCardNo = GuestCardNo;
                    CurrentData.mode = "edit";
                    break;

                // View sets the keys but no mode, so CurrentData.mode keeps whatever value it
                // already had.
                case "V":
                    CurrentData.PropertyId = PID;
                    CurrentData.GuestCardNo = GuestCardNo;
                    break;
            }
        }

        /// <summary>
        /// Returns "*" when the property policy makes the field for policyno required, else "".
        /// Three rules apply. P16.1, P16.2 and P16.257 count as required unless the value is
        /// exactly "N", so a missing entry means required. The other P16 numbers need exactly "Y".
        /// P17.1 and P17.2 need "R". Example: with no P16.2 entry, policy is null, null != "N", so
        /// the result is "*"; with no P16.21 entry, null != "Y", so the result is "".
        /// </summary>
        public String ApplyPolicy(List<Dorveren.PropMgmt.QuickTask.Model.PropertyPolicies> PropertyPoliciesData, String policyno)
        {
            String result = "";
            String policy = "";

            if (PropertyPoliciesData != null)
            {
                // Find returns null when no entry has this number, and policy is then null, as
                // for an entry without a value. If the list itself is null, policy stays "". The
                // cases below read both as not "N" and not "Y".
                policy = PropertyPoliciesData.Find(x => x.PolicyNo == policyno)?.PolicyValue;
            }
            switch (policyno)
            {
                case "P16.1": //Date Needed Policy
                    if (policy != "N")
                    {
                        result = "*";
                    }
                    break;

                case "P16.2": //Desired Apartment Type Policy
                    if (policy != "N")
                    {
                        result = "*";
                    }
                    break;

                case "P16.21": //Reason For Moving Policy
                    if (policy == "Y")
                    {
                        result = "*";
                    }
                    break;

                case "P16.22": //Current Community Policy
                    if (policy == "Y")
                    {
                        result = "*";
                    }
                    break;

                case "P16.23": //Price Range Policy
                    if (policy == "Y")
                    {
                        result = "*";
                    }
                    break;

                case "P16.24": //Lease Term Desired Policy
                    if (policy == "Y")
                    {
                        result = "*";
                    }
                    break;

                case "P16.25": //Action Taken Policy
                    if (policy == "Y")
                    {
                        result = "*";
                    }
                    break;

                case "P16.251": //Phone 1 Policy
                    if (policy == "Y")
                    {
                        result = "*";
                    }
                    break;

                case "P16.252": //Phone 2 Policy
                    if (policy == "Y")
                    {
                        result = "*";
                    }
                    break;

                case "P16.253": //Fax Policy
                    if (policy == "Y")
                    {
                        result = "*";
                    }
                    break;

                case "P16.254": //Email Policy
                    if (policy == "Y")
                    {
                        result = "*";
                    }
                    break;

                case "P16.255": //Requirements Policy
                    if (policy == "Y")
                    {
                        result = "*";
                    }
                    break;

                case "P16.256": //Follow Up Date Policy
                    if (policy == "Y")
                    {
                        result = "*";
                    }
                    break;

                case "P16.257": //Unit Shown To Policy
                    if (policy != "N")
                    {
                        result = "*";
                    }
                    break;

                case "P16.258": //Action Taken Policy
                    if (policy == "Y")
                    {
                        result = "*";
                    }
                    break;

                case "P16.259": //Class Policy
                    if (policy == "Y")
                    {
                        result = "*";
                    }
                    break;

                case "P16.26": //University Policy
                    if (policy == "Y")
                    {
                        result = "*";
                    }
                    break;

                case "P16.261": //Current Address Policy
                    if (policy == "Y")
                    {
                        result = "*";
                    }
                    break;

                case "P16.262": //Home Zip Policy
                    if (policy == "Y")
                    {
                        result = "*";
                    }
                    break;

                case "P17.1": //Leasing Agent Policy
                    if (policy == "R")
                    {
                        result = "*";
                    }
                    break;

                case "P17.2": //Marketing Source Policy
                    if (policy == "R")
                    {
                        result = "*";
                    }
                    break;

                // Unlisted numbers return the policy value itself, so callers may get null here
                // rather than "".
                default:
                    result = policy;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Builds one message string for all missing required guest card data; an empty result
        /// means the data passes. Each failed check appends its own line ending in "\n", so the
        /// caller sees every problem at once, in the order of the checks. Most checks are gated by
        /// ApplyPolicy returning "*", which scans the policy list on every call. Roommates[0] is
        /// always read, and Address is read for the phone, fax, email and address policies, without
        /// null checks, so the caller must have set them, as InitializeGuestDetails does in add
        /// mode.
        /// </summary>
        public String ValidateGuestCardData(List<Dorveren.PropMgmt.QuickTask.Model.PropertyPolicies> PropertyPoliciesData, Dorveren.PropMgmt.QuickTask.Model.GuestC CurrentData, String UnitResourceName, string PID)
        {
            string errmsg = "";

            // The first roommate's last name is required whatever the policies say.
            if (CurrentData.Roommates[0].OccuLastName == null || CurrentData.Roommates[0].OccuLastName == "") { errmsg = errmsg + "Please specify prospect's last name.\n"; }
            // A null or empty Contacts list and a first contact with no type give the same
            // message.
            if ((CurrentData.Contacts?.Count ?? 0) == 0 || (CurrentData.Contacts[0].ContactType ?? "") == "") { errmsg = errmsg + "Please add new contact and specify the required data.\n"; }

            // The contact checks below apply only when adding with at least one contact, and only
            // look at the first contact. Edits skip them.
            if (this.ApplyPolicy(PropertyPoliciesData, "P16.25") == "*")
            {
                if ((CurrentData.mode ?? "").ToLower() == "add" && CurrentData.Contacts?.Count > 0)
                {
                    if (CurrentData.Contacts[0].ActionCode == null || CurrentData.Contacts[0].ActionCode == "")
                    {
                        errmsg = errmsg + "Please specify action taken value.\n";
                    }
                }
            }
            // In add mode a first contact with no type adds this message as well as the one above,
            // since both checks read the same field.
            if ((CurrentData.mode ?? "").ToLower() == "add" && CurrentData.Contacts?.Count > 0)
            {
                if (CurrentData.Contacts[0].ContactType == null || CurrentData.Contacts[0].ContactType == "")
                {
                    errmsg = errmsg + "Please specify contact type.\n";
                }
            }

            if (this.ApplyPolicy(PropertyPoliciesData, "P17.1") == "*")
            {
                if ((CurrentData.mode ?? "").ToLower() == "add" && CurrentData.Contacts?.Count > 0)
                {
                    if (CurrentData.Contacts[0].LeasingAgentCode == null || CurrentData.Contacts[0].LeasingAgentCode == "")
                    {
                        errmsg = errmsg + "Please specify leasing agent.\n";
                    }
                }
            }

            // Example: with UnitResourceName "Apartment" the message reads "Please specify desired
            // apartment type."; the shown-unit message for P16.257 keeps the name's original case.
            if (this.ApplyPolicy(PropertyPoliciesData, "P16.2") == "*")
            {
                if (CurrentData.UnitType == null || CurrentData.UnitType == "")
                {
                    errmsg = errmsg + "Please specify desired " + UnitResourceName.ToLower() + " type.\n";
                }
            }
            if (this.ApplyPolicy(PropertyPoliciesData, "P17.2") == "*")
            {
                if (CurrentData.MarketingSourceCode == null || CurrentData.MarketingSourceCode == "") { errmsg = errmsg + "Please specify marketing source.\n"; }
            }
            if (this.ApplyPolicy(PropertyPoliciesData, "P16.1") == "*")
            {
                if (CurrentData.DateNeeded == null || CurrentData.DateNeeded == "") { errmsg = errmsg + "Please specify date needed.\n"; }
            }
            if (this.ApplyPolicy(PropertyPoliciesData, "P16.21") == "*")
            {
                if (CurrentData.MovingCode == null || CurrentData.MovingCode == "") { errmsg = errmsg + "Please specify the reason for moving.\n"; }
            }
            if (this.ApplyPolicy(PropertyPoliciesData, "P16.23") == "*")
            {
                if (CurrentData.RangeCode == null || CurrentData.RangeCode == "") { errmsg = errmsg + "Please specify price range desired.\n"; }
            }
            if (this.ApplyPolicy(PropertyPoliciesData, "P16.22") == "*")
            {
                if (CurrentData.CommunityCode == null || CurrentData.CommunityCode == "") { errmsg = errmsg + "Please specify current community.\n"; }
            }
            // A TermDesired of 0 counts as not given, the same as null.
            if (this.ApplyPolicy(PropertyPoliciesData, "P16.24") == "*")
            {
                if (CurrentData.TermDesired == null || CurrentData.TermDesired == 0) { errmsg = errmsg + "Please specify lease term desired.\n"; }
            }
            if (this.ApplyPolicy(PropertyPoliciesData, "P16.251") == "*")
            {
                if (CurrentData.Address.Phone1No == null || CurrentData.Address.Phone1No == "") { errmsg = errmsg + "Please specify Phone 1 No.\n"; }
            }
            if (this.ApplyPolicy(PropertyPoliciesData, "P16.252") == "*")
            {
                if (CurrentData.Address.Phone2No == null || CurrentData.Address.Phone2No == "") { errmsg = errmsg + "Please specify Phone 2 No.\n"; }
            }
            if (this.ApplyPolicy(PropertyPoliciesData, "P16.253") == "*")
            {
                if (CurrentData.Address.Fax == null || CurrentData.Address.Fax == "") { errmsg = errmsg + "Please specify fax.\n"; }
            }
            if (this.ApplyPolicy(PropertyPoliciesData, "P16.254") == "*")
            {
                if (CurrentData.Address.Email == null || CurrentData.Address.Email == "") { errmsg = errmsg + "Please specify email address.\n"; }
            }
            if (this.ApplyPolicy(PropertyPoliciesData, "P16.255") == "*")
            {
                if (CurrentData.Requirements == null || CurrentData.Requirements == "") { errmsg = errmsg + "Please specify requirements.\n"; }
            }
            if (this.ApplyPolicy(PropertyPoliciesData, "P16.256") == "*")
            {
                if (CurrentData.FollowupDate == null || CurrentData.FollowupDate.Length == 0) { errmsg = errmsg + "Please specify follow up date.\n"; }
            }
            if (this.ApplyPolicy(PropertyPoliciesData, "P16.257") == "*")
            {
                if (CurrentData.AptShown == null || CurrentData.AptShown.Length == 0) { errmsg = errmsg + "Please specify " + UnitResourceName + " shown.\n"; }
            }
            if (this.ApplyPolicy(PropertyPoliciesData, "P16.258") == "*")
            {
                if (CurrentData.GuestActionCode == null || CurrentData.GuestActionCode.Length == 0) { errmsg = errmsg + "Please specify action taken.\n"; }
            }
            // This policy checks four fields and can add up to four messages; AddrLine2 is the
            // only address line it checks.
            if (this.ApplyPolicy(PropertyPoliciesData, "P16.261") == "*")
            {
                if (CurrentData.Address.AddrLine2 == null || CurrentData.Address.AddrLine2.Length == 0) { errmsg = errmsg + "Please specify address.\n"; }
                if (CurrentData.Address.City == null || CurrentData.Address.City.Length == 0) { errmsg = errmsg + "Please specify city.\n"; }
                if (CurrentData.Address.State == null || CurrentData.Address.State.Length == 0) { errmsg = errmsg + "Please specify state.\n"; }
                if (CurrentData.Address.ZipCode == null || CurrentData.Address.ZipCode.Length == 0) { errmsg = errmsg + "Please specify zip code.\n"; }
            }
            // With no policy list, or no entry for PID, the property type is unknown and these
            // checks are skipped. Only property type "3" checks class, university and home zip.
            if (PropertyPoliciesData?.FindLast(x => x.PropertyId == PID)?.PropertyType == "3")
            {
                if (this.ApplyPolicy(PropertyPoliciesData, "P16.259") == "*")
                {
                    if (CurrentData.ClassStanding == null || CurrentData.ClassStanding.Length == 0) { errmsg = errmsg + "Please specify class.\n"; }
                }
                if (this.ApplyPolicy(PropertyPoliciesData, "P16.26") == "*")
                {
                    if (CurrentData.School == null || CurrentData.School.Length == 0) { errmsg = errmsg + "Please specify university.\n"; }
                }
                if (this.ApplyPolicy(PropertyPoliciesData, "P16.262") == "*")
                {
                    if (CurrentData.HomeZipCode == null || CurrentData.HomeZipCode.Length == 0) { errmsg = errmsg + "Please specify home zip code.\n"; }
                }

            }
            return errmsg;
        }


        /// <summary>
        /// Copies the guest card JSON object into CurrentData and returns the same instance. A
        /// coded field gets a display string "Value (Code)" only when its code is neither null nor
        /// empty. For example, MarketingSource "Web" with code "WB" gives "Web (WB)". With an empty
        /// code the display field keeps its old value. Address, contacts, comments and roommates
        /// are rebuilt from scratch when their value is present, each item marked mode "edit", and
        /// are left untouched when it is null.
        /// </summary>
        public Dorveren.PropMgmt.QuickTask.Model.GuestC GetGuestCardDetail(JsonValue obj, Dorveren.PropMgmt.QuickTask.Model.GuestC CurrentData)
        {
            CurrentData.GuestCardNo = (int)obj["GuestCardNo"];
            CurrentData.PropertyId = (string)obj["PropertyId"];
            CurrentData.AptShown = (string)obj["AptShown"];
            CurrentData.MarketingSourceCode = (string)obj["MarketingSourceCode"];
            if (CurrentData.MarketingSourceCode != "" && CurrentData.MarketingSourceCode != null)
            {
                CurrentData.MarketingSource = (string)obj["MarketingSource"] + " (" + CurrentData.MarketingSourceCode + ")";
            }

            CurrentData.Requirements = (string)obj["Requirements"];
            // Qualified is true only for the exact string "Y"; "y", "N" or null give false.
            CurrentData.Qualified = ("Y" == (string)obj["Qualified"]);
            CurrentData.DateNeeded = (string)obj["DateNeeded"];
            CurrentData.FollowupDate = (string)obj["FollowupDate"];
            CurrentData.AppointmentDate = (string)obj["AppointmentDate"];
            CurrentData.GuestActionCode = (string)obj["GuestActionCode"];
            if (CurrentData.GuestActionCode != "" && CurrentData.GuestActionCode != null)
            {
                CurrentData.GuestActionValue = (string)obj["GuestActionValue"] + " (" + CurrentData.GuestActionCode + ")";
            }

            CurrentData.GuestActionDate = (string)obj["GuestActionDate"];
            CurrentData.UnitType = (string)obj["UnitType"];
            CurrentData.UnitSubType = (string)obj["UnitSubType"];
            // Joins type and subtype with "|": "2BR" and "A" give "2BR|A", and a null part
            // concatenates as "", so a null subtype gives "2BR|".
            CurrentData.TypeSubType = CurrentData.UnitType + "|" + CurrentData.UnitSubType;
            CurrentData.RangeCode = (string)obj["RangeCode"];
            if (CurrentData.RangeCode != "" && CurrentData.RangeCode != null)
            {
                // RangeValue is stored as sent, without the code suffix the other coded fields
                // get.
                CurrentData.RangeValue = (string)obj["RangeValue"];
            }

            CurrentData.MovingCode = (string)obj["MovingCode"];
            if (CurrentData.MovingCode != "" && CurrentData.MovingCode != null)
            {
                CurrentData.MovingValue = (string)obj["MovingValue"] + " (" + CurrentData.MovingCode + ")";
            }

            CurrentData.CommunityCode = (string)obj["CommunityCode"];
            if (CurrentData.CommunityCode != "" && CurrentData.CommunityCode != null)
            {
                CurrentData.CommunityValue = (string)obj["CommunityValue"] + " (" + CurrentData.CommunityCode + ")";
            }
            CurrentData.ClassStanding = (string)obj["ClassStanding"];
            CurrentData.School = (string)obj["School"];
            CurrentData.HomeZipCode = (string)obj["HomeZipCode"];
            CurrentData.OrigPropID = (string)obj["OrigPropID"];
            CurrentData.OrigGuestCardNo = (int)obj["OrigGuestCardNo"];
            CurrentData.TermDesired = (int)obj["TermDesired"];

            CurrentData._permitAddContact = (string)obj["_permitAddContact"];
            CurrentData._permitEdit = (string)obj["_permitEdit"];
            CurrentData._permitEditContact = (string)obj["_permitEditContact"];
            CurrentData._permitEditContactLA = (string)obj["_permitEditContactLA"];

            CurrentData._permitMemos = (string)obj["_permitMemos"];
            CurrentData._permitAddMemo = (string)obj["_permitAddMemo"];
            CurrentData._permitView = (string)obj["_permitView"];

            CurrentData.UnitLongName = (string)obj["UnitLongName"];

            // A new GCAddress replaces CurrentData.Address entirely, marked "edit" to set it apart
            // from the blank "add" address made by InitializeGuestDetails.
            if (obj["Address"] != null)
            {
                CurrentData.Address = new GCAddress
                {
                    AddrId = (int)obj["Address"]["AddrId"],
                    AddrLine2 = (string)obj["Address"]["AddrLine2"],
                    AddrLine3 = (string)obj["Address"]["AddrLine3"],
                    AddrLine4 = (string)obj["Address"]["AddrLine4"],
                    ZipCode = (string)obj["Address"]["ZipCode"],
                    City = (string)obj["Address"]["City"],
                    State = (string)obj["Address"]["State"],
                    Country = (string)obj["Address"]["Country"],
                    Fax = (string)obj["Address"]["Fax"],
                    Phone1No = (string)obj["Address"]["Phone1No"],
                    Phone2No = (string)obj["Address"]["Phone2No"],
                    Email = (string)obj["Address"]["Email"],
                    PreferredContact = (string)obj["Address"]["PreferredContact"],
                    Notes = (string)obj["Address"]["Notes"],
                    mode = "edit"
                };
            }

            // Contacts are read in server order into a new list, so Contacts[0], the only contact
            // ValidateGuestCardData checks, is the first one in the response.
            if (obj["Contacts"] != null)
            {
                CurrentData.Contacts = new List<GCContact>();
                for (int i = 0; i < obj["Contacts"].Count; i++)
                {
                    GCContact contact = new GCContact
                    {
                        ContactSeqNo = (int)obj["Contacts"][i]["ContactSeqNo"],
                        ContactDate = (string)obj["Contacts"][i]["ContactDate"],
                        ContactType = (string)obj["Contacts"][i]["ContactType"],
                        LeasingAgentCode = (string)obj["Contacts"][i]["LeasingAgentCode"],
                        ActionCode = (string)obj["Contacts"][i]["ActionCode"],
                        Editable = (string)obj["Contacts"][i]["Editable"],
                        mode = "edit"
                    };
                    // The action and leasing agent display texts follow the same "Value (Code)"
                    // form as the fields above.
                    if (contact.ActionCode != "")
                    {
                        contact.ActionCodeValue = (string)obj["Contacts"][i]["ActionCodeValue"] + " (" + contact.ActionCode + ")";
                    }

                    if (contact.LeasingAgentCode != "")
                    {
                        contact.LeasingAgentName = (string)obj["Contacts"][i]["LeasingAgentName"] + " (" + contact.LeasingAgentCode + ")";
                    }

                    CurrentData.Contacts.Add(contact);
                    contact = null;
                }
            }

            if (obj["Comments"] != null)
            {
                // Comments keep server order and, like contacts, are each marked "edit".
                CurrentData.Comments = new List<GCComment>();
                for (int i = 0; i < obj["Comments"].Count; i++)
                {
                    GCComment comment = new GCComment
                    {
                        CommentSeqno = (int)obj["Comments"][i]["CommentSeqno"],
                        CommentDate = (string)obj["Comments"][i]["CommentDate"],
                        CommentInitiator = (string)obj["Comments"][i]["CommentInitiator"],
                        CommentDesc = (string)obj["Comments"][i]["CommentDesc"],
                        Editable = (string)obj["Comments"][i]["Editable"],
                        mode = "edit"
                    };
                    CurrentData.Comments.Add(comment);
                    comment = null;
                }
            }

            // The first roommate in the response becomes the primary one, matching the single
            // primary entry that add mode creates. ValidateGuestCardData reads this roommate's
            // last name.
            if (obj["Roommates"] != null)
            {
                CurrentData.Roommates = new List<GCRoommate>();
                for (int i = 0; i < obj["Roommates"].Count; i++)
                {
                    GCRoommate roommate = new GCRoommate
                    {
                        GuestOccuSeqNo = (int)obj["Roommates"][i]["GuestOccuSeqNo"],
                        OccuFirstName = (string)obj["Roommates"][i]["OccuFirstName"],
                        OccuSalutaion = (string)obj["Roommates"][i]["OccuSalutaion"],
                        OccuMiddleName = (string)obj["Roommates"][i]["OccuMiddleName"],
                        OccuLastName = (string)obj["Roommates"][i]["OccuLastName"],
                        mode = "edit",
                        Primary = (i == 0) ? true : false
                    };
                    CurrentData.Roommates.Add(roommate);
                    roommate = null;
                }
            }

            return CurrentData;
        }

        /// <summary>
        /// Same appending pattern as GetGuestCardsList: each array element becomes a Memos entry
        /// added to the caller's list, and a null list yields null.
        /// </summary>
        public List<Memos> GetMemosList(String sResponseMessage, List<Memos> Memos)
        {
            foreach (JsonValue item in JsonValue.Parse(sResponseMessage))
            {
                if (Memos != null)
                {
                    Memos.Add(new Memos { FormCode = (string)item["FormCode"], ActualFormCode = (string)item["ActualFormCode"], FormDescription = (string)item["FormDescription"], EffectiveDate = (string)item["EffectiveDate"], ExpirationDate = (string)item["ExpirationDate"], MemoId = (int)item["MemoId"], _permitEdit = (string)item["_permitEdit"], _permitDelete = (string)item["_permitDelete"] });
                }
            }

            return Memos;
        }

        /// <summary>
        /// Reads the save response. GuestCardNo is overwritten from it. showmemos and
        /// memotypeneeded change only when the "mode" text holds a digit from 1 to 7. Digits are
        /// tested in ascending order and each match overwrites memotypeneeded, so the highest digit
        /// present wins: a mode of "25" gives "5". With no such digit, both ref values keep what
        /// the caller passed in.
        /// </summary>
        public void ParseGuestCardSaveSuccess(ref bool showmemos, ref string memotypeneeded, ref int GuestCardNo, String sResponseMessage)
        {
            JsonValue jsonRespValue = JsonValue.Parse(sResponseMessage);
            // ToString on a JSON string returns its JSON text with quotes included, which does not
            // affect the digit search below.
            string memotyperesult = jsonRespValue["mode"].ToString();
            GuestCardNo = (int)jsonRespValue["GuestCardNo"];
            if (memotyperesult.IndexOf("1") >= 0)
            {
                showmemos = true;
                memotypeneeded = "1";
            }
            if (memotyperesult.IndexOf("2") >= 0)
            {
                showmemos = true;
                memotypeneeded = "2";
            }
            if (memotyperesult.IndexOf("3") >= 0)
            {
                showmemos = true;
                memotypeneeded = "3";
            }
            if (memotyperesult.IndexOf("4") >= 0)
            {
                showmemos = true;
                memotypeneeded = "4";
            }
            if (memotyperesult.IndexOf("5") >= 0)
            {
                showmemos = true;
                memotypeneeded = "5";
            }
            if (memotyperesult.IndexOf("6") >= 0)
            {
                showmemos = true;
                memotypeneeded = "6";
            }
            if (memotyperesult.IndexOf("7") >= 0)
            {
                showmemos = true;
                memotypeneeded = "7";
            }
        }

        /// <summary>
        /// Maps the memo type code from ParseGuestCardSaveSuccess to a screen title suffix; null,
        /// "" or any code other than "1" to "7" gives " (All)".
        /// </summary>
        public string GetGuestMemoScreenTitleSuffix(String MemoTypeNeeded)
        {
            string result = " (All)";
            var s = MemoTypeNeeded ?? "";
            switch (s)
            {
                case "1":
                    result = " (Phone Only)";
                    break;
                case "2":
                    result = " (Visit Only)";
                    break;
                case "3":
                    result = " (Returns Only)";
                    break;
                case "4":
                    result = " (Phone & Visit Only)";
                    break;
                case "5":
                    result = " (Phone & Returns Only)";
                    break;
                case "6":
                    result = " (Visit & Returns Only)";
                    break;
                case "7":
                    result = " (Phone, Visit & Returns Only)";
                    break;
            }

            return result;
        }

        /// <summary>
        /// Copies a memo JSON object into CurrentData and rebuilds its prompt list, returning the
        /// same instance. DisplayOrder numbers the rows from 1 in list order. After each prompt of
        /// type "D", a row of type "P" with only DisplayOrder set is inserted and takes the next
        /// number. For example, prompts typed C, D, N become rows C=1, D=2, P=3, N=4, so the list
        /// can be longer than the server's prompt count.
        /// </summary>
        public Dorveren.PropMgmt.QuickTask.Model.GCMemo GetMemoDetails(JsonValue obj, Dorveren.PropMgmt.QuickTask.Model.GCMemo CurrentData)
        {
            CurrentData.GuestCardNo = (int)obj["GuestCardNo"];
            CurrentData.PropertyId = (string)obj["PropertyId"];
            CurrentData.ActionDate = (string)obj["ActionDate"];
            CurrentData.EffectiveDate = (string)obj["EffectiveDate"];
            CurrentData.ExpirationDate = (string)obj["ExpirationDate"];
            CurrentData.FormCode = (string)obj["FormCode"];
            CurrentData.ActualFormCode = (string)obj["ActualFormCode"];
            CurrentData.FormDescription = (string)obj["FormDescription"];
            CurrentData.FreeFormTextValue = (string)obj["FreeFormTextValue"];
            CurrentData.MemoId = (int)obj["MemoId"];
            CurrentData.NotifyDate = (string)obj["NotifyDate"];
            CurrentData._permitEdit = (string)obj["_permitEdit"];

            // When the response has no prompt list, CurrentData.GCMemoDetails keeps its previous
            // value.
            if (obj["GCMemoDetails"] != null)
            {
                int iorder = 0;
                CurrentData.GCMemoDetails = new List<GCMemoDetail>();
                for (int i = 0; i < obj["GCMemoDetails"].Count; i++)
                {
                    iorder = iorder + 1;
                    GCMemoDetail detail = new GCMemoDetail
                    {
                        DisplayOrder = iorder,
                        DisplayMessage = (string)obj["GCMemoDetails"][i]["DisplayMessage"],
                        IsRequired = (string)obj["GCMemoDetails"][i]["IsRequired"],
                        MaxValue = (string)obj["GCMemoDetails"][i]["MaxValue"],
                        MinValue = (string)obj["GCMemoDetails"][i]["MinValue"],
                        PromptDataType = (string)obj["GCMemoDetails"][i]["PromptDataType"],
                        PromptLabel = (string)obj["GCMemoDetails"][i]["PromptLabel"],
                        PromptSeqNo = (int)obj["GCMemoDetails"][i]["PromptSeqNo"],
                        PromptValue = (string)obj["GCMemoDetails"][i]["PromptValue"],
                        TableCode = (string)obj["GCMemoDetails"][i]["TableCode"],
                        TopicKey = (string)obj["GCMemoDetails"][i]["TopicKey"],
                        ValueLength = (int)obj["GCMemoDetails"][i]["ValueLength"],
                        SearchItemSeqNo = (int)(obj["GCMemoDetails"][i]["SearchItemSeqNo"] ?? 0),
                        FormCopy = (int)(obj["GCMemoDetails"][i]["FormCopy"] ?? 0)
                    };
                    CurrentData.GCMemoDetails.Add(detail);
                    if (detail.PromptDataType == "D")
                    {
                        iorder = iorder + 1;
                        detail = null;
                        detail = new GCMemoDetail
                        {
                            DisplayOrder = iorder,
                            PromptDataType = "P"
                        };
                        CurrentData.GCMemoDetails.Add(detail);
                    }
                    detail = null;
                }
            }
            return CurrentData;
        }

        /// <summary>
        /// Sets the memo keys and picks add or edit mode from AddEditView, compared
        /// case-insensitively. Add forces MemoId to 0 and ignores the MemoId argument, while edit
        /// takes it. Any other text leaves MemoId and mode as they were.
        /// </summary>
        public void InitializeMemoDetail(String PropertyId, int GuestCardNo, String FormCode, int MemoId, string AddEditView, Dorveren.PropMgmt.QuickTask.Model.GCMemo CurrentData)
        {
            CurrentData.PropertyId = PropertyId;
            CurrentData.GuestCardNo = GuestCardNo;
            CurrentData.FormCode = FormCode;

            switch (AddEditView.ToLower())
            {
                case "add":
                    CurrentData.MemoId = 0;
                    CurrentData.mode = "add";
                    break;

                case "edit":
                    CurrentData.MemoId = MemoId;
                    CurrentData.mode = "edit";
                    break;
            }
        }

        /// <summary>
        /// Returns the first problem found as a single message, or "" when the memo passes; unlike
        /// ValidateGuestCardData it does not collect every error. The date order is checked first
        /// and returns at once. Prompt checks run only when ActualFormCode is set, and
        /// GCMemoDetails must then be non-null.
        /// </summary>
        public String ValidateMemoData(Dorveren.PropMgmt.QuickTask.Model.GCMemo CurrentData)
        {
            string errmsg = "";
            string tmpvalue = "";

            // Null dates pass the != "" test, and DateParse would then throw. Both dates must be
            // MM/dd/yyyy or parseable by the current culture. Equal dates are accepted.
            if ((CurrentData.EffectiveDate != "") && (CurrentData.ExpirationDate != ""))
            {
                DateTime checkeffdate = ParseStoredDate(CurrentData.EffectiveDate);
                DateTime checkexpdate = ParseStoredDate(CurrentData.ExpirationDate);
                if (checkexpdate < checkeffdate)
                {
                    errmsg = "Memo expiration date must be after the memo effective date. Please adjust dates.";
                    return errmsg;
                }
            }

            // Without an actual form code the prompt rows are not checked, and only the date test
            // above applies.
            if ((CurrentData.ActualFormCode ?? "") == "")
            {
                return "";
            }

            // The loop also visits the "P" rows inserted by GetMemoDetails; their IsRequired is
            // unset and their type matches no case, so they never add an error.
            foreach (GCMemoDetail detail in CurrentData.GCMemoDetails)
            {
                tmpvalue = detail.PromptValue ?? "";
                if (detail.IsRequired == "Y")
                {
                    if ((detail.PromptValue ?? "") == "")
                    { errmsg = detail.PromptLabel + " is required. Please specify a valid value."; break; }
                }

                double db;
                switch (detail.PromptDataType)
                {
                    case "C":
                        // A break inside the if leaves only the switch; the errmsg test after the
                        // switch is what ends the loop.
                        if (tmpvalue.Length > detail.ValueLength)
                        { errmsg = detail.PromptLabel + " can have maximum " + detail.ValueLength.ToString() + " characters. Please adjust value."; break; }
                        break;

                    case "N":
                    case "M":
                        // A blank numeric prompt is checked as "0", so an optional blank still
                        // fails when MinValue is above 0: with MinValue "1" it gets the
                        // less-than-minimum message.
                        if (tmpvalue == "") { tmpvalue = "0"; }
                        if (!double.TryParse(tmpvalue, out db))
                        {
                            errmsg = "Value for " + detail.PromptLabel + " is not numeric. Please adjust value.";
                            break;
                        }

                        // Length counts every character, sign and decimal point included: "123.45"
                        // has 6, so a ValueLength of 5 rejects it.
                        if (tmpvalue.Length > detail.ValueLength)
                        {
                            errmsg = detail.PromptLabel + " can have maximum " + detail.ValueLength.ToString() + " digits (including decimal). Please adjust value.";
                            break;
                        }

                        if ((detail.MinValue != "") && (Convert.ToDouble(tmpvalue) < Convert.ToDouble(detail.MinValue)))
                        {
                            errmsg = "The value for " + detail.PromptLabel + " is less than the minimum defined value: " + detail.MinValue + ". Please adjust value.";
                            break;
                        }

                        if ((detail.MaxValue != "") && (Convert.ToDouble(tmpvalue) > Convert.ToDouble(detail.MaxValue)))
                        {
                            errmsg = "The value for " + detail.PromptLabel + " is more than the maximum defined value: " + detail.MaxValue + ". Please adjust value.";
                            break;
                        }
                        break;
                }
                if (errmsg != "") { break; }
            }

            return errmsg;
        }
    }
}

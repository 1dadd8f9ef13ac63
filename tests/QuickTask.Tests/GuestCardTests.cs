/*
 * Drives the app's prospect module end to end. Each test starts an Ipm server from
 * data-guests.json, sometimes altered first or given Fail rows that answer the next matching calls
 * with a set status and body. It then runs a Phone through a scripted list of commands and checks
 * both the captured screens and the server's stored collections. Run adds sign-in, the module tap
 * and the property pick before a test's own commands, so Screens[3] is the property's card list
 * and Screens[4] follows the first own command. Ion does the same through OAuth sign-in, where the
 * first own command yields Screens[10].
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

namespace QuickTask.Tests
{
    /// <summary>Prospects: guest cards with contacts, comments and roommates, and their memos.</summary>
    public class GuestCardTests
    {
        // signs in, taps Prospect and opens property N (0 Oak Gardens, 1 Elm Court), then the commands
        static Phone Run(Ipm ipm, int property, params string[] more) => Run(new Phone(), ipm, property, more);
        /// <summary>
        /// Prefs stores the server URL and credentials before the app process starts, and the three
        /// leading commands fill Screens[1] to Screens[3]. Passing a ready Phone lets a test set
        /// its Locale before the run.
        /// </summary>
        static Phone Run(Phone phone, Ipm ipm, int property, params string[] more) =>
            phone.Prefs(ipm).Run(new[] { "tap authenticate_button", "tap ModuleProspector", "pick fastscrollalist " + property }.Concat(more).ToArray());
        /// <summary>
        /// With no hour the expected text is the en-US long date, pattern "D". With an hour it is
        /// pattern "f", the long date followed by the short time, so D(2024, 5, 10, 9, 15) ends in
        /// "9:15 AM" through the pattern fixed on Us.
        /// </summary>
        static string D(int y, int m, int d, int h = -1, int mi = 0) => h < 0 ? new DateTime(y, m, d).ToString("D", Us) : new DateTime(y, m, d, h, mi, 0).ToString("f", Us);
        /// <summary>
        /// Only the short time pattern is replaced, so the long date part stays the culture's own.
        /// </summary>
        static readonly System.Globalization.CultureInfo Us = new("en-US") { DateTimeFormat = { ShortTimePattern = "h:mm tt" } };
        /// <summary>
        /// Reads each space-separated property of n as a string and joins the values with single
        /// spaces. A missing property reads as null and leaves an empty slot, e.g. "a  c", so the
        /// listed properties must hold JSON strings or be absent.
        /// </summary>
        static string Keys(JsonNode n, string keys) => string.Join(" ", keys.Split(' ').Select(k => (string)n[k]));
        /// <summary>
        /// Opens a new contact and picks the first contact type and the first action taken, leaving
        /// the leasing agent and the save to the caller. On Oak Gardens such a contact saves
        /// without an agent, as the add-edit-delete test shows.
        /// </summary>
        static readonly string[] NewContact = { "tap llNewContact", "tap llcontacttype", "pick LookUpView 0", "tap llcontactactiontaken", "pick LookUpView 0" };
        /// <summary>
        /// Opens the first card, its memos list and the form picker, then picks the first form,
        /// Interview. Through Run the memos list is Screens[6] and the blank form Screens[8].
        /// </summary>
        static readonly string[] Memos = { "pick guestcardslist 0", "menu action_settings", "menu nav_memos", "menu action_add", "pick LookUpView 0" };

        [Fact]
        public void PropertyOpensItsGuestCardsAndSearchFiltersByLastName()
        {
            using var ipm = new Ipm("data-guests.json");
            // Typing "bro" keeps only Brown, so the match ignores case. The second command clears
            // the query, and the last screen shows both rows again.
            var p = Run(ipm, 0, "type action_guestcardssearch bro", "type action_guestcardssearch ");
            Assert.Contains("0: \"OAK\" \"Oak Gardens\"", p.Screens[2]);
            Assert.Contains("ListView 2 rows\n    0: \"Brown, Alice\" \"1\\nVisited\"\n    1: \"Adams, Carl\" \"2\\nPhoned\"", p.Screens[3]);
            Assert.Contains("ListView 1 rows\n    0: \"Brown, Alice\"", p.Screens[4]);
            Assert.Contains("ListView 2 rows", p.Last);
        }

        [Fact]
        public void NewCardIsSavedWholeAndOpensTheMemosItsActionAsksFor()
        {
            using var ipm = new Ipm("data-guests.json");
            // On the card list the action_logout menu item opens a blank card at Screens[4]. The
            // roommate1 fields hold the prospect's own name, and saving the card is the last
            // command.
            var p = Run(ipm, 0, new[] { "menu action_logout", "type txtroommate1firstname Bob", "type txtroommate1lastname Green", "type txtPhoneNo1 555-0102",
                "type txtEmail bob@x.com", "type txtAddress1 1 Main St", "type txtCity Austin", "tap llPreferredContact", "pick LookUpView 1",
                "tap llPropUnitType", "pick LookUpView 0", "tap llGuestAction", "pick LookUpView 1", "tap llCommunity", "pick LookUpView 0",
                "tap llPriceRange", "pick LookUpView 0", "tap llMovingReason", "pick LookUpView 0", "tap llMarketingSource", "pick LookUpView 0",
                "tap llDateNeeded", "date 2024 6 1", "tap llFollowUpDate", "date 2024 5 20", "tap llNextApptDate", "date 2024 5 15", "tap llNextApptTime", "time 15 45" }
                .Concat(NewContact).Concat(new[] { "tap llcontactagent", "pick LookUpView 0", "tap lllblcontactdate", "date 2024 5 10", "tap llcontacttime", "time 9 15",
                "tap btnsavecontact", "tap llNewComment", "type etcommentdesc Quiet unit", "tap btnsavecomment",
                "tap llNewRoommate", "type txtFirstName Dana", "type txtLastName Blue", "tap saverm", "tap btnSaveGuestCard" }).ToArray());
            // Oak Gardens' blank card has no Qualified switch, while Elm Court's in the policy
            // test has one.
            Assert.DoesNotContain("swQualified", p.Screens[4]);
            // Screens[^2] is the card just before the save tap. A time of 15:45 shows as 12-hour
            // with a leading zero, unlike the "9:15 AM" in the contact row.
            var card = p.Screens[^2];
            Assert.Contains("[lblnextappttime] TextView \"03:45 PM\"", card);
            Assert.Contains("[lvContacts] ListView 1 rows\n    0: \"Phoned on " + D(2024, 5, 10, 9, 15) + "\"", card);
            // After saving, the app moves to the new card's memos, titled Phone Only, with card
            // number 3 in the name line and the form picker already open.
            Assert.Contains("\"Guest Card Memos (Phone Only)\"", p.Last);
            Assert.Contains("[GuestName1] TextView \"GREEN, BOB (3)\"", p.Last);
            Assert.Contains("-- AlertDialog \"Select Guest Card Memo Form\"\n  [llbusy] LinearLayout\n  [LookUpView] ListView 1 rows\n    0: \"Interview (INT)\"", p.Last);
            // The new card is the third stored guest and takes number 3, after the two in the data
            // file. Its first roommate is the card's own name and the second is the one added in
            // the roommate dialog.
            var g = ipm.Data("Guest")[2];
            Assert.Equal(3, (int)g["GuestCardNo"]);
            Assert.Equal("Bob Green|Dana Blue", string.Join("|", g["Roommates"].AsArray().Select(r => r["OccuFirstName"] + " " + r["OccuLastName"])));
            // The txtAddress1 text is stored as AddrLine2, and preferred contact row 1 is stored
            // as code P2.
            Assert.Equal("555-0102 bob@x.com 1 Main St Austin P2", Keys(g["Address"], "Phone1No Email AddrLine2 City PreferredContact"));
            // Picked dates are stored month-first as MM/dd/yyyy, while the appointment keeps date
            // and time together as one value, 2024-05-15 15:45.
            Assert.Equal("2BR DLX APP DT R1 JOB REF 06/01/2024 05/20/2024",
                Keys(g, "UnitType UnitSubType GuestActionCode CommunityCode RangeCode MovingCode MarketingSourceCode DateNeeded FollowupDate"));
            Assert.Equal(new DateTime(2024, 5, 15, 15, 45, 0), DateTime.Parse((string)g["AppointmentDate"]));
            Assert.Equal("P CALL LA1", Keys(g["Contacts"][0], "ContactType ActionCode LeasingAgentCode"));
            Assert.Equal("Quiet unit", (string)g["Comments"][0]["CommentDesc"]);
        }

        [Fact]
        public void PoliciesMarkTheRequiredFieldsOfTheCardAndTheContact()
        {
            using var ipm = new Ipm("data-guests.json");
            // On Elm Court the blank card is saved first. The new contact is then saved after each
            // added field, each save failing on the next missing one, until it saves, is deleted,
            // and the card is saved again.
            var p = Run(ipm, 1, "menu action_logout", "tap btnSaveGuestCard", "dialog Ok", "tap llNewContact", "tap btnsavecontact", "dialog Ok",
                "tap llcontacttype", "pick LookUpView 0", "tap btnsavecontact", "dialog Ok", "tap llcontactactiontaken", "pick LookUpView 0", "tap btnsavecontact",
                "dialog Ok", "tap llcontactagent", "pick LookUpView 0", "tap btnsavecontact", "longpick lvContacts 0", "menu deleteContact", "tap btnSaveGuestCard");
            // Screens[4] is the blank card; its required labels carry a leading asterisk.
            foreach (var label in new[] { "Phone 1 No:", "Email:", "Class:", "Marketing Source:" }) Assert.Contains("TextView \"*" + label + "\"", p.Screens[4]);
            Assert.Contains("[swQualified] Switch \"Qualified\" unchecked", p.Screens[4]);
            // One dialog lists every missing requirement, in this fixed order.
            var missing = "message \"Please specify prospect's last name.\\nPlease add new contact and specify the required data.\\nPlease specify marketing source.\\n"
                + "Please specify Phone 1 No.\\nPlease specify email address.\\nPlease specify class.\\n\"";
            Assert.Contains(missing, p.Screens[5]);
            Assert.Contains("[tvlblcontactactiontaken] TextView \"*Action Taken:\"", p.Screens[7]);
            Assert.Contains("[tvlblcontactagent] TextView \"*Leasing Agent:\"", p.Screens[7]);
            // Each failed contact save names only the first missing field: type at Screens[8],
            // action at Screens[12] and agent at Screens[16], each appearing after one more field
            // is picked.
            Assert.Contains("message \"Please specify the contact type.\"", p.Screens[8]);
            Assert.Contains("message \"Please specify the contact action.\"", p.Screens[12]);
            Assert.Contains("message \"Please specify the leasing agent.\"", p.Screens[16]);
            Assert.Contains(missing, p.Last);   // the only contact was deleted: as with none
            // No save succeeded, so the server still holds only the two cards of the data file.
            Assert.Equal(2, ipm.Data("Guest").Count);
        }

        [Fact]
        public void ExistingCardOpensFilledAndSavesAnEdit()
        {
            using var ipm = new Ipm("data-guests.json");
            // Only Phone 2 and the first roommate's first name are changed before saving.
            var p = Run(ipm, 0, "pick guestcardslist 0", "type txtPhoneNo2 555-0199", "type txtroommate1firstname Alicia", "tap btnSaveGuestCard");
            // Screens[4] is the opened card, titled with its number. In the loop each entry is
            // wrapped as "[" + entry + "\"" and names a control id and the start of its shown
            // value.
            Assert.Contains("\"Guest Card (1)\"", p.Screens[4]);
            foreach (var v in new[] { "txtroommate1firstname] EditText \"Alice", "txtroommate1lastname] EditText \"Brown", "txtPhoneNo1] EditText \"217-555-0101",
                "txtEmail] EditText \"al@x.com", "txtAddress1] EditText \"45 Elm St", "txtCity] EditText \"Springfield", "txtAptShown] EditText \"101",
                "txtDesiredTerm] EditText \"12", "lblpreferredcontact] TextView \"Email", "lblguestptype] TextView \"1BR", "txtguestactiontaken] TextView \"Follow up (FU)",
                "txtDateNeeded] TextView \"" + D(2024, 4, 1), "lblnextapptdate] TextView \"" + D(2024, 3, 20), "lblnextappttime] TextView \"02:30 PM",
                "lvContacts] ListView 1 rows\n    0: \"Visited on " + D(2024, 3, 5, 10), "lvComments] ListView 2 rows\n    0: \"Liked 101", "lvRoommates] ListView 1 rows\n    0: \"Brown, Tom" })
                Assert.Contains("[" + v + "\"", p.Screens[4]);
            // The list row takes its name from roommate 1, so renaming her to Alicia changes the
            // row.
            Assert.Contains("0: \"Brown, Alicia\" \"1\\nVisited\"", p.Last);
            var g = ipm.Data("Guest");
            Assert.Equal(2, g.Count);
            // The edit replaces card 1 in place, so there are still two cards. The untouched
            // contact keeps action code TOUR, the one shown as "Visited" on the card.
            Assert.Equal("555-0199 Alicia TOUR", $"{g[0]["Address"]["Phone2No"]} {g[0]["Roommates"][0]["OccuFirstName"]} {g[0]["Contacts"][0]["ActionCode"]}");
        }

        [Fact]
        public void ContactsCommentsAndRoommatesAreAddedEditedAndDeleted()
        {
            using var ipm = new Ipm("data-guests.json");
            // The refused delete appears at Screens[6], the new contact is saved at 13 and deleted
            // at 15, and the comment is edited at 18 and deleted at 20. The roommate is added at
            // 23, the first one is renamed at 26, and the second is deleted at 28.
            var p = Run(ipm, 0, new[] { "pick guestcardslist 0", "longpick lvContacts 0", "menu deleteContact", "dialog Ok" }.Concat(NewContact).Concat(new[] {
                "tap btnsavecontact", "longpick lvContacts 1", "menu deleteContact", "pick lvComments 0", "type etcommentdesc Liked 102", "tap btnsavecomment",
                "longpick lvComments 1", "menu deleteComment", "tap llNewRoommate", "type txtLastName Gray", "tap saverm", "pick lvRoommates 0",
                "type txtFirstName Thomas", "tap saverm", "longpick lvRoommates 1", "menu deleteRoommate", "tap btnSaveGuestCard" }).ToArray());
            // The contact that came with the card cannot be deleted, while one added in this
            // session can, as Screens[15] shows.
            Assert.Contains("message \"Previous contacts cannot be deleted.\"", p.Screens[6]);
            Assert.Contains("[lvContacts] ListView 2 rows", p.Screens[13]);
            Assert.Contains("[lvContacts] ListView 1 rows", p.Screens[15]);
            Assert.Contains("[lvComments] ListView 2 rows\n    0: \"Liked 102\"\n    1: \"Has a cat\"", p.Screens[18]);
            Assert.Contains("[lvComments] ListView 1 rows", p.Screens[20]);
            // Roommate Gray was saved with no first name, so its row ends with ", ".
            Assert.Contains("[lvRoommates] ListView 2 rows\n    0: \"Brown, Thomas\"\n    1: \"Gray, \"", p.Screens[26]);
            Assert.Contains("[lvRoommates] ListView 1 rows\n    0: \"Brown, Thomas\"", p.Screens[28]);
            // Stored roommates still start with Alice, the card's own name, which lvRoommates does
            // not list. The kept comment keeps its sequence number 1.
            var g = ipm.Data("Guest")[0];
            Assert.Equal("TOUR", string.Join(",", g["Contacts"].AsArray().Select(c => (string)c["ActionCode"])));
            Assert.Equal("1:Liked 102", string.Join(",", g["Comments"].AsArray().Select(c => c["CommentSeqno"] + ":" + c["CommentDesc"])));
            Assert.Equal("Alice,Thomas", string.Join(",", g["Roommates"].AsArray().Select(r => (string)r["OccuFirstName"])));
        }

        [Fact]
        public void MemosAreListedAddedWithTheirPromptsEditedAndDeleted()
        {
            using var ipm = new Ipm("data-guests.json");
            // The fieldValue box is Job and fieldValue#1 is People, while the #0 date row and
            // lookup are Move in and Pet. After the first save the new memo is row 1; it is
            // reopened, changed to Doctor and saved, and then the older memo in row 0 is deleted.
            var p = Run(ipm, 0, Memos.Concat(new[] { "type fieldValue Cook", "type fieldValue#1 2", "tap llLookUpRow#0", "date 2024 7 1",
                "tap lookuplinearlayout#0", "pick LookUpView 0", "tap MemoSaveButton", "pick guestmemoslistview 1", "type fieldValue Doctor", "tap MemoSaveButton",
                "longpick guestmemoslistview 0", "menu deletememo" }).ToArray());
            // Screens[6] lists the one memo of the data file; a memo without expiration shows "-
            // ".
            Assert.Contains("\"Guest Card Memos (All)\"", p.Screens[6]);
            Assert.Contains("ListView 1 rows\n    0: \"Interview (INT)\" \"Effective: Tue, Mar 05, 2024\\nExpiration: - \"", p.Screens[6]);
            Assert.Contains("0: \"Interview (INT)\"\n    1: \"Call log (CALL)\"", p.Screens[7]);
            // The form's prompts appear in the order Job, People, Move in and Pet, and the
            // asterisk marks Job as required.
            Assert.Contains("\"*Job:\"\n  [fieldValue] EditText \"\" hint \"\"\n  [lblfrmeditbox] TextView \"People:\"\n  [fieldValue] EditText \"\" hint \"\"\n"
                + "  [llLookUpRow] LinearLayout \"Move in:\"", p.Screens[8]);
            Assert.Contains("\"Pet:\"\n  [lookuplinearlayout] LinearLayout", p.Screens[8]);
            // Screens[16] is the new memo reopened, showing the typed job and the picked date.
            Assert.Contains("[fieldValue] EditText \"Cook\"", p.Screens[16]);
            Assert.Contains("[fieldValue] TextView \"" + D(2024, 7, 1) + "\"", p.Screens[16]);
            Assert.Contains("[guestmemoslistview] ListView 1 rows", p.Last);
            // The surviving memo is the new one, id 2, linked to card 1 of OAK. Prompt values keep
            // prompt order, the date is stored month-first, and the lookup is stored as name plus
            // code.
            var m = Assert.Single(ipm.Data("Memos"));
            Assert.Equal("2 1 OAK INT", $"{m["MemoId"]} {m["GuestCardNo"]} {m["PropertyId"]} {m["FormCode"]}");
            Assert.Equal("Doctor|2|07/01/2024|Cat (CAT)", string.Join("|", m["GCMemoDetails"].AsArray().Select(d => (string)d["PromptValue"])));
        }

        [Fact]
        public void MemoPromptsAreCheckedBeforeSaving()
        {
            using var ipm = new Ipm("data-guests.json");
            // Each refused save shows one message, which is then dismissed. People is tried at 0,
            // 12 and "..", then 3 passes and an expiration date of 2020-01-01 is picked.
            var p = Run(ipm, 0, Memos.Concat(new[] { "tap MemoSaveButton", "dialog Ok", "type fieldValue Cook", "type fieldValue#1 0", "tap MemoSaveButton",
                "dialog Ok", "type fieldValue#1 12", "tap MemoSaveButton", "dialog Ok", "type fieldValue#1 ..", "tap MemoSaveButton", "dialog Ok",
                "type fieldValue#1 3", "tap MemoSecondRow", "date 2020 1 1", "tap MemoSaveButton" }).ToArray());
            // Job is empty here, so its required check is the message shown before any People
            // check.
            Assert.Contains("message \"Job is required. Please specify a valid value.\"", p.Screens[9]);
            Assert.Contains("message \"The value for People is less than the minimum defined value: 1. Please adjust value.\"", p.Screens[13]);
            Assert.Contains("message \"The value for People is more than the maximum defined value: 9. Please adjust value.\"", p.Screens[16]);
            Assert.Contains("message \"Value for People is not numeric. Please adjust value.\"", p.Screens[19]);
            // With valid prompts the dates are checked: an expiration of 2020-01-01 falls before
            // the effective date, and the server keeps only its original memo.
            Assert.Contains("message \"Memo expiration date must be after the memo effective date. Please adjust dates.\"", p.Last);
            Assert.Single(ipm.Data("Memos"));
        }

        [Fact]
        public void SearchTypedWhenTheListFailedToLoadLeavesTheScreen()
        {
            // The first card-list load answers 500 with a JSON Message, and that text is the error
            // shown.
            using var ipm = new Ipm("data-guests.json", d => d["Fail"] = new JsonArray(Ipm.Fail("GET Guest/GetGuestCards", 500, "{\"Message\":\"List down\"}")));
            // Typing a search after dismissing the error, with nothing loaded, must neither crash
            // (no FATAL line) nor leave the list screen.
            var p = Run(ipm, 0, "dialog Ok", "type action_guestcardssearch bro");
            Assert.Contains("message \"List down\"", p.Screens[3]);
            Assert.DoesNotContain("FATAL", p.Last);
            Assert.Contains("== GuestCardsList", p.Last);
        }

        [Fact]
        public void AFailedListReloadKeepsItsCardsTappable()
        {
            // Two Fail rows cover the same call. The first load gets a one-card list with every
            // permission flag Y, and the reload after returning from preferences gets the default
            // 500.
            using var ipm = new Ipm("data-guests.json", d => d["Fail"] = new JsonArray(Ipm.Fail("GET Guest/GetGuestCards", 200,
                "[{\"PropertyId\":\"OAK\",\"GuestCardNo\":1,\"GuestStatus\":\"V\",\"GuestFirstName\":\"Alice\",\"GuestLastName\":\"Brown\",\"_permitAdd\":\"Y\",\"_permitDelete\":\"Y\",\"_permitEdit\":\"Y\",\"_permitView\":\"Y\",\"_permitMemos\":\"Y\",\"_permitAddMemo\":\"Y\"}]"),
                Ipm.Fail("GET Guest/GetGuestCards")));
            var p = Run(ipm, 0, "menu mm_preferences", "back", "dialog Ok", "pick guestcardslist 0");
            // Screens[5] follows back from preferences, where the reload failed. After the error
            // is dismissed, the one loaded card is still listed and still opens its card activity.
            Assert.Contains("(500) Internal Server Error", p.Screens[5]);
            Assert.Contains("[guestcardslist] ListView 1 rows", p.Screens[6]);
            Assert.StartsWith("pick guestcardslist 0\n== GuestCardActivity", p.Last);
            Assert.Contains("[txtroommate1lastname] EditText \"Brown\"", p.Last);
        }

        [Fact]
        public void AccentedTextOfContactsCommentsAndRoommatesIsKept()
        {
            // The first leasing agent's name is given an accent before the server starts.
            using var ipm = new Ipm("data-guests.json", d => d["LeasingAgents"][0]["AgentName"] = "José Ruiz");
            // Contacts row 1 and comments row 2 are the items added here; each is reopened and
            // saved unchanged before the card is saved.
            var p = Run(ipm, 0, new[] { "pick guestcardslist 0" }.Concat(NewContact).Concat(new[] { "tap llcontactagent", "pick LookUpView 0", "tap btnsavecontact",
                "pick lvContacts 1", "tap btnsavecontact", "tap llNewComment", "type etcommentdesc Crème brûlée", "tap btnsavecomment", "pick lvComments 2",
                "tap btnsavecomment", "tap llNewRoommate", "type txtFirstName Zoë", "type txtLastName Noël", "tap saverm", "tap btnSaveGuestCard" }).ToArray());
            Assert.Contains("[tvcontactagent] TextView \"José Ruiz", p.Screens[13]);
            Assert.Contains("[etcommentdesc] EditText \"Crème brûlée\"", p.Screens[18]);
            var g = ipm.Data("Guest")[0];
            // The stored agent name is the name followed by its code in brackets. Comment and
            // roommate text keep their accents through the save.
            Assert.Equal("José Ruiz (LA1)|Crème brûlée|Zoë Noël", $"{g["Contacts"][1]["LeasingAgentName"]}|{g["Comments"][2]["CommentDesc"]}|{g["Roommates"][2]["OccuFirstName"]} {g["Roommates"][2]["OccuLastName"]}");
        }

        [Fact]
        public void DayFirstPhoneShowsThePickedDatesOfCardAndComment()
        {
            using var ipm = new Ipm("data-guests.json");
            var gb = new System.Globalization.CultureInfo("en-GB");
            // With the phone's locale set to en-GB, the expected texts are built in that culture.
            // Screens[6] is the card's date needed and the last screen is the new comment's date.
            var p = Run(new Phone { Locale = "en-GB" }, ipm, 0, "menu action_logout", "tap llDateNeeded", "date 2024 5 20", "tap llNewComment", "tap lldate", "date 2024 6 1");
            Assert.Contains("[txtDateNeeded] TextView \"" + new DateTime(2024, 5, 20).ToString("D", gb) + "\"", p.Screens[6]);
            Assert.Contains("[tvcommentdate] TextView \"" + new DateTime(2024, 6, 1).ToString("D", gb) + "\"", p.Last);
        }

        [Fact]
        public void DayFirstPhoneAddsAMemoWithAPickedDate()
        {
            using var ipm = new Ipm("data-guests.json");
            // Day 13 cannot be a month, so a swap of day and month in the picked date would show
            // on screen or in the stored value.
            var p = Run(new Phone { Locale = "en-GB" }, ipm, 0, Memos.Concat(new[] { "type fieldValue Cook", "type fieldValue#1 2", "tap llLookUpRow#0", "date 2024 7 13",
                "tap MemoSaveButton" }).ToArray());
            Assert.Contains("[fieldValue] TextView \"" + new DateTime(2024, 7, 13).ToString("D", new System.Globalization.CultureInfo("en-GB")) + "\"", p.Screens[12]);
            Assert.Contains("[guestmemoslistview] ListView 2 rows", p.Last);
            // The stored value stays month-first, MM/dd/yyyy, whatever the phone's locale; it is
            // the third prompt, Move in, of the new memo at index 1.
            Assert.Equal("07/13/2024", (string)ipm.Data("Memos")[1]["GCMemoDetails"][2]["PromptValue"]);
        }

        [Fact]
        public void CommentWithoutADateOpensForEditing()
        {
            // The second comment of card 1 is given a null CommentDate.
            using var ipm = new Ipm("data-guests.json", d => d["Guest"][0]["Comments"][1]["CommentDate"] = null);
            var p = Run(ipm, 0, "pick guestcardslist 0", "pick lvComments 1");
            Assert.Contains("[etcommentdesc] EditText \"Has a cat\"", p.Last);
            // Opening that comment fills its date with today's date, in the en-US long form.
            Assert.Contains("[tvcommentdate] TextView \"" + DateTime.Now.ToString("D", Us) + "\"", p.Last);
        }

        [Fact]
        public void SaveReplyThatIsNotASuccessKeepsTheCardToSaveAgain()
        {
            // POST Guest answers once with 200 and a body that is not a success reply; the second
            // save is then served normally.
            using var ipm = new Ipm("data-guests.json", d => d["Fail"] = new JsonArray(Ipm.Fail("POST Guest", 200, "saved?")));
            var p = Run(ipm, 0, "pick guestcardslist 0", "type txtPhoneNo2 555-0199", "tap btnSaveGuestCard", "dialog Ok", "tap btnSaveGuestCard");
            // After the first save and its message the card stays open with its edit, so the
            // second save tap stores Phone 2 and returns to the list.
            Assert.Contains("== GuestCardActivity", p.Screens[6]);
            Assert.Contains("0: \"Brown, Alice\"", p.Last);
            Assert.Equal("555-0199", (string)ipm.Data("Guest")[0]["Address"]["Phone2No"]);
        }

        [Fact]
        public void PolicyListWithoutThePropertysEntriesStillChecksTheCard()
        {
            // GET Policies answers an empty list, so the property has no policy entries. The blank
            // card is still refused for the missing last name and contact, and nothing is stored.
            using var ipm = new Ipm("data-guests.json", d => d["Fail"] = new JsonArray(Ipm.Fail("GET Policies", 200, "[]")));
            var p = Run(ipm, 0, "menu action_logout", "tap btnSaveGuestCard");
            Assert.Contains("message \"Please specify prospect's last name.\\nPlease add new contact and specify the required data.\\n", p.Last);
            Assert.Equal(2, ipm.Data("Guest").Count);
        }

        [Fact]
        public void MemosListFailedOnceLoadsOnTheNextStart()
        {
            using var ipm = new Ipm("data-guests.json", d => d["Fail"] = new JsonArray(Ipm.Fail("GET Memos", 500, "{\"Message\":\"Memos down\"}")));
            // Memos.Take(3) stops at the memos list, whose load fails at Screens[6]. After a form
            // is opened from the picker and left unsaved with back, the list loads again and shows
            // the stored memo.
            var p = Run(ipm, 0, Memos.Take(3).Concat(new[] { "dialog Ok", "menu action_add", "pick LookUpView 0", "back" }).ToArray());
            Assert.Contains("message \"Memos down\"", p.Screens[6]);
            Assert.Contains("[guestmemoslistview] ListView 1 rows\n    0: \"Interview (INT)\"", p.Last);
        }

        [Fact]
        public void FailedMemoSaveShowsItsMessageAndCanBeSavedAgain()
        {
            using var ipm = new Ipm("data-guests.json", d => d["Fail"] = new JsonArray(Ipm.Fail("POST Memos", 500, "{\"Message\":\"Memo store down\"}")));
            // The first save gets the 500 and its Message at Screens[11]. The form stays filled,
            // so saving again stores exactly one new memo, making two.
            var p = Run(ipm, 0, Memos.Concat(new[] { "type fieldValue Cook", "type fieldValue#1 2", "tap MemoSaveButton", "dialog Ok", "tap MemoSaveButton" }).ToArray());
            Assert.Contains("message \"Memo store down\"", p.Screens[11]);
            Assert.Contains("[guestmemoslistview] ListView 2 rows", p.Last);
            Assert.Equal(2, ipm.Data("Memos").Count);
        }

        // OAuth mode: the same jobs through the ION forms of the calls (screens 1-7 sign in, 8-9 open Oak Gardens)
        static Phone Ion(Ipm ipm, params string[] more) => new Phone().Prefs(ipm, mingle: true).Run(Phone.OAuthSignIn(ipm, "T1", "qt-app", "qt-secret")
            .Concat(new[] { "tap ModuleProspector", "pick fastscrollalist 0" }).Concat(more).ToArray());

        [Fact]
        public void OAuthNewCardWithLookupsAndAContactIsSavedAndItsMemoAdded()
        {
            using var ipm = new Ipm("data-guests.json");
            // The contact is saved at Screens[33] and the card at 34, which opens the memos with
            // the form picker; class is picked here as well.
            var p = Ion(ipm, new[] { "menu action_logout", "type txtroommate1lastname Green", "tap llPropUnitType", "pick LookUpView 0", "tap llGuestAction", "pick LookUpView 1",
                "tap llCommunity", "pick LookUpView 0", "tap llPriceRange", "pick LookUpView 0", "tap llMovingReason", "pick LookUpView 0",
                "tap llMarketingSource", "pick LookUpView 0", "tap llClass", "pick LookUpView 0" }.Concat(NewContact).Concat(new[] { "tap llcontactagent", "pick LookUpView 0",
                "tap btnsavecontact", "tap btnSaveGuestCard", "pick LookUpView 0", "type fieldValue Cook", "type fieldValue#1 2", "tap lookuplinearlayout#0", "pick LookUpView 0", "tap MemoSaveButton" }).ToArray());
            Assert.Contains("[lvContacts] ListView 1 rows\n    0: \"Phoned on", p.Screens[33]);
            Assert.Contains("\"Guest Card Memos (Phone Only)\"", p.Screens[34]);
            Assert.Contains("[LookUpView] ListView 1 rows\n    0: \"Interview (INT)\"", p.Screens[34]);
            Assert.Contains("[guestmemoslistview] ListView 1 rows\n    0: \"Interview (INT)\"", p.Last);
            var g = ipm.Data("Guest")[2];
            // The card is number 3 again, with class standing stored as Senior. The memo's fourth
            // detail is the Pet lookup, stored as name plus code.
            Assert.Equal("3 Green 2BR DLX APP DT R1 JOB REF Senior", $"{g["GuestCardNo"]} {g["Roommates"][0]["OccuLastName"]} "
                + Keys(g, "UnitType UnitSubType GuestActionCode CommunityCode RangeCode MovingCode MarketingSourceCode ClassStanding"));
            Assert.Equal("P CALL LA1", Keys(g["Contacts"][0], "ContactType ActionCode LeasingAgentCode"));
            var m = ipm.Data("Memos")[1];
            Assert.Equal("3 INT Cook|Cat (CAT)", $"{m["GuestCardNo"]} {m["FormCode"]} {m["GCMemoDetails"][0]["PromptValue"]}|{m["GCMemoDetails"][3]["PromptValue"]}");
        }

        [Fact]
        public void OAuthCardIsLoadedAndEditedAndItsMemoEditedAndDeleted()
        {
            using var ipm = new Ipm("data-guests.json");
            // The memo opens at Screens[14] showing its stored Nurse; it is changed, saved and
            // reopened at 17, then deleted at 20. Phone 2, typed before the trip to the memos, is
            // still saved at the end.
            var p = Ion(ipm, "pick guestcardslist 0", "type txtPhoneNo2 555-0199", "menu action_settings", "menu nav_memos", "pick guestmemoslistview 0",
                "type fieldValue Doctor", "tap MemoSaveButton", "pick guestmemoslistview 0", "back", "longpick guestmemoslistview 0", "menu deletememo", "back", "tap btnSaveGuestCard");
            foreach (var v in new[] { "ab_title_layout_onetitle] TextView \"Guest Card (1)", "txtPhoneNo1] EditText \"217-555-0101", "txtguestactiontaken] TextView \"Follow up (FU)",
                "lvContacts] ListView 1 rows\n    0: \"Visited on " + D(2024, 3, 5, 10) })
                Assert.Contains("[" + v + "\"", p.Screens[10]);
            Assert.Contains("[fieldValue] EditText \"Nurse\"", p.Screens[14]);
            Assert.Contains("[fieldValue] EditText \"Doctor\"", p.Screens[17]);
            Assert.Contains("[guestmemoslistview] ListView 0 rows", p.Screens[20]);
            Assert.Contains("0: \"Brown, Alice\" \"1\\nVisited\"", p.Last);
            // Deleting the card's only memo leaves the server with no memos.
            Assert.Empty(ipm.Data("Memos"));
            Assert.Equal("555-0199", (string)ipm.Data("Guest")[0]["Address"]["Phone2No"]);
        }

        [Fact]
        public void PriceRangesWithCentsLargeEndsOrTextEndsAreAllListed()
        {
            using var ipm = new Ipm("data-guests.json", d =>
            {
                // R2 adds cents and a high end over a thousand; R3 gives both ends as JSON strings
                // rather than numbers.
                d["PriceRange"].AsArray().Add(JsonNode.Parse("{\"Code\":\"R2\",\"RangeLowEnd\":1199.5,\"RangeHighEnd\":40000}"));
                d["PriceRange"].AsArray().Add(JsonNode.Parse("{\"Code\":\"R3\",\"RangeLowEnd\":\"700\",\"RangeHighEnd\":\"800\"}"));
            });
            var p = Run(ipm, 0, "menu action_logout", "tap llPriceRange", "pick LookUpView 1");
            // Each range shows as en-US currency with two decimals and thousands separators, in
            // data order. Picking row 1 puts R2's text on the card.
            Assert.Contains("[LookUpView] ListView 3 rows\n    0: \"$500.00 - $900.00\"\n    1: \"$1,199.50 - $40,000.00\"\n    2: \"$700.00 - $800.00\"", p.Screens[5]);
            Assert.Contains("[lblpricerange] TextView \"$1,199.50 - $40,000.00\"", p.Last);
        }

        [Fact]
        public void AFailedLookupLeavesTheNextLookupsWorking()
        {
            // Only the first GET PriceRange call fails.
            using var ipm = new Ipm("data-guests.json", d => d["Fail"] = new JsonArray(Ipm.Fail("GET PriceRange")));
            // After the error the lookup is left with back, then a community lookup loads and is
            // picked, and a second price-range tap loads the one stored range.
            var p = Run(ipm, 0, "menu action_logout", "tap llPriceRange", "dialog Ok", "back", "tap llCommunity", "pick LookUpView 0", "tap llPriceRange");
            Assert.Contains("(500) Internal Server Error", p.Screens[5]);
            Assert.Contains("[LookUpView] ListView 1 rows\n    0: \"Downtown (DT)\"", p.Screens[8]);
            Assert.Contains("[lblcurrentcommunity] TextView \"Downtown (DT)\"", p.Screens[9]);
            Assert.Contains("[LookUpView] ListView 1 rows\n    0: \"$500.00 - $900.00\"", p.Last);
        }
    }
}

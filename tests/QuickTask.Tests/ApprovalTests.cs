/*
 * Drives the app through a scripted Phone against an Ipm seeded from data-approvals.json, then
 * checks both the text of the screens and the records the server holds afterwards. Each test
 * builds its own Ipm in a using block, sometimes with version: 2 or with a lambda that edits the
 * seed data before the run, such as queuing Fail answers. Run returns snapshots: Screens[0] is
 * taken before any command and Screens[n] after the n-th command, each starting with that command,
 * a newline and "== " plus the activity name; Last is the final one. Status and Authorized read
 * the outcome back from the server data by key.
 */
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

namespace QuickTask.Tests
{
    /// <summary>Approvals: PO approval (approve, deny, revise) and invoice authorization, with their role and version gates.</summary>
    public class ApprovalTests
    {
        const string Data = "data-approvals.json";
        /// <summary>
        /// These three commands sign in, open the approval menu and enter invoice authorization, so
        /// in the tests that start with them Screens[3] is the invoice list.
        /// </summary>
        static readonly string[] SignInAndAuthorize = { "tap authenticate_button", "tap ModuleApprover", "tap approveauthbtn" };

        /// <summary>
        /// Single throws unless exactly one PO has the key. A missing or null Status reads as "P",
        /// the value the untouched po-1 is expected to keep in the tests.
        /// </summary>
        static string Status(Ipm ipm, string key) => (string)ipm.Data("PO").Single(p => (string)p["KeyGUID"] == key)["Status"] ?? "P";
        /// <summary>
        /// Casting to bool? and comparing with true makes a missing or null Authorized read as
        /// false.
        /// </summary>
        static bool Authorized(Ipm ipm, string key) => (bool?)ipm.Data("InvoiceApi").Single(i => (string)i["InvoiceGUID"] == key)["Authorized"] == true;

        [Fact]
        public void ApprovingAPoRecordsTheDecisionAndTheListDropsIt()
        {
            using var ipm = new Ipm(Data);
            // Traced by index: Screens[2] is the approval menu, [3] the PO list, [4] the first
            // PO's items, [5] the first item's detail, [7] the notes, [9] the approve form, [11]
            // the confirmation question and [12] the result message.
            var p = new Phone().Prefs(ipm).Run("tap authenticate_button", "tap ModuleApprover", "tap approvepomenubtn", "pick fastscrollalist 0",
                "pick poitem_list 0", "back", "menu notes_id", "back", "tap approve_button", "type etSignOffNotes 2nd quote & warranty #3", "tap confirm_button",
                "dialog Yes", "dialog Ok");
            Assert.Contains("[approvepomenubtn]", p.Screens[2]);
            Assert.Contains("0: \"2001\" \"Spring landscaping\"", p.Screens[3]);
            Assert.Contains("[tvVendor] TextView \"Green Thumb LLC\"", p.Screens[4]);
            Assert.Contains("1: \"Lawn aeration\"", p.Screens[4]);
            Assert.StartsWith("pick poitem_list 0\n== POItem", p.Screens[5]);
            // \D* skips any currency sign or text before the digits, and Regex.Escape keeps the
            // dot literal, so only the formatted amount itself is pinned.
            foreach (var (id, amount) in new[] { ("MTDActuals", "300.00"), ("MTDBudget", "1,000.00"), ("YTDActuals", "2,100.00"), ("YTDBudget", "3,000.00") })
                Assert.Matches($@"\[tv{id}\] TextView ""\D*{Regex.Escape(amount)}""", p.Screens[5]);
            // The snapshot shows a newline inside text as a backslash and n, which is why the
            // literal doubles the backslash.
            Assert.Contains("[txtNotes] TextView \"Requested by the manager.\\nQuote attached.\"", p.Screens[7]);
            Assert.Contains("[confirm_button] Button \"Approve PO\"", p.Screens[9]);
            Assert.Contains("message \"Are you sure you want to Approve PO?\"", p.Screens[11]);
            Assert.Contains("message \"PO 2001 has been approved.\"", p.Screens[12]);
            Assert.StartsWith("dialog Ok\n== POsList", p.Last);
            Assert.DoesNotContain("\"2001\"", p.Last);
            var po = ipm.Data("PO")[0];
            // The notes typed with & and # are expected to reach the server unchanged.
            Assert.Equal(("A", "2nd quote & warranty #3", "manager"), ((string)po["Status"], (string)po["ApprovalNotes"], (string)po["ApprovedBy"]));
        }

        [Fact]
        public void DenyAndReviseSendTheirCodesOnlyOnceConfirmed()
        {
            using var ipm = new Ipm(Data);
            // The list is picked at index 1 twice. Once po-2 is denied it leaves the list, so
            // index 1 then points at po-3, which is revised. This leaves one row and statuses P,
            // D, R.
            var p = new Phone().Prefs(ipm).Run("tap authenticate_button", "tap ModuleApprover", "tap approvepomenubtn", "pick fastscrollalist 1",
                "tap deny_button", "tap confirm_button", "dialog No", "tap confirm_button", "dialog Yes", "dialog Ok",
                "pick fastscrollalist 1", "tap revise_button", "tap confirm_button", "dialog Yes", "dialog Ok");
            Assert.Contains("[confirm_button] Button \"Deny PO\"", p.Screens[5]);
            // Answering No sends nothing: the screen after it shows no dialog, and only the second
            // confirm with Yes denies the PO.
            Assert.DoesNotContain("-- AlertDialog", p.Screens[7]);
            Assert.Contains("message \"PO 2002 has been denied.\"", p.Screens[9]);
            Assert.Contains("[confirm_button] Button \"Revise PO\"", p.Screens[12]);
            Assert.Contains("message \"PO 2003 has been returned for revision.\"", p.Screens[14]);
            Assert.Contains("[fastscrollalist] ListView 1 rows", p.Last);
            Assert.Equal(new[] { "P", "D", "R" }, new[] { "po-1", "po-2", "po-3" }.Select(k => Status(ipm, k)));
        }

        [Fact]
        public void AuthorizingSelectedInvoicesMarksThemOnTheServer()
        {
            using var ipm = new Ipm(Data);
            // The filters narrow the three invoices step by step: property OAK leaves 2 at
            // Screens[5], expense code 1 leaves 1 at [7], clearing it from the long-tap menu gives
            // 2 at [9], vendor 0 leaves 1 at [11], and checking invauthincludeallprops gives 2 at
            // [12]. Long-picking both rows makes the total 307.50 at [14], which is the 212.50 of
            // Sink repair plus 95.00 for the other row.
            var p = new Phone().Prefs(ipm).Run(SignInAndAuthorize.Concat(new[] {
                "tap llInvAuthProp", "pick LookUpView 0", "tap llInvAuthExpenseCode", "pick LookUpView 1",
                "longtap llInvAuthExpenseCode", "menu menu_clearallei", "tap llInvAuthVendor", "pick LookUpView 0", "check invauthincludeallprops",
                "longpick lvInvoices 0", "longpick lvInvoices 1", "menu menu_right", "menu menu_authorize", "dialog Yes",
                "longtap llInvAuthVendor", "menu menu_clearaz", "pick lvInvoices 0" }).ToArray());
            Assert.Contains("[lvInvoices] ListView 3 rows", p.Screens[3]);
            Assert.Contains("[invauthpropid] TextView \"OAK\"", p.Screens[5]);
            Assert.Contains("[invauthincludeallprops] Switch \"\" unchecked", p.Screens[5]);
            Assert.Contains("[lvInvoices] ListView 2 rows", p.Screens[5]);
            Assert.Contains("[lvInvoices] ListView 1 rows\n    0: \"March mowing\"", p.Screens[7]);
            Assert.Contains("[lvInvoices] ListView 2 rows", p.Screens[9]);
            Assert.Contains("[lvInvoices] ListView 1 rows\n    0: \"Sink repair\"", p.Screens[11]);
            Assert.Contains("[lvInvoices] ListView 2 rows", p.Screens[12]);
            Assert.Matches(@"Total Amount: \D*307\.50""", p.Screens[14]);
            // After dialog Yes, both authorized invoices drop out of the filtered list, leaving 0
            // rows. Clearing the vendor filter at [19] shows the one invoice left.
            Assert.Contains("[lvInvoices] ListView 0 rows", p.Screens[17]);
            Assert.Contains("[lvInvoices] ListView 1 rows", p.Screens[19]);
            Assert.StartsWith("pick lvInvoices 0\n== InvoiceAuthDetailActivity", p.Last);
            Assert.Contains("[txtInvNumber] TextView \"GT-77\"", p.Last);
            Assert.Contains("[txtVendAddress] TextView \"77 Meadow Ln\\n\"", p.Last);
            Assert.Contains("0: \"Mowing\"", p.Last);
            Assert.Equal(new[] { true, false, true }, new[] { "inv-1", "inv-2", "inv-3" }.Select(k => Authorized(ipm, k)));
        }

        [Fact]
        public void InOAuthModeTheApprovalAndAFilteredAuthorizationGoThroughIon()
        {
            using var ipm = new Ipm(Data);
            // In OAuth mode the flow matches the basic tests, but this time vendor 1 is picked and
            // only its one invoice is selected.
            var p = new Phone().Prefs(ipm, mingle: true).Run(Phone.OAuthSignIn(ipm, "T1", "qt-app", "qt-secret").Concat(new[] {
                "tap ModuleApprover", "tap approvepomenubtn", "pick fastscrollalist 0", "pick poitem_list 0", "back", "menu notes_id", "back",
                "tap approve_button", "type etSignOffNotes ok & #1", "tap confirm_button", "dialog Yes", "dialog Ok",
                "menu mm_approve", "tap approveauthbtn", "tap llInvAuthProp", "pick LookUpView 0", "tap llInvAuthVendor", "pick LookUpView 1",
                "longpick lvInvoices 0", "menu menu_right", "menu menu_authorize", "dialog Yes", "longtap llInvAuthVendor", "menu menu_clearaz", "pick lvInvoices 0" }).ToArray());
            var s = p.Screens.Skip(7).ToList();   // s[i] follows the i-th command after sign-in
            Assert.Contains("[approveauthbtn]", s[1]);   // ApprovalMenu fetched the sub-roles itself
            Assert.Matches(@"\[tvMTDBudget\] TextView ""\D*1,000\.00""", s[4]);
            Assert.Contains("[txtNotes] TextView \"Requested by the manager.\\nQuote attached.\"", s[6]);
            Assert.Contains("message \"PO 2001 has been approved.\"", s[11]);
            // The approved PO has left the list, so two of the three rows remain.
            Assert.Contains("[fastscrollalist] ListView 2 rows", s[12]);
            Assert.StartsWith("menu mm_approve\n== ApprovalMenu", s[13]);
            Assert.Contains("[approveauthbtn]", s[13]);
            Assert.Contains("[lvInvoices] ListView 2 rows", s[16]);
            Assert.Contains("[lvInvoices] ListView 1 rows\n    0: \"March mowing\"", s[18]);
            // s[22] follows dialog Yes, the 22nd command after sign-in. s[24] follows
            // menu_clearaz.
            Assert.Contains("[lvInvoices] ListView 0 rows", s[22]);
            Assert.Contains("[lvInvoices] ListView 1 rows\n    0: \"Sink repair\"", s[24]);
            Assert.Contains("[txtInvNumber] TextView \"A-1001\"", p.Last);
            var po = ipm.Data("PO")[0];
            Assert.Equal(("A", "ok & #1", "manager"), ((string)po["Status"], (string)po["ApprovalNotes"], (string)po["ApprovedBy"]));
            // Only inv-2, the March mowing row selected under vendor 1, ends up authorized.
            Assert.Equal(new[] { false, true, false }, new[] { "inv-1", "inv-2", "inv-3" }.Select(k => Authorized(ipm, k)));
            Assert.Equal("manager", (string)ipm.Data("IonSession").Single()["UserName"]);
        }

        [Fact]
        public void SelectionTogglesAndNothingSelectedIsNotSent()
        {
            using var ipm = new Ipm(Data);
            // The first authorize, with nothing selected, only warns at Screens[5]. Long-picking
            // row 0 twice selects it and then deselects it, so the total goes 212.50 at [7] and
            // then 0.00 at [8], and the second authorize warns again.
            var p = new Phone().Prefs(ipm).Run(SignInAndAuthorize.Concat(new[] {
                "menu menu_right", "menu menu_authorize", "dialog Ok", "longpick lvInvoices 0", "longpick lvInvoices 0", "menu menu_right", "menu menu_authorize" }).ToArray());
            Assert.Contains("message \"Invoice(s) not selected.\"", p.Screens[5]);
            Assert.Matches(@"Total Amount: \D*212\.50""", p.Screens[7]);
            Assert.Matches(@"Total Amount: \D*0\.00""", p.Screens[8]);
            Assert.Contains("message \"Invoice(s) not selected.\"", p.Last);
            Assert.DoesNotContain(new[] { "inv-1", "inv-2", "inv-3" }, k => Authorized(ipm, k));
        }

        [Fact]
        public void ApprovalMenuShowsWhatTheRolesAllow()
        {
            using var ipm = new Ipm(Data);
            // Each role signs in as its own user with password "p", on a fresh Phone sharing one
            // Ipm.
            var approver = new Phone().Prefs(ipm, "approver", "p").Run("tap authenticate_button", "tap ModuleApprover");
            var invoicer = new Phone().Prefs(ipm, "invoicer", "p").Run("tap authenticate_button", "menu mm_approve");   // the menu loads the sub-roles too
            var viewer = new Phone().Prefs(ipm, "viewer", "p").Run("tap authenticate_button", "tap ModuleApprover");
            var outsider = new Phone().Prefs(ipm, "outsider", "p").Run("tap authenticate_button", "tap ModuleApprover");
            Assert.Contains("[approvepomenubtn]", approver.Last);
            Assert.DoesNotContain("[approveauthbtn]", approver.Last);
            Assert.Contains("[approveauthbtn]", invoicer.Last);
            Assert.DoesNotContain("[approvepomenubtn]", invoicer.Last);
            Assert.StartsWith("tap ModuleApprover\n== ApprovalMenu", viewer.Last);
            Assert.Contains("[lblapproveerrormsg] TextView \"No approval rights.\"", viewer.Last);
            Assert.DoesNotContain("[approvepomenubtn]", viewer.Last);
            // An outsider is kept on MainActivity with a message. A viewer reaches ApprovalMenu
            // but sees only the error label.
            Assert.StartsWith("tap ModuleApprover\n== MainActivity", outsider.Last);
            Assert.Contains("need permission to the eFinancials or ePO module", outsider.Last);
        }

        [Fact]
        public void OlderApiVersionsOfferPoApprovalButNotReviseOrInvoices()
        {
            // With version: 2, the invoicer still reaches PO approval, but both the invoice button
            // and revise stop with a version message.
            using var ipm = new Ipm(Data, version: 2);
            var p = new Phone().Prefs(ipm, "invoicer", "p").Run("tap authenticate_button", "tap ModuleApprover", "tap approveauthbtn", "dialog Ok",
                "tap approvepomenubtn", "pick fastscrollalist 0", "menu notes_id", "back", "tap revise_button", "dialog Ok");
            Assert.Contains("[approvepomenubtn]", p.Screens[2]);
            Assert.StartsWith("tap approveauthbtn\n== ApprovalMenu", p.Screens[3]);
            Assert.Contains("needs to be version 10.2.0 SU6 or higher", p.Screens[3]);
            // Screens[^2] follows tap revise_button, the next-to-last command, and Last follows
            // dialog Ok.
            Assert.StartsWith("tap revise_button\n== POItemsList", p.Screens[^2]);
            Assert.Contains("needs to be version 10.2.0 SU1 or higher", p.Screens[^2]);
            Assert.DoesNotContain("-- AlertDialog", p.Last);   // the reload added no second handler
            Assert.Equal("P", Status(ipm, "po-1"));
        }

        [Fact]
        public void ConfirmingAfterReturningToTheNotesAsksOnce()
        {
            using var ipm = new Ipm(Data);
            // Leaving the deny form for preferences and coming back, so that Screens[7] is
            // POApprovalNotes again, must not stack confirmations. After No, Screens[9] shows no
            // dialog, and a single Yes denies po-2.
            var p = new Phone().Prefs(ipm).Run("tap authenticate_button", "tap ModuleApprover", "tap approvepomenubtn", "pick fastscrollalist 1",
                "tap deny_button", "menu mm_preferences", "back", "tap confirm_button", "dialog No", "tap confirm_button", "dialog Yes", "dialog Ok");
            Assert.StartsWith("back\n== POApprovalNotes", p.Screens[7]);
            Assert.DoesNotContain("-- AlertDialog", p.Screens[9]);
            Assert.Contains("message \"PO 2002 has been denied.\"", p.Screens[11]);
            Assert.StartsWith("dialog Ok\n== POsList", p.Last);
            Assert.Equal("D", Status(ipm, "po-2"));
        }

        [Fact]
        public void InOAuthModeAReloadedPoAsksForTheNewerVersionOnce()
        {
            using var ipm = new Ipm(Data, version: 2);
            // This is the older-version revise path in OAuth mode. Screens[^3] follows back onto
            // the items list, [^2] is the version refusal, and after dialog Ok no second dialog
            // appears.
            var p = new Phone().Prefs(ipm, mingle: true).Run(Phone.OAuthSignIn(ipm, "T1", "qt-app", "qt-secret").Concat(new[] {
                "tap ModuleApprover", "tap approvepomenubtn", "pick fastscrollalist 0", "menu notes_id", "back", "tap revise_button", "dialog Ok" }).ToArray());
            Assert.StartsWith("back\n== POItemsList", p.Screens[^3]);
            Assert.Contains("needs to be version 10.2.0 SU1 or higher", p.Screens[^2]);
            Assert.StartsWith("dialog Ok\n== POItemsList", p.Last);
            Assert.DoesNotContain("-- AlertDialog", p.Last);
        }

        [Fact]
        public void InvoiceAuthorizationStaysClosedWhenItsSetupFails()
        {
            // One Fail entry for "GET InvoiceApi" is expected to make the first load answer with a
            // 500. After dismissing it, a second tap is expected to open the list with all 3 rows.
            using var ipm = new Ipm(Data, d => d["Fail"] = new JsonArray(Ipm.Fail("GET InvoiceApi")));
            var p = new Phone().Prefs(ipm).Run(SignInAndAuthorize.Concat(new[] { "dialog Ok", "tap approveauthbtn" }).ToArray());
            Assert.Contains("(500) Internal Server Error", p.Screens[3]);
            Assert.StartsWith("dialog Ok\n== ApprovalMenu", p.Screens[4]);
            Assert.DoesNotContain("-- AlertDialog", p.Screens[4]);
            Assert.StartsWith("tap approveauthbtn\n== InvoiceAuthActivity", p.Last);
            Assert.Contains("[lvInvoices] ListView 3 rows", p.Last);
        }

        [Fact]
        public void OnADayFirstPhoneTheInvoiceDatesShow()
        {
            using var ipm = new Ipm(Data);
            // Even with an en-GB locale, the test expects the list to show "Mar 31 2024" and the
            // detail to show month-first dates.
            var p = new Phone { Locale = "en-GB" }.Prefs(ipm).Run(SignInAndAuthorize.Concat(new[] { "pick lvInvoices 0" }).ToArray());
            Assert.Contains("0: \"Sink repair\" \"A-1001\" \"Vendor: AAAPLUMB - AAA Plumbing\" \"Mar 31 2024\"", p.Screens[3]);
            Assert.StartsWith("pick lvInvoices 0\n== InvoiceAuthDetailActivity", p.Last);
            Assert.Contains("[txtInvDate] TextView \"03/01/2024\"", p.Last);
            Assert.Contains("[txtInvDueDate] TextView \"03/31/2024\"", p.Last);
        }

        [Fact]
        public void AnInvoiceWithoutADueDateIsListedAndOpensWithAnEmptyOne()
        {
            using var ipm = new Ipm(Data, d => d["InvoiceApi"][0]["DueDate"] = null);
            var p = new Phone().Prefs(ipm).Run(SignInAndAuthorize.Concat(new[] { "pick lvInvoices 0" }).ToArray());
            Assert.Contains("0: \"Sink repair\" \"A-1001\" \"Vendor: AAAPLUMB - AAA Plumbing\" \"$212.50\"", p.Screens[3]);
            Assert.StartsWith("pick lvInvoices 0\n== InvoiceAuthDetailActivity", p.Last);
            Assert.Contains("[txtInvDueDate] TextView \"\"", p.Last);
        }

        [Fact]
        public void AFailedPoListReloadKeepsItsRowsTappable()
        {
            // The two Fail entries for GET PO are expected to be used in order. The first answers
            // 200 with a one-row list (Screens[3]), and the second answers 500 on the reload after
            // returning from preferences (Screens[5]); the row stays and still opens.
            using var ipm = new Ipm(Data, d => d["Fail"] = new JsonArray(
                Ipm.Fail("GET PO", 200, "[{\"POId\":\"2001\",\"PODesc\":\"Spring landscaping\",\"POAmount\":1250.0,\"KeyGUID\":\"po-1\"}]"), Ipm.Fail("GET PO")));
            var p = new Phone().Prefs(ipm).Run("tap authenticate_button", "tap ModuleApprover", "tap approvepomenubtn", "menu mm_preferences", "back",
                "dialog Ok", "pick fastscrollalist 0");
            Assert.Contains("[fastscrollalist] ListView 1 rows", p.Screens[3]);
            Assert.Contains("(500) Internal Server Error", p.Screens[5]);
            Assert.Contains("[fastscrollalist] ListView 1 rows", p.Screens[6]);
            Assert.StartsWith("pick fastscrollalist 0\n== POItemsList", p.Last);
            Assert.Contains("[tvVendor] TextView \"Green Thumb LLC\"", p.Last);
        }
    }
}

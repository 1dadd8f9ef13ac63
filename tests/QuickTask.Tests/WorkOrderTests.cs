/*
 * Covers Manage Tasks, closing tasks, browsing from a property to unit, location and property
 * work-order lists, and the Inspect path, against a second seed in direct mode and in OAuth mode.
 * Run prefixes the plain sign-in tap, so Screens[1] is the signed-in home and Screens[k] the
 * screen after command k. Failures are staged with the Fail entries given to Ipm, and tests then
 * check that lists reload and rows stay usable. NoCrash runs last in most tests over every screen
 * recorded.
 */
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

namespace QuickTask.Tests
{
    /// <summary>My tasks, closing a task, browsing to work-order lists and inspect (direct mode, and the ION calls in OAuth mode).</summary>
    public class WorkOrderTests
    {
        const string Data = "data-workorders.json";
        static Phone Run(Ipm ipm, params string[] commands) => new Phone().Prefs(ipm).Run(new[] { "tap authenticate_button" }.Concat(commands).ToArray());
        /// <summary>
        /// Fails the test if "!!" appears anywhere in the recorded screens.
        /// </summary>
        static void NoCrash(Phone p) => Assert.DoesNotContain("!!", string.Join("\n", p.Screens));


        [Fact]
        public void MyTasksListsTheEmployeesOpenTasksAndTheUnassignedOnes()
        {
            using var ipm = new Ipm(Data);
            // Switches to the unassigned tasks and back to the employee's own tasks.
            var p = Run(ipm, "tap ModuleManager", "tap btnUnAssigned", "tap btnMe");
            Assert.StartsWith("tap ModuleManager\n== ManageTasks", p.Screens[2]);
            Assert.Contains("[txtEmpId] TextView \"Employee ID: EMP01\"", p.Screens[2]);
            // Each My Tasks row shows number, title and task, property, unit, date, description
            // and priority in capitals.
            Assert.Contains("[woListView] ListView 2 rows\n    0: \"1001: Leaking sink: Fix leak\" \"Oak Gardens\" \"Unit: A-101\" \"Fri, Mar 01 2024, 09:00 AM\" \"Supply line\" \"HIGH\"\n    1: \"1002: Running toilet: Flapper\"", p.Screens[2]);
            Assert.Contains("[woListView] ListView 2 rows\n    0: \"1001: Leaking sink: Replace trap\"", p.Screens[3]);
            // A location order shows "Location:" in place of the unit, and a task without a
            // description shows the placeholder text.
            Assert.Contains("1: \"1003: Pool light out: Replace bulb\" \"Oak Gardens\" \"Location: Pool\" \"Sun, Mar 03 2024, 08:15 AM\" \"(Description not provided. Review Details)\" \"LOW\"", p.Screens[3]);
            // Skipping each screen's first line, which echoes the command, the list after
            // returning to "Me" must equal the first one line for line.
            Assert.Equal(p.Screens[2].Split('\n').Skip(1), p.Last.Split('\n').Skip(1));
            NoCrash(p);
        }

        [Fact]
        public void ClosingTheLastOpenTaskClosesItAndTheWorkOrder()
        {
            using var ipm = new Ipm(Data);
            // Row 1 is order 1002's only open task, so the close screen also asks for the
            // work-order comment.
            var p = Run(ipm, "tap ModuleManager", "pick woListView 1", "tap llDateSelectClose", "date 2024 3 6", "tap llTimeSelectClose", "time 14 30",
                "type txtCloseComments Flapper replaced", "type txtWOClosingComments All done", "tap btnsaveclose");
            Assert.Contains("[txtClosingWoTitle] TextView \"Running toilet\"", p.Screens[3]);
            Assert.Contains("[txtCloseEmpInfo] TextView \"JOHN SMITH (EMP01)\"", p.Screens[3]);
            Assert.Contains("[txtWOClosingComments] EditText", p.Screens[3]);
            // The picked date shows as 03/06/2024 and the time 14:30 as 02:30 PM; the store keeps
            // "2024-03-06T14:30:00".
            Assert.Contains("[txtCloseDate] TextView \"03/06/2024\"", p.Screens[5]);
            Assert.Contains("[txtCloseTime] TextView \"02:30 PM\"", p.Screens[7]);
            Assert.StartsWith("tap btnsaveclose\n== ManageTasks", p.Last);
            // The closed task leaves My Tasks, leaving one row.
            Assert.Contains("[woListView] ListView 1 rows", p.Last);
            Assert.DoesNotContain("Flapper", p.Last);
            var wo = ipm.Data("WO").Single(w => (string)w["KeyGUID"] == "wo-2");
            // Closing the last open task also closes the order with the work-order comment.
            Assert.Equal(("C", "All done"), ((string)wo["Status"], (string)wo["ClosingComment"]));
            var task = wo["Tasks"][0];
            Assert.Equal(("C", "2024-03-06T14:30:00", "Flapper replaced"), ((string)task["Status"], (string)task["ClosedOn"], (string)task["ClosingComment"]));
            NoCrash(p);
        }

        [Fact]
        public void AFailedCloseShowsTheErrorAndCanBeRetriedAndTheCommentsKeepQuotesAndBackslashes()
        {
            // Fail with only a request name answers with a server error, shown in the message at
            // Screens[6] after the first save.
            using var ipm = new Ipm(Data, d => d["Fail"] = new JsonArray(Ipm.Fail("POST WO")));
            var p = Run(ipm, "tap ModuleManager", "pick woListView 1", "type txtCloseComments Flapper \"new\"", "type txtWOClosingComments C:\\ done", "tap btnsaveclose", "dialog Ok", "tap btnsaveclose");
            Assert.Contains("message \"The remote server returned an error: (500)", p.Screens[6]);
            Assert.StartsWith("tap btnsaveclose\n== ManageTasks", p.Last);
            var wo = ipm.Data("WO").Single(w => (string)w["KeyGUID"] == "wo-2");
            // The retried close stores both comments with their quote and backslash intact.
            Assert.Equal(("C", "C:\\ done", "Flapper \"new\""), ((string)wo["Status"], (string)wo["ClosingComment"], (string)wo["Tasks"][0]["ClosingComment"]));
        }

        [Fact]
        public void CloseTaskAsksForTheWorkOrderCommentOnlyOnTheLastTaskAndNeedsAnAssignee()
        {
            using var ipm = new Ipm(Data);
            // Row 0 is "Fix leak" on order 1001, which still has another task, so no work-order
            // comment field appears; unassigned row 0 then opens a close screen without
            // authorization.
            var p = Run(ipm, "tap ModuleManager", "pick woListView 0", "back", "tap btnUnAssigned", "pick woListView 0");
            Assert.Contains("[txtTaskClosingTitle] TextView \"Fix leak\"", p.Screens[3]);
            Assert.DoesNotContain("txtWOClosingComments", p.Screens[3]);
            Assert.StartsWith("pick woListView 0\n== CloseTask", p.Last);
            Assert.Contains("[llNoAuthorization]", p.Last);
            Assert.DoesNotContain("btnsaveclose", p.Last);
            // Neither close screen saved, so no stored task has a closing time.
            Assert.All(ipm.Data("WO").SelectMany(w => w["Tasks"].AsArray()), t => Assert.Null(t["ClosedOn"]));
        }

        [Fact]
        public void BrowseFromPropertyToTheWorkOrdersOfAUnitALocationAndTheProperty()
        {
            using var ipm = new Ipm(Data);
            // Walks property, building, unit search "10", unit 101, a spinner filter, then back to
            // buildings, location Pool and the property-wide list.
            var p = Run(ipm, "tap ModuleManager", "tap btnWOSegment", "pick fastscrollalist 0", "pick list 0", "type search 10", "pick list 0", "pick spnSortPriority 3",
                "back", "back", "tap btnLocation", "pick lv 0", "back", "tap popup_WorkOrders", "pick spnSortPriority 2", "pick woslistview 1");
            Assert.Contains("[ab_title_layout_onetitle] TextView \"Property\"", p.Screens[3]);
            Assert.Contains("[segment3] Button \"Work Orders\"", p.Screens[4]);
            Assert.Contains("[list] ListView 2 rows\n    0: \"Building A\" \"A\"", p.Screens[4]);
            Assert.Contains("[list] ListView 3 rows", p.Screens[5]);
            // Typing "10" narrows the three units to 101 and 102.
            Assert.Contains("[list] ListView 2 rows\n    0: \"Type: 1BR\\n1 Oak St #101\" \"101\"\n    1: \"Type: 2BR\\n1 Oak St #102\" \"102\"", p.Screens[6]);
            Assert.Contains("[ab_title_layout_onetitle] TextView \"101\"", p.Screens[7]);
            Assert.Contains("[woslistview] ListView 2 rows\n    0: \"Submitted: Fri, Mar 01, 2024 09:00 AM\\nStatus: Open\" \"1001 - Leaking sink\"", p.Screens[7]);
            // Spinner position 3 leaves one of unit 101's two orders.
            Assert.Contains("[woslistview] ListView 1 rows\n    0: \"Submitted: Sat, Mar 02, 2024 10:30 AM\\nStatus: Open\" \"1002 - Running toilet\"", p.Screens[8]);
            Assert.StartsWith("back\n== BuildingList", p.Screens[10]);
            Assert.Contains("[lv] ListView 2 rows\n    0: \"Pool\" \"loc-pool\"", p.Screens[11]);
            Assert.Contains("TextView \"Pool\"", p.Screens[12]);
            Assert.Contains("[woslistview] ListView 1 rows\n    0: \"Submitted: Sun, Mar 03, 2024 08:15 AM\\nStatus: Open\" \"1003 - Pool light out\"", p.Screens[12]);
            Assert.Contains("TextView \"OAK\"", p.Screens[14]);
            // The property-wide list shows all four seeded orders; spinner position 2 leaves two,
            // including the closed order 990.
            Assert.Contains("[woslistview] ListView 4 rows", p.Screens[14]);
            Assert.Contains("[woslistview] ListView 2 rows", p.Screens[15]);
            Assert.Contains("Status: Closed\" \"990 - Clogged drain\"", p.Screens[15]);
            // Row 1 of that filtered list is closed, so it only shows the message.
            Assert.Contains("message \"Use eService to view/edit this work order.\"", p.Last);
            NoCrash(p);
        }

        [Fact]
        public void InspectGoesFromPropertyThroughBuildingAndUnitToTheUnitsWorkOrders()
        {
            using var ipm = new Ipm(Data);
            // Inspect skips the building's segment buttons and goes from unit row 1 to that unit's
            // orders.
            var p = Run(ipm, "tap ModuleInspector", "pick fastscrollalist 0", "pick list 0", "pick list 1");
            Assert.Contains("[ab_title_layout_onetitle] TextView \"Inspect\"", p.Screens[2]);
            Assert.Contains("[ab_title_layout_onetitle] TextView \"Select Building\"", p.Screens[3]);
            Assert.DoesNotContain("[segment1]", p.Screens[3]);
            Assert.Contains("[ab_title_layout_onetitle] TextView \"Select Unit\"", p.Screens[4]);
            Assert.StartsWith("pick list 1\n== WorkOrdersList", p.Last);
            Assert.Contains("[woslistview] ListView 1 rows", p.Last);
            Assert.Contains("990 - Clogged drain", p.Last);
            NoCrash(p);
        }

        [Fact]
        public void EmptyAnswersShowEmptyLists()
        {
            using var ipm = new Ipm(Data);
            // An empty employee gives an empty My Tasks list; property row 1 has no buildings,
            // locations or orders.
            var p = new Phone().Prefs(ipm, employee: "").Run("tap authenticate_button", "tap ModuleManager", "tap btnWOSegment", "pick fastscrollalist 1",
                "tap btnLocation", "tap popup_WorkOrders", "pick spnSortPriority 1", "back", "back", "back", "pick fastscrollalist 0", "pick list 1", "type search 1");
            Assert.Contains("[woListView] ListView 0 rows", p.Screens[2]);
            Assert.Contains("[list] ListView 0 rows", p.Screens[4]);
            Assert.Contains("[lv] ListView 0 rows", p.Screens[5]);
            Assert.Contains("[woslistview] ListView 0 rows", p.Screens[6]);
            Assert.Contains("[woslistview] ListView 0 rows", p.Screens[7]);
            // After three backs, building row 1 of property 0 with search "1" still gives a unit
            // list with no rows.
            Assert.StartsWith("type search 1\n== UnitList", p.Last);
            Assert.Contains("[list] ListView 0 rows", p.Last);
            NoCrash(p);
        }

        [Fact]
        public void InOAuthModeATaskClosesAndTheListsComeThroughIon()
        {
            using var ipm = new Ipm(Data);
            // Closes order 1002's task in OAuth mode, then browses property, building, unit and
            // location lists, all fetched through ION.
            var p = new Phone().Prefs(ipm, mingle: true).Run(Phone.OAuthSignIn(ipm, "T1", "qt-app", "qt-secret").Concat(new[] { "tap ModuleManager", "pick woListView 1",
                "type txtCloseComments Flapper replaced", "type txtWOClosingComments All done", "tap btnsaveclose", "tap btnWOSegment", "pick fastscrollalist 0",
                "pick list 0", "pick list 0", "back", "back", "tap btnLocation", "pick lv 0" }).ToArray());
            var s = p.Screens.Skip(8).ToList();   // s[i]: after the i-th command of the job
            Assert.Contains("[woListView] ListView 2 rows\n    0: \"1001: Leaking sink: Fix leak\"", s[0]);
            Assert.Contains("[txtCloseEmpInfo] TextView \"JOHN SMITH (EMP01)\"", s[1]);
            Assert.Contains("[txtWOClosingComments] EditText", s[1]);
            Assert.StartsWith("tap btnsaveclose\n== ManageTasks", s[4]);
            Assert.Contains("[woListView] ListView 1 rows", s[4]);
            Assert.Contains("[fastscrollalist] ListView 2 rows\n    0: \"OAK\" \"Oak Gardens\"", s[5]);
            Assert.Contains("[list] ListView 2 rows\n    0: \"Building A\" \"A\"", s[6]);
            Assert.Contains("[list] ListView 3 rows", s[7]);
            // The unit list now shows order 1002 as Closed, so the close reached the server before
            // the list reload.
            Assert.Contains("1: \"Submitted: Sat, Mar 02, 2024 10:30 AM\\nStatus: Closed\" \"1002 - Running toilet\"", s[8]);
            Assert.Contains("[lv] ListView 2 rows\n    0: \"Pool\" \"loc-pool\"", s[11]);
            Assert.Contains("[woslistview] ListView 1 rows\n    0: \"Submitted: Sun, Mar 03, 2024 08:15 AM\\nStatus: Open\" \"1003 - Pool light out\"", s[12]);
            var wo = ipm.Data("WO").Single(w => (string)w["KeyGUID"] == "wo-2");
            Assert.Equal(("C", "All done", "C", "Flapper replaced"), ((string)wo["Status"], (string)wo["ClosingComment"], (string)wo["Tasks"][0]["Status"], (string)wo["Tasks"][0]["ClosingComment"]));
            // The single ION session must have served at least ten requests, one per screen that
            // loads data.
            Assert.True((int)ipm.Data("IonSession").Single()["Requests"] >= 10);
            NoCrash(p);
        }

        [Fact]
        public void ABrowseListThatFailedToLoadLoadsWhenItsScreenIsShownAgain()
        {
            // Fail entries are matched in order: the first WO list answers empty and each later
            // listed request fails once, so every reload after that succeeds.
            using var ipm = new Ipm(Data, d => d["Fail"] = new JsonArray(Ipm.Fail("GET WO", 200, "[]"), Ipm.Fail("GET WO"), Ipm.Fail("GET WOProperty"), Ipm.Fail("GET Building"),
                Ipm.Fail("GET Location"), Ipm.Fail("GET Unit")));
            // Each failure is dismissed, then the preferences menu and back, or a plain back,
            // shows the screen again to trigger its reload.
            var p = Run(ipm, "tap ModuleManager", "tap btnWOSegment", "dialog Ok", "menu mm_preferences", "back", "pick fastscrollalist 0", "dialog Ok",
                "tap btnLocation", "dialog Ok", "tap popup_WorkOrders", "dialog Ok", "menu mm_preferences", "back", "back", "back",
                "pick list 0", "dialog Ok", "type search 10", "menu mm_preferences", "back");
            // Screens[3] shows the server error from the property list.
            Assert.Contains("(500) Internal Server Error", p.Screens[3]);
            Assert.Contains("[fastscrollalist] ListView 2 rows", p.Screens[6]);
            // Screens[14] follows back from preferences, when the property's order list reloads
            // all four orders.
            Assert.Contains("[woslistview] ListView 4 rows", p.Screens[14]);
            Assert.Contains("[lv] ListView 2 rows", p.Screens[15]);
            Assert.Contains("[list] ListView 2 rows", p.Screens[16]);
            Assert.StartsWith("type search 10\n== UnitList", p.Screens[19]);
            // The unit list that failed on opening loads its three units when shown again.
            Assert.Contains("[list] ListView 3 rows", p.Last);
            NoCrash(p);
        }

        [Fact]
        public void ARowStaysTappableWhenItsListFailsToReload()
        {
            // The property and building lists each answer once with a short list and then fail, so
            // the reloads after preferences and back fail.
            using var ipm = new Ipm(Data, d => d["Fail"] = new JsonArray(
                Ipm.Fail("GET WOProperty", 200, """[{"PropertyId":"OAK","PropertyName":"Oak Gardens","KeyGUID":"p-oak","UnitLongName":"Unit","UseBldgNumber":"N","_permitGCAdd":"Y","TrackAmenities":"N"}]"""),
                Ipm.Fail("GET WOProperty"), Ipm.Fail("GET Building", 200, """[{"PropertyId":"OAK","BldgId":"A","BldgDesc":"Building A"}]"""), Ipm.Fail("GET Building")));
            var p = Run(ipm, "tap ModuleManager", "tap btnWOSegment", "pick fastscrollalist 0", "menu mm_preferences", "back", "dialog Ok", "pick list 0",
                "back", "back", "dialog Ok", "pick fastscrollalist 0");
            // After the failed reload, the building list keeps its one earlier row.
            Assert.Contains("[list] ListView 1 rows", p.Screens[7]);
            // That kept row still opens its unit list.
            Assert.StartsWith("pick list 0\n== UnitList", p.Screens[8]);
            Assert.Contains("[list] ListView 3 rows", p.Screens[8]);
            Assert.Contains("[list] ListView 2 rows", p.Screens[9]);
            // The property list keeps its one row after its failed reload, and that row still
            // opens.
            Assert.Contains("[fastscrollalist] ListView 1 rows", p.Screens[11]);
            Assert.StartsWith("pick fastscrollalist 0\n== BuildingList", p.Last);
            NoCrash(p);
        }

        [Fact]
        public void BuildingAndUnitIdsWithAnAmpersandFindTheirUnitsAndWorkOrders()
        {
            // Adds a building, a unit and an order whose ids contain "&", so their lookups must
            // keep the ids intact in direct and OAuth requests.
            using var ipm = new Ipm(Data, d =>
            {
                d["Building"].AsArray().Add(JsonNode.Parse("""{"PropertyId":"OAK","BldgId":"C&D","BldgDesc":"Building C&D"}"""));
                d["Unit"].AsArray().Add(JsonNode.Parse("""{"PropertyId":"OAK","BldgId":"C&D","UnitId":"1&2","UnitType":"1BR","UnitAddress":"3 Oak St"}"""));
                d["WO"].AsArray().Add(JsonNode.Parse("""{"KeyGUID":"wo-9","WONumber":1009,"WOTitle":"Broken window","Priority":"M","SubmittedOn":"2024-03-04T10:00:00","PropertyId":"OAK","BldgId":"C&D","UnitId":"1&2","Tasks":[{"DetailGUID":"t-9a","TaskTitle":"Glaze"}]}"""));
            });
            var job = new[] { "tap ModuleInspector", "pick fastscrollalist 0", "pick list 2", "pick list 0" };
            // Runs the same job once in direct mode and once in OAuth mode against the same
            // server.
            foreach (var p in new[] { Run(ipm, job), new Phone().Prefs(ipm, mingle: true).Run(Phone.OAuthSignIn(ipm, "T1", "qt-app", "qt-secret").Concat(job).ToArray()) })
            {
                // Screens[^2] is the unit list of building C&D, shown before its unit row is
                // picked.
                Assert.Contains("[list] ListView 1 rows\n    0: \"Type: 1BR\\n3 Oak St\" \"1&2\"", p.Screens[^2]);
                Assert.Contains("[woslistview] ListView 1 rows\n    0: \"Submitted: Mon, Mar 04, 2024 10:00 AM\\nStatus: Open\" \"1009 - Broken window\"", p.Last);
                NoCrash(p);
            }
        }

        [Fact]
        public void ALocationRowTappedAfterAReturnOpensItsWorkOrdersOnce()
        {
            using var ipm = new Ipm(Data);
            var job = new[] { "tap ModuleManager", "tap btnWOSegment", "pick fastscrollalist 0", "tap btnLocation", "pick lv 0", "back" };
            // Two OAuth runs on one server, the second adding one more location pick and back;
            // each run's session is read by its position in the store.
            foreach (var again in new[] { new string[0], new[] { "pick lv 0", "back" } })
                new Phone().Prefs(ipm, mingle: true).Run(Phone.OAuthSignIn(ipm, "T1", "qt-app", "qt-secret").Concat(job).Concat(again).ToArray());
            var requests = ipm.Data("IonSession").Select(s => (int)s["Requests"]).ToList();
            Assert.Equal(2, requests[1] - requests[0]);   // one work-order list and the locations' reload
        }

        [Fact]
        public void ApiVersionOneHasNoWorkOrdersSegmentAndTheTileChecksTheRole()
        {
            // Version 1 of the server API: the Manage Tasks tile opens without the segment
            // buttons, and the segment tap stays on Manage Tasks.
            using var ipm = new Ipm(Data, version: 1);
            var p = Run(ipm, "menu mm_manage", "tap btnWOSegment");
            Assert.Contains("[ab_title_layout_onetitle] TextView \"Manage Tasks\"", p.Screens[2]);
            Assert.DoesNotContain("[segment2]", p.Screens[2]);
            Assert.StartsWith("tap btnWOSegment\n== ManageTasks", p.Last);
            // Signing in with the second set of credentials, the Manage Tasks tile stays on the
            // main screen with a permission message.
            var tech = new Phone().Prefs(ipm, "tech", "pass2").Run("tap authenticate_button", "tap ModuleManager");
            Assert.StartsWith("tap ModuleManager\n== MainActivity", tech.Last);
            Assert.Contains("permission to the eService module", tech.Last);
        }
    }
}

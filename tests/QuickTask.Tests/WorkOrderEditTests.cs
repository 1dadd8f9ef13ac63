/*
 * Drives the QuickTask app through scripted screen commands against a local server seeded from a
 * JSON file, then checks both the recorded screens and what the server stored. Each test opens an
 * Ipm over the seed, points a Phone at it with Prefs, runs one flat command list and reads
 * Screens, Last and Ipm.Data. Cmds joins the shared navigation arrays with single commands, so the
 * arrays must stay in the order the screens expect. Screens[k] is the screen after the k-th
 * command, so adding or removing a command shifts every later index.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

namespace QuickTask.Tests
{
    /// <summary>Work orders: create and edit with lookups, additional tasks and photos; a work order's images.</summary>
    public class WorkOrderEditTests
    {
        /// <summary>
        /// The seed holds two work orders and two images; several counts below (2, 3, Skip(2))
        /// depend on this.
        /// </summary>
        const string Data = "data-workorder-edit.json";
        // Inspect: Oak Gardens, building A, unit 101 (the list of its work orders)
        static readonly string[] Unit101 = { "tap authenticate_button", "tap ModuleInspector", "pick fastscrollalist 0", "pick list 0", "pick list 0" };
        /// <summary>
        /// Picks row 0 of the type, item and problem lookups on the order form; saved, these become
        /// task 0 titled "Leaking (Plumbing-Sink)" with the plumb, sink and leak keys.
        /// </summary>
        static readonly string[] Plumbing = { "tap llWOType", "pick LookUpView 0", "tap llWOItem", "pick LookUpView 0", "tap llWOProblem", "pick LookUpView 0" };
        // A task's lookups: Electrical, Outlet, No power
        static readonly string[] Outlet = { "tap LLWOType", "pick LookUpView 1", "tap LLWOItem", "pick LookUpView 0", "tap LLWOProb", "pick LookUpView 0" };

        /// <summary>
        /// Flattens the mixed arguments in order: a string[] is spread, a string becomes one
        /// element. Any other argument type fails the string cast. Example: Cmds(new[]{"a","b"},
        /// "c") gives a, b, c.
        /// </summary>
        static string[] Cmds(params object[] parts) => parts.SelectMany(p => p as string[] ?? new[] { (string)p }).ToArray();
        /// <summary>
        /// Returns the n-th stored order numbered above 1001, in store order; 1001 is the seeded
        /// open order, so a match is an order created during the run. ElementAt throws if fewer
        /// than n+1 exist.
        /// </summary>
        static JsonObject Added(Ipm ipm, int n = 0) => ipm.Data("WO").Select(w => w.AsObject()).Where(w => (int)w["WONumber"] > 1001).ElementAt(n);
        /// <summary>
        /// Writes a fixed image to a new temporary folder and returns its path for the "camera
        /// &lt;path&gt;" command. Each call makes a fresh folder, so repeated calls never collide,
        /// and nothing is deleted afterwards.
        /// </summary>
        static string Picture()
        {
            var f = Path.Combine(Directory.CreateTempSubdirectory("qt-pic-").FullName, "p.png");
            File.WriteAllBytes(f, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAQAAAADCAIAAAA7ljmRAAAAEElEQVR4nGM4YWQERww4OQAZdg4Rwnj2aQAAAABJRU5ErkJggg=="));
            return f;
        }

        /// <summary>
        /// Screens[6] is the new-order form after the refresh menu; it must show the resident
        /// header and no location row because the path came through a unit.
        /// </summary>
        [Fact]
        public void CreateWithLookupsPostsTheOrderAndListsIt()
        {
            using var ipm = new Ipm(Data);
            // Row 0 of the additional-task list is the task added here, because the form's own
            // lookups are saved as task 0 and the edited description lands on tasks[1].
            var p = new Phone().Prefs(ipm).Run(Cmds(Unit101, "menu menuActionRefresh", "tap llWOResident", "pick LookUpView 0", Plumbing,
                "tap llPriority", "pick LookUpView 1", "tap llWOAssignedTo", "pick sFilter 1", "pick LookUpView 0",
                "tap associatedtasknew", "type ATAsseetTitle Check outlet", Outlet, "tap ATSaveButton", "pick WOAssociatedTasksListViewItems 0", "type ATAsseetDesc Bedroom", "tap ATSaveButton",
                "type wotitle Sink again", "type wocomment Under the cabinet", "check swpets", "tap workordersave"));
            Assert.Contains("[txtwoheader_resident] QTTextView \"*Resident:\"", p.Screens[6]);
            Assert.DoesNotContain("[llLocation]", p.Screens[6]);
            Assert.Contains("[woresident] TextView \"Doe, Jane\"", p.Screens[8]);
            Assert.Contains("[wopriority] TextView \"High\"", p.Screens[16]);
            Assert.Contains("[woassignedto] TextView \"AAA Plumbing\"", p.Screens[19]);
            // Screen 29 follows the pick of task row 0 and must show the task's title field under
            // the work-order label.
            Assert.Contains("[wodetails] TextView \"WORK ORDER: \"\n  [ATAsseetTitle] EditText \"Check outlet\"", p.Screens[29]);
            Assert.StartsWith("tap workordersave\n== WorkOrdersList", p.Last);
            Assert.Contains("\"1002 - Sink again\"", p.Last);
            // The saved body must carry the unit's property, building and unit, the picked
            // resident and High priority as "H", the checked pets switch as "Y" and the unchecked
            // permission as "N".
            var wo = Added(ipm);
            Assert.Equal(("OAK", "A", "101", "5001", "H", "Y", "N", "Under the cabinet"), ((string)wo["PropertyId"], (string)wo["BldgId"], (string)wo["UnitId"],
                (string)wo["ResiId"], (string)wo["Priority"], (string)wo["Pets"], (string)wo["Permission"], (string)wo["WOComment"]));
            var tasks = wo["Tasks"].AsArray();
            // The assignee picked on the form goes only to task 0; the added task is checked for
            // its own lookups and description.
            Assert.Equal(("Leaking (Plumbing-Sink)", "plumb", "sink", "leak", "ev-aaa"), ((string)tasks[0]["TaskTitle"], (string)tasks[0]["TypeGUID"],
                (string)tasks[0]["ItemGUID"], (string)tasks[0]["ProblemGUID"], (string)tasks[0]["AssignedToGUID"]));
            Assert.Equal(("Check outlet", "Bedroom", "elec", "outlet", "nopower"), ((string)tasks[1]["TaskTitle"], (string)tasks[1]["TaskDesc"],
                (string)tasks[1]["TypeGUID"], (string)tasks[1]["ItemGUID"], (string)tasks[1]["ProblemGUID"]));
            // Exactly two tasks: the form's lookup task plus one additional task.
            Assert.Equal(2, tasks.Count);
        }

        /// <summary>
        /// Opens seeded order 1001, adds an electrical task with an employee assignee, edits its
        /// title and description, then removes row 0 of the additional-task list before saving.
        /// </summary>
        [Fact]
        public void AdditionalTasksAreAddedEditedAndRemoved()
        {
            using var ipm = new Ipm(Data);
            var p = new Phone().Prefs(ipm).Run(Cmds(Unit101, "pick woslistview 0", "tap associatedtasknew", Outlet,
                "tap LLAssignedTo", "pick LookUpView 1", "tap ATSaveButton",
                "pick WOAssociatedTasksListViewItems 1", "type ATAsseetTitle Check outlet", "type ATAsseetDesc Bedroom", "tap ATSaveButton",
                "longpick WOAssociatedTasksListViewItems 0", "menu menu_removetask", "tap workordersave"));
            // Screen 6 is the opened order; its existing additional task "Replace trap" is row 0.
            Assert.Contains("0: \"Replace trap\"", p.Screens[6]);
            Assert.Contains("1: \"No power (Electrical-Outlet)\"", p.Screens[16]);
            Assert.Contains("[assignedTo] TextView \"Maria Garcia\"", p.Screens[17]);
            Assert.Contains("1: \"Check outlet\"", p.Screens[20]);
            Assert.Contains("[menu_removetask] \"Remove Task\"", p.Screens[21]);
            // After removing row 0, only the newly added task remains in the list.
            Assert.Contains("ListView 1 rows\n    0: \"Check outlet\"", p.Screens[22]);
            // In the store, "Replace trap" is gone, task 0 keeps its detail key "t-1", and the
            // added task carries the edited text plus the assignee from lookup row 1.
            var tasks = ipm.Data("WO")[0]["Tasks"].AsArray();
            Assert.Equal(new[] { "Fix leak", "Check outlet" }, tasks.Select(t => (string)t["TaskTitle"]));
            Assert.Equal(("t-1", "Bedroom", "elec", "outlet", "nopower", "ev-maria"), ((string)tasks[0]["DetailGUID"], (string)tasks[1]["TaskDesc"],
                (string)tasks[1]["TypeGUID"], (string)tasks[1]["ItemGUID"], (string)tasks[1]["ProblemGUID"], (string)tasks[1]["AssignedToGUID"]));
        }

        [Fact]
        public void PhotosAreUploadedWithTheNewOrdersKey()
        {
            // Adds two photos from the same file to a new order; both uploads must use the key the
            // server gave the order on save.
            using var ipm = new Ipm(Data);
            string pic = Picture();
            var p = new Phone().Prefs(ipm).Run(Cmds(Unit101, "menu menuActionRefresh", "tap llWOResident", "pick LookUpView 0", Plumbing, "type wotitle With photos",
                "menu quicktasknavmenu_right", "camera " + pic, "menu quicktasknavmenu_right", "camera " + pic, "tap workordersave"));
            // Screen 16 is right after the first photo menu, while the app waits for the camera
            // command.
            Assert.Contains("-- waiting for: camera", p.Screens[16]);
            // Counts image views by splitting on the marker: n occurrences give n+1 parts, so
            // Length - 1 is 2 for two photos.
            Assert.Equal(2, p.Screens[19].Split("[] ImageView 4x3").Length - 1);
            Assert.StartsWith("tap workordersave\n== WorkOrdersList", p.Last);
            // Skips the two seeded image records, so only uploads from this run remain.
            var images = ipm.Data("Image").Skip(2).ToList();
            Assert.Equal(2, images.Count);
            foreach (var img in images)
            {
                // Each upload names the new order's KeyGUID, so uploads must happen after the save
                // returns that key.
                Assert.Equal(((string)Added(ipm)["KeyGUID"], "ESV", "WorkOrder"), ((string)img["KeyGUID"], (string)img["EntityType"], (string)img["DocumentMode"]));
                // The stored base64 must decode to the same bytes the file began with, proven by
                // its first four bytes.
                Assert.Equal("\x89PNG", System.Text.Encoding.Latin1.GetString(Convert.FromBase64String((string)img["Base64EncodedImage"]), 0, 4));
            }
        }

        [Fact]
        public void AnOpenOrderOpensFilledAndSavesItsChangesAClosedOneDoesNot()
        {
            // Row 1 of the unit list is a closed order: it only shows a message, and dialog Ok
            // returns to the list before row 0 opens.
            using var ipm = new Ipm(Data);
            var p = new Phone().Prefs(ipm).Run(Cmds(Unit101, "pick woslistview 1", "dialog Ok", "pick woslistview 0",
                "type wotitle Leaking sink, kitchen", "tap llPriority", "pick LookUpView 0", "check swpermission", "tap workordersave"));
            Assert.Contains("message \"Use eService to view/edit this work order.\"", p.Screens[6]);
            // Screen 8 follows picking row 0 and must show every stored field of order 1001 filled
            // in, including its additional task.
            var form = p.Screens[8];
            foreach (var shown in new[] { "\"Work Order (1001)\"", "[wotitle] EditText \"Leaking sink\"", "[woresident] TextView \"Jane Doe\"", "[wopriority] TextView \"High\"",
                "[wotype] TextView \"Plumbing\"", "[woproblem] TextView \"Leaking\"", "[woassignedto] TextView \"John Smith\"", "0: \"Replace trap\"" })
                Assert.Contains(shown, form);
            Assert.Contains("\"1001 - Leaking sink, kitchen\"", p.Last);
            // Picking lookup row 0 saves priority "E", the checked permission switch saves "Y",
            // and the untouched resident and both tasks survive the save.
            var wo = ipm.Data("WO")[0];
            Assert.Equal(("Leaking sink, kitchen", "E", "Y", "5001", 2), ((string)wo["WOTitle"], (string)wo["Priority"], (string)wo["Permission"], (string)wo["ResiId"], wo["Tasks"].AsArray().Count));
        }

        [Fact]
        public void TheImageViewerShowsTheOrdersImagesOnePageEach()
        {
            // Runs without Cmds: the order list on Manage Tasks opens a close-task screen whose
            // menu offers the image viewer.
            using var ipm = new Ipm(Data);
            var p = new Phone().Prefs(ipm).Run("tap authenticate_button", "tap ModuleManager", "pick woListView 0", "menu quicktasknavmenu_right",
                "pick wo_images_pager 1", "back");
            Assert.Contains("[quicktasknavmenu_right] MenuItem \"Images\"", p.Screens[3]);
            Assert.StartsWith("menu quicktasknavmenu_right\n== WOImageViewer", p.Screens[4]);
            // The viewer starts on page 1 of 2; picking pager page 1 shows the second image, and
            // back returns to the close-task screen.
            Assert.Contains("[txtImageCurrentPage] TextView \"Image 1 of 2.\"\n  [imgImage] ImageView 4x3", p.Screens[4]);
            Assert.Contains("[txtImageCurrentPage] TextView \"Image 2 of 2.\"\n  [imgImage] ImageView 4x3", p.Screens[5]);
            Assert.StartsWith("back\n== CloseTask", p.Last);
        }

        [Fact]
        public void InOAuthModeAnOrderWithALookupAPhotoAndATaskIsCreatedEditedAndItsImageShown()
        {
            // Same create-and-edit flow in OAuth mode; Unit101.Skip(1) drops the plain sign-in tap
            // because OAuthSignIn supplies its own sign-in commands.
            using var ipm = new Ipm(Data);
            var p = new Phone().Prefs(ipm, mingle: true).Run(Cmds(Phone.OAuthSignIn(ipm, "T1", "qt-app", "qt-secret"), Unit101.Skip(1).ToArray(),
                "menu menuActionRefresh", "tap llWOResident", "pick LookUpView 0", Plumbing, "tap llWOAssignedTo", "pick LookUpView 0", "type wotitle Sink again",
                "menu quicktasknavmenu_right", "camera " + Picture(), "tap associatedtasknew", Outlet, "type ATAsseetTitle Check outlet", "tap ATSaveButton", "tap workordersave",
                "pick woslistview 2", "type wotitle Sink again, bath", "tap workordersave", "back", "back", "back", "back", "tap ModuleManager", "pick woListView 1",
                "menu quicktasknavmenu_right"));
            var s = p.Screens.Skip(8).ToList();   // s[i]: after the i-th command of the job
            // s[6] follows the resident pick (job command 6, counting from 0 at tap
            // ModuleInspector).
            Assert.Contains("[woresident] TextView \"Doe, Jane\"", s[6]);
            Assert.Contains("[woassignedto] TextView \"John Smith\"", s[14]);
            // s[26] follows saving the added task, s[27] the order save, and s[28] reopening the
            // new order as row 2 of the unit list.
            Assert.Contains("ListView 1 rows\n    0: \"Check outlet\"", s[26]);
            Assert.Contains("\"1002 - Sink again\"", s[27]);
            foreach (var shown in new[] { "\"Work Order (1002)\"", "[wotype] TextView \"Plumbing\"", "[woassignedto] TextView \"John Smith\"", "0: \"Check outlet\"" })
                Assert.Contains(shown, s[28]);
            Assert.Contains("\"1002 - Sink again, bath\"", s[30]);
            // After four backs and Manage Tasks, row 1 lists the new order's lookup task under its
            // edited title.
            Assert.Contains("1: \"1002: Sink again, bath: Leaking (Plumbing-Sink)\"", s[35]);
            // The new order's single photo is the only page in its viewer.
            Assert.Contains("[txtImageCurrentPage] TextView \"Image 1 of 1.\"\n  [imgImage] ImageView 4x3", p.Last);
            var wo = Added(ipm);
            Assert.Equal(("Sink again, bath", "5001", "ev-john"), ((string)wo["WOTitle"], (string)wo["ResiId"], (string)wo["Tasks"][0]["AssignedToGUID"]));
            Assert.Equal(new[] { "Leaking (Plumbing-Sink)", "Check outlet" }, wo["Tasks"].AsArray().Select(t => (string)t["TaskTitle"]));
            // Single requires exactly one image besides the seeded img-1 and img-2, and it must
            // carry the new order's key.
            Assert.Equal((string)wo["KeyGUID"], (string)ipm.Data("Image").Single(i => (string)i["ImageGUID"] != "img-1" && (string)i["ImageGUID"] != "img-2")["KeyGUID"]);
        }

        // Rules the jobs rest on

        [Theory]
        [InlineData("tap btnbtnWO", "tap workordersave;dialog Ok;tap llLocation;pick LookUpView 0", "[llBuilding]", "[txtwoheader_resident] QTTextView \"*", "", "", "loc-pool")]
        [InlineData("pick list 0;pick list 1", "", "[llWOResident]", "[llLocation]", "A", "102", "")]
        [InlineData("tap btnLocation;pick lv 0", "", "[wolocation] TextView \"Pool\"", "[llWOResident]", "", "", "loc-pool")]
        public void TheRowsAndTheSaveBodyFollowCalledFrom(string nav, string more, string shown, string hidden, string bldg, string unit, string location)
        {
            // The form is opened from the property's work-order segment by a building-and-unit, a
            // location or a property-level route given by nav.
            using var ipm = new Ipm(Data);
            var p = new Phone().Prefs(ipm).Run(Cmds("tap authenticate_button", "tap ModuleManager", "tap btnWOSegment", "pick fastscrollalist 0", nav.Split(';'),
                "menu menuActionRefresh", "type wotitle New", Plumbing, more.Split(';', StringSplitOptions.RemoveEmptyEntries), "tap workordersave"));
            // Uses the last screen after the refresh menu, which is the blank form as first shown.
            var form = p.Screens.Last(s => s.StartsWith("menu menuActionRefresh"));
            Assert.Contains(shown, form);
            Assert.DoesNotContain(hidden, form);
            // Only rows with extra commands expect the first save to be refused for missing
            // location or unit; the extra commands then pick location row 0.
            if (more != "") Assert.Contains("message \"Please specify location/unit information.\"", p.Screens.First(s => s.StartsWith("tap workordersave")));
            Assert.StartsWith("tap workordersave\n== WorkOrdersList", p.Last);
            // Three orders: the two seeded plus the one saved here.
            Assert.Equal(3, ipm.Data("WO").Count);
            var wo = Added(ipm);
            // No resident is picked in any row, so ResiId is saved as "0"; building, unit and
            // location follow the route, with empty strings where they do not apply.
            Assert.Equal(("OAK", bldg, unit, "0", location), ((string)wo["PropertyId"], (string)wo["BldgId"], (string)wo["UnitId"], (string)wo["ResiId"], (string)wo["LocationGUID"]));
        }

        [Fact]
        public void EachLookupNarrowsTheNextAndAChangeClearsWhatDependsOnIt()
        {
            using var ipm = new Ipm(Data);
            // Tapping item before any type is chosen must give a message and open no lookup.
            var p = new Phone().Prefs(ipm).Run(Cmds(Unit101, "menu menuActionRefresh", "tap llWOItem", "dialog Ok", "tap llWOType", "pick LookUpView 0",
                "tap llWOItem", "pick LookUpView 1", "tap llWOProblem", "pick LookUpView 0", "tap llWOType", "pick LookUpView 1",
                "tap llWOAssignedTo", "pick sFilter 1", "pick sFilter 0", "type srch gar"));
            Assert.Contains("message \"Please specify the work order task type first.\"", p.Screens[7]);
            // With Plumbing chosen, the item lookup lists only Sink and Toilet; with Toilet, the
            // problem lookup lists only Running.
            Assert.Contains("ListView 2 rows\n    0: \"Sink\"\n    1: \"Toilet\"", p.Screens[11]);
            Assert.Contains("ListView 1 rows\n    0: \"Running\"", p.Screens[13]);
            Assert.Contains("[woproblem] TextView \"Running\"", p.Screens[14]);
            // Changing the type to Electrical must blank both item and problem, since they
            // depended on the old type.
            Assert.Contains("[wotype] TextView \"Electrical\"\n  [llWOItem] LinearLayout\n    [woitem] TextView \"\"\n  [llWOProblem] LinearLayout\n    [woproblem] TextView \"\"", p.Screens[16]);
            // The assignee lookup starts with two employees, filter 1 shows one vendor, filter 0
            // returns to employees, and the text "gar" leaves Maria Garcia.
            Assert.Contains("ListView 2 rows\n    0: \"John Smith\"\n    1: \"Maria Garcia\"", p.Screens[17]);
            Assert.Contains("ListView 1 rows\n    0: \"AAA Plumbing\"", p.Screens[18]);
            Assert.Contains("ListView 1 rows\n    0: \"Maria Garcia\"", p.Screens[20]);
        }

        [Fact]
        public void AtMostFivePhotosAndARequiredFieldStopsTheSave()
        {
            using var ipm = new Ipm(Data);
            string pic = Picture();
            // Five menu-and-camera pairs make ten commands, Screens[7] to Screens[16] after the
            // refresh at Screens[6].
            var photos = Enumerable.Range(0, 5).SelectMany(_ => new[] { "menu quicktasknavmenu_right", "camera " + pic }).ToArray();
            var p = new Phone().Prefs(ipm).Run(Cmds(Unit101, "menu menuActionRefresh", photos, "menu quicktasknavmenu_right", "dialog Ok", "type wotitle No resident", Plumbing, "tap workordersave"));
            Assert.Equal(5, p.Screens[16].Split("[] ImageView 4x3").Length - 1);
            // A sixth photo menu gives the limit message and must not wait for a camera command.
            Assert.Contains("message \"Maximum 5 images can be added at a time.\"", p.Screens[17]);
            Assert.DoesNotContain("-- waiting for: camera", p.Screens[17]);
            // With no resident picked, the save is refused, and no order or image reaches the
            // store.
            Assert.Contains("message \"Please specify resident.\"", p.Last);
            Assert.Equal(2, ipm.Data("WO").Count);
            Assert.Equal(2, ipm.Data("Image").Count);
        }

        [Fact]
        public void AResidentKeySentAsTextIsSavedAsTheKey()
        {
            // The setup callback changes the seed before the run so the first lease holds its
            // resident key as the JSON string "5001"; the save must still store "5001".
            using var ipm = new Ipm(Data, d => d["Lease"][0]["ResiId"] = "5001");
            var p = new Phone().Prefs(ipm).Run(Cmds(Unit101, "menu menuActionRefresh", "tap llWOResident", "pick LookUpView 0", Plumbing, "type wotitle Sink again", "tap workordersave"));
            Assert.StartsWith("tap workordersave\n== WorkOrdersList", p.Last);
            var wo = Added(ipm);
            Assert.Equal(("OAK", "A", "101", "5001"), ((string)wo["PropertyId"], (string)wo["BldgId"], (string)wo["UnitId"], (string)wo["ResiId"]));
        }

        [Fact]
        public void QuotesBackslashesAndAccentsInTheTextsAreSavedAsTyped()
        {
            using var ipm = new Ipm(Data);
            // Typed text with quotes, backslashes and accented letters must reach the stored order
            // unchanged in title, comment and both task fields.
            new Phone().Prefs(ipm).Run(Cmds(Unit101, "menu menuActionRefresh", "tap llWOResident", "pick LookUpView 0", Plumbing, "type wotitle Sink \"again\"",
                "type wocomment C:\\ under", "type wotaskdesciption Say \"hi\"", "tap associatedtasknew", "type ATAsseetTitle Reparación", Outlet, "tap ATSaveButton",
                "pick WOAssociatedTasksListViewItems 0", "type ATAsseetDesc Baño", "tap ATSaveButton", "tap workordersave"));
            var wo = Added(ipm);
            Assert.Equal(("Sink \"again\"", "C:\\ under", "Say \"hi\""), ((string)wo["WOTitle"], (string)wo["WOComment"], (string)wo["Tasks"][0]["TaskDesc"]));
            Assert.Equal(("Reparación", "Baño"), ((string)wo["Tasks"][1]["TaskTitle"], (string)wo["Tasks"][1]["TaskDesc"]));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ASaveReplyThatCannotBeReadShowsAnErrorAndTheSaveCanBeRetried(bool mingle)
        {
            // The first POST of WO gets status 200 with a body that is not a readable reply; the
            // retry succeeds, so the rule applies to that one request.
            using var ipm = new Ipm(Data, d => d["Fail"] = new JsonArray(Ipm.Fail("POST WO", 200, "saved?")));
            // In OAuth mode the OAuth sign-in replaces Unit101's first command; otherwise Unit101
            // runs as is.
            var signIn = mingle ? Phone.OAuthSignIn(ipm, "T1", "qt-app", "qt-secret").Concat(Unit101.Skip(1)).ToArray() : Unit101;
            var p = new Phone().Prefs(ipm, mingle: mingle).Run(Cmds(signIn, "pick woslistview 0", "type wotitle Leaking sink, kitchen", "tap workordersave", "dialog Ok", "tap workordersave"));
            // The last three commands are save, dialog Ok and save, so Count - 3 is the screen
            // after the failed save.
            var failed = p.Screens[p.Screens.Count - 3];
            Assert.Contains("message", failed);
            // The error must replace the progress text, not stay beside it.
            Assert.DoesNotContain("Saving Work Order Data.", failed);
            Assert.StartsWith("tap workordersave\n== WorkOrdersList", p.Last);
            Assert.Contains("\"1001 - Leaking sink, kitchen\"", p.Last);
        }
    }
}

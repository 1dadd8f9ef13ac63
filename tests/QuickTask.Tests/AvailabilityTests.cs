/*
 * Drives the Inquire availability screens from start to finish. Each test loads
 * data-availability.json into an Ipm, runs a command script on a Phone, and checks the text of the
 * rendered screens. One test also checks the records the Ipm keeps. Run puts the four opening
 * commands before every script, so Screens[k] is the screen left by the k-th command counted from
 * the very first. Units reduces a screen to its comma-joined unit IDs so that list contents and
 * order compare in one assertion. Units only counts rows whose second quoted string starts with
 * "Type", so lookup rows such as "2BR - DLX (Two bedroom deluxe)" are ignored.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace QuickTask.Tests
{
    /// <summary>Inquire: unit availability (filters, sort, amenity tabs) and unit detail.</summary>
    public class AvailabilityTests
    {
        /// <summary>
        /// Every test builds its Ipm from this one file, so the unit IDs, totals and lookup rows
        /// asserted below all come from it.
        /// </summary>
        const string Data = "data-availability.json";
        /// <summary>
        /// These commands sign in, open the Inquire tile, open the availability module and pick row
        /// 0 of the property list, which screen 3 shows as OAK / Oak Gardens.
        /// </summary>
        static readonly string[] Open = { "tap authenticate_button", "tap ModuleInquirer", "tap llAvailabilityModule", "pick fastscrollalist 0" };

        /// <summary>
        /// The test's own commands run after the four opening ones, in the given order, on a new
        /// Phone whose preferences are set from ipm.
        /// </summary>
        static Phone Run(Ipm ipm, params string[] more) => new Phone().Prefs(ipm).Run(Open.Concat(more).ToArray());
        // The units a screen lists, in order ("A - 101"...). Screens[4 + i] follows the i-th extra command (from 1).
        static string Units(string screen) => string.Join(",", Regex.Matches(screen, @"\d+: ""(\w+ - \w+)"" ""Type").Select(m => m.Groups[1].Value));

        [Fact]
        public void InquireTileOpensAvailabilityOfAProperty()
        {
            using var ipm = new Ipm(Data);
            var p = Run(ipm);
            // Screens[2] follows the second command, and for this sign-in the tile offers the
            // availability module but not the visitor module.
            Assert.StartsWith("tap ModuleInquirer\n== InquireTypes", p.Screens[2]);
            Assert.Contains("[llAvailabilityModule] LinearLayout", p.Screens[2]);
            Assert.DoesNotContain("llVisitorModule", p.Screens[2]);
            Assert.Contains("0: \"OAK\" \"Oak Gardens\"", p.Screens[3]);
            Assert.Contains("== AvailabilityActivity", p.Last);
            Assert.Contains("TextView \"Apartment Availability\"", p.Last);
            Assert.Contains("[estateNameTextView] TextView \"PROPERTY: OAK GARDENS\"", p.Last);
            Assert.Contains("[sortordertxt] TextView \"Apartment ID\"", p.Last);
            // Only Vacant starts on, which is why this first list holds three units while the
            // later lists with On Notice on hold five.
            Assert.Contains("[vacantAvailableUnitsSwitch] Switch \"Vacant\" checked", p.Last);
            Assert.Contains("[noticeAvailableUnitsSwitch] Switch \"On Notice\" unchecked", p.Last);
            Assert.Contains("\"AVAILABLE APARTMENT (TOTAL: 3)\"", p.Last);
            Assert.Contains("0: \"A - 101\" \"Type: 1BR\\nVacant Available\"", p.Last);
            Assert.Equal("A - 101,B - 105,B - 201", Units(p.Last));
        }

        [Fact]
        public void LookupsSwitchesAndTabsReloadTheList()
        {
            using var ipm = new Ipm(Data);
            // Each lookup pick is followed by a long tap and its clear menu, so every filter is
            // checked once on and once off before the sort and the amenity tab.
            var p = Run(ipm, "check noticeAvailableUnitsSwitch", "tap unittypelookupbtn", "pick LookUpView 1",
                "longtap unittypelookupbtn", "menu MenuClearUnitType", "tap bedroomslookupbtn", "pick LookUpView 1",
                "longtap bedroomslookupbtn", "menu MenuClearBedrooms", "tap sortorderlookupbtn", "pick LookUpView 2", "tap Washer/dryer");
            var s = p.Screens;
            // s[5] follows the first extra command: turning On Notice on adds A - 103 and A - 104
            // to the three vacant units.
            Assert.Equal("A - 101,A - 103,A - 104,B - 105,B - 201", Units(s[5]));
            Assert.Contains("2: \"2BR - DLX (Two bedroom deluxe)\"", s[6]);
            Assert.Contains("[unittypetxt] TextView \"2BR\"", s[7]);
            // Type 2BR leaves only B - 201, because A - 104 is 2BR - DLX and drops out.
            Assert.Equal("B - 201", Units(s[7]));
            Assert.Equal("A - 101,A - 103,A - 104,B - 105,B - 201", Units(s[9]));
            // The bedrooms lookup lists plain rows "1" and "2", and picking row 1 keeps the
            // two-bedroom units A - 104 and B - 201.
            Assert.Matches("LookUpView\\] ListView 2 rows\\n\\s+0: \"1\"\\n\\s+1: \"2\"", s[10]);
            Assert.Equal("A - 104,B - 201", Units(s[11]));
            Assert.Equal("A - 101,A - 103,A - 104,B - 105,B - 201", Units(s[13]));
            Assert.Contains("[sortordertxt] TextView \"Apartment Type + Market Rent\"", s[15]);
            // Sort row 2 orders by type and then market rent, which moves A - 104 (2BR - DLX) to
            // the end.
            Assert.Equal("B - 105,A - 103,A - 101,B - 201,A - 104", Units(s[15]));
            // The Washer/dryer tab keeps the sorted order while narrowing it, and the total counts
            // the narrowed list.
            Assert.Equal("B - 105,B - 201,A - 104", Units(p.Last));
            Assert.Contains("(TOTAL: 3)", p.Last);
        }

        [Fact]
        public void UnitShowsItsDetail()
        {
            using var ipm = new Ipm(Data);
            // With On Notice on, the list is A - 101, A - 103, A - 104, B - 105, B - 201, so row 2
            // opens A - 104.
            var p = Run(ipm, "check noticeAvailableUnitsSwitch", "pick availunitslistview 2");
            // The vacated date is blank for this on-notice unit, while the expected move-out,
            // transfer and ready dates are filled in.
            foreach (var f in new[] { "TextView \"Apartment Details\"", "[lblContainerText] TextView \"Oak Gardens\"", "[lblUnit] TextView \"A - 104\"",
                "[lblUnitTypeValue] TextView \"2BR - DLX\"", "[lblBedRooms] TextView \"2\"", "[lblBathRooms] TextView \"2\"",
                "[lblUnitOccuStatus] TextView \"Notice Available\"", "[lblUnitStatusValue] TextView \"Model\"", "1,350.50\"",
                "[lblVacDate] TextView \"\"", "[lblExpMoveOutDate] TextView \"04/15/2024\"", "[lblExpTransferDate] TextView \"04/01/2024\"",
                "[lblExpectedReadyDate] TextView \"04/20/2024\"", "[lblAddress] TextView \"10 Oak St #104\"", "[lblCityValue] TextView \"Springfield\"",
                "[lblZipCodeValue] TextView \"62701\"", "[amenitylist] ListView 2 rows\n    0: \"Washer/dryer\"\n    1: \"Garage\"" })
                Assert.Contains(f, p.Last);
        }

        [Fact]
        public void InOAuthModeAFilterAndTheUnitDetailGoThroughIon()
        {
            using var ipm = new Ipm(Data);
            // The OAuth sign-in commands take the place of the first opening command, and Prefs
            // gets mingle: true for this mode; the switch, type lookup and detail then run as in
            // the other tests.
            var p = new Phone().Prefs(ipm, mingle: true).Run(Phone.OAuthSignIn(ipm, "T1", "qt-app", "qt-secret").Concat(Open.Skip(1))
                .Concat(new[] { "check noticeAvailableUnitsSwitch", "tap unittypelookupbtn", "pick LookUpView 2", "pick availunitslistview 0" }).ToArray());
            var s = p.Screens.Skip(7).ToList();   // s[i] follows the i-th command after sign-in
            Assert.Equal("A - 101,B - 105,B - 201", Units(s[3]));
            Assert.Equal("A - 101,A - 103,A - 104,B - 105,B - 201", Units(s[4]));
            Assert.Contains("2: \"2BR - DLX (Two bedroom deluxe)\"", s[5]);
            // Type row 2 is 2BR - DLX, which leaves only A - 104, and row 0 of that list then
            // opens its detail.
            Assert.Equal("A - 104", Units(s[6]));
            foreach (var f in new[] { "[lblUnit] TextView \"A - 104\"", "[lblUnitTypeValue] TextView \"2BR - DLX\"", "[lblZipCodeValue] TextView \"62701\"",
                "[amenitylist] ListView 2 rows" })
                Assert.Contains(f, p.Last);
            // Exactly one session record exists afterwards, and it carries the user name manager.
            Assert.Equal("manager", (string)ipm.Data("IonSession").Single()["UserName"]);
        }

        [Fact]
        public void EachSortCodeOrdersAsItsName()
        {
            using var ipm = new Ipm(Data);
            // After On Notice, each of the five sort rows is chosen in turn with a tap and then a
            // pick, two commands per row.
            var cmds = new[] { "check noticeAvailableUnitsSwitch" }.Concat(Enumerable.Range(0, 5).SelectMany(i => new[] { "tap sortorderlookupbtn", "pick LookUpView " + i }));
            var p = Run(ipm, cmds.ToArray());
            Assert.Equal("A - 101,A - 103,A - 104,B - 105,B - 201", Units(p.Screens[5]));   // the default is ID
            var expected = new[]
            {
                ("Apartment Type + Days Vacant", "A - 101,B - 105,A - 103,B - 201,A - 104"),
                ("Apartment Type + Expect Make Ready", "B - 105,A - 101,A - 103,B - 201,A - 104"),
                ("Apartment Type + Market Rent", "B - 105,A - 103,A - 101,B - 201,A - 104"),
                ("Apartment Type Apartment ID", "A - 101,A - 103,B - 105,B - 201,A - 104"),
                ("Apartment ID", "A - 101,A - 103,A - 104,B - 105,B - 201"),
            };
            for (int i = 0; i < 5; i++)
            {
                // The pick of row i lands at Screens[7 + 2i]: four opening commands, the switch at
                // 5, the tap at 6 + 2i; for example row 4, Apartment ID, is checked at Screens[15]
                // and matches the default order.
                Assert.Contains($"[sortordertxt] TextView \"{expected[i].Item1}\"", p.Screens[7 + 2 * i]);
                Assert.Equal(expected[i].Item2, Units(p.Screens[7 + 2 * i]));
            }
        }

        [Fact]
        public void SubtypeSwitchesAndAmenityTabsNarrowExactly()
        {
            using var ipm = new Ipm(Data);
            // check flips a switch: the first one turns On Notice on, and the last two turn Vacant
            // and then On Notice off; tapping an amenity name flips that tab.
            var p = Run(ipm, "tap Balcony", "tap Washer/dryer", "tap Balcony", "check noticeAvailableUnitsSwitch",
                "tap unittypelookupbtn", "pick LookUpView 2", "check vacantAvailableUnitsSwitch", "check noticeAvailableUnitsSwitch");
            var s = p.Screens;
            // With only the Balcony tab on, two of the three vacant units remain.
            Assert.Equal("A - 101,B - 105", Units(s[5]));
            Assert.Equal("B - 105", Units(s[6]));                       // tabs combine: both amenities
            // Tapping Balcony again drops it and leaves Washer/dryer alone.
            Assert.Equal("B - 105,B - 201", Units(s[7]));
            Assert.Equal("A - 101,A - 103,A - 104,B - 105,B - 201", Units(s[8]));   // a reload clears the tabs
            Assert.Contains("[] Button \"Garage\"", s[8]);
            Assert.Equal("A - 104", Units(s[10]));                      // 2BR|DLX, not the plain 2BR
            Assert.Equal("A - 104", Units(s[11]));                      // notice only
            Assert.Contains("(TOTAL: 0)", p.Last);                      // neither vacant nor notice
        }

        [Fact]
        public void RolesAndApiVersionGateAvailability()
        {
            // With version: 3 the module will not open: Screens[3] follows the tap on it, yet it
            // still shows the types screen with a version message.
            using var v3 = new Ipm(Data, version: 3);
            var p = Run(v3);
            Assert.StartsWith("tap llAvailabilityModule\n== InquireTypes", p.Screens[3]);
            Assert.Contains("message \"Dorveren PELDEVIO application needs to be version 10.2.0 SU4 or higher.\"", p.Screens[3]);

            using var ipm = new Ipm(Data);
            // Prefs with a user name and password signs in as that user; agent sees the visitor
            // module but not availability.
            var agent = new Phone().Prefs(ipm, "agent", "pass2").Run("tap authenticate_button", "tap ModuleInquirer");
            Assert.Contains("[llVisitorModule] LinearLayout", agent.Last);
            Assert.DoesNotContain("llAvailabilityModule", agent.Last);
            // The same ipm serves a second user; clerk never reaches the types screen and stays on
            // MainActivity with a permission message.
            var clerk = new Phone().Prefs(ipm, "clerk", "pass3").Run("tap authenticate_button", "tap ModuleInquirer");
            Assert.StartsWith("tap ModuleInquirer\n== MainActivity", clerk.Last);
            Assert.Contains("permission to the eSite module", clerk.Last);
        }
    }
}

/*
 * Drives the physical-count screens against an Ipm loaded from data-counts.json. The tests pick a
 * warehouse, confirm a new count, open an item, enter quantities in the calculator, set the
 * accounting date, and then save, apply or delete. Afterwards they check both the rendered screens
 * and the WarehousePC and WHItem records the Ipm holds. Here Run only builds the command array, so
 * each test chooses its own Phone, locale or OAuth sign-in. With two opening commands, Screens[k]
 * follows the k-th command; the OAuth tests skip the sign-in screens so that s[i] follows the i-th
 * command after sign-in.
 */
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

namespace QuickTask.Tests
{
    /// <summary>Physical counts: start, count items with the calculator, save, apply and delete.</summary>
    public class CountTests
    {
        /// <summary>
        /// These two commands sign in and open the count tile, which lands on the warehouse list.
        /// </summary>
        static readonly string[] Open = { "tap authenticate_button", "tap ModuleCounter" };
        static string[] Run(params string[] commands) => Open.Concat(commands).ToArray();

        [Fact]
        public void CountTileListsWarehousesAndStartsACountAfterConfirming()
        {
            using var ipm = new Ipm("data-counts.json");
            // Row 0 is asked about twice: No returns to the list without starting anything, and
            // Yes opens the new count.
            var p = new Phone().Prefs(ipm).Run(Run("pick lv 0", "dialog No", "pick lv 0", "dialog Yes"));
            // MAIN has no count yet, SHOP's row carries In Progress, and the third row is the
            // EMPTY warehouse used in a later test.
            Assert.Contains("[lv] ListView 3 rows\n    0: \"MAIN\" \"Main warehouse\"\n    1: \"SHOP\\nIn Progress\" \"Shop\"", p.Screens[2]);
            Assert.Contains("message \"Are you sure you want to start physical counting at warehouse MAIN?\"", p.Screens[3]);
            Assert.StartsWith("dialog No\n== WarehouseList", p.Screens[4]);
            Assert.StartsWith("dialog Yes\n== WareHouseCountActivity", p.Last);
            Assert.Contains("[warehouseid] TextView \"Main warehouse (MAIN)\"", p.Last);
            // The new count gets document ID PC8 and lists each item with its current on-hand
            // quantity, 40 for FILTER.
            Assert.Contains("[documentid] EditText \"PC8\"", p.Last);
            Assert.Contains("0: \"1. FILTER: HVAC filter\" \"40\"", p.Last);
            // Starting stores a WarehousePC record for MAIN whose first item keeps the on-hand 40
            // as its old quantity.
            var pc = ipm.Data("WarehousePC").Single(c => (string)c["WarehouseID"] == "MAIN");
            Assert.Equal(40, (double)pc["Items"][0]["OldQuantity"]);
        }

        [Fact]
        public void CalculatorCountIsShownAndKeptBySave()
        {
            using var ipm = new Ipm("data-counts.json");
            // The script opens SHOP's count and its item 1 (BULB), fills the three quantity fields
            // of the calculator, types a unit cost, leaves with btncancel, sets the date and GL
            // posting, and saves.
            var p = new Phone().Prefs(ipm).Run(Run("pick lv 1", "pick whccouitempdetail 1", "tap layshowcalculator",
                "type txttounitofmeasurecount 3", "type txtstoreofmeasurecount 2", "type txtorderofmeasurecount 1", "tap btnupdatecount",
                "type txtunitcost 2.5", "tap btncancel", "tap whc_accdatebtn", "date 2024 3 15", "check warehousecount_postToGl", "tap cmdSave"));
            Assert.StartsWith("pick lv 1\n== WareHouseCountActivity", p.Screens[3]);   // in progress: no question asked
            // BULB's store unit holds 12 and 100 are on hand, and the calculator's total and
            // adjustment below use both.
            Assert.Contains("[txtquantityper] TextView \"12\"", p.Screens[4]);
            Assert.Contains("[txtonhandqty] TextView \"100\"", p.Screens[4]);
            Assert.Contains("[txtorderofmeasure] TextView \"CASE qty:\"", p.Screens[5]);
            Assert.Contains("[txtcountqty] TextView \"75\"", p.Screens[9]);           // 3 + 2 x 12 + 1 x 48
            Assert.Contains("[txtadjustmentqty] TextView \"-25\"", p.Screens[9]);     // 75 - 100
            // btncancel closes the calculator without losing the entries: the list row shows 75
            // with an asterisk, as counted rows do in these tests.
            Assert.Contains("1: \"2. BULB: Bulb\" \"75*\"", p.Screens[11]);
            Assert.Contains("[accountingdate] TextView \"03/15/2024\"", p.Screens[13]);
            Assert.StartsWith("tap cmdSave\n== WarehouseList", p.Last);
            var pc = ipm.Data("WarehousePC").Single();
            var bulb = pc["Items"][1];
            // The save stores the calculator's count, its adjustment against on-hand, and the unit
            // cost typed before btncancel.
            Assert.Equal((75.0, -25.0, 2.5), ((double)bulb["NewQuantity"], (double)bulb["AdjustmentQuantity"], (double)bulb["PhysicalCountUnitCost"]));
            // The date shown as 03/15/2024 is stored as an ISO date-time at midnight, and the
            // checked GL switch becomes PostToGL true.
            Assert.Equal(("2024-03-15T00:00:00", true), ((string)pc["AccountingDate"], (bool)pc["PostToGL"]));
        }

        [Fact]
        public void ApplySetsOnHandToTheCountsAndDeleteDropsTheCount()
        {
            using var ipm = new Ipm("data-counts.json");
            // The script applies SHOP's count from the overflow menu, then starts a count at MAIN
            // and removes it through action_complete.
            var p = new Phone().Prefs(ipm).Run(Run("pick lv 1", "menu action_overflow", "menu action_modify",
                "pick lv 0", "dialog Yes", "menu action_overflow", "menu action_complete"));
            // Screens[4] follows the overflow tap and shows action_modify with the apply label.
            Assert.Contains("[action_modify] \"Apply Physical Count\"", p.Screens[4]);
            // After applying, SHOP's row no longer says In Progress.
            Assert.Contains("1: \"SHOP\" \"Shop\"", p.Screens[5]);
            Assert.Contains("0: \"MAIN\" \"Main warehouse\"", p.Last);
            // No count record remains: applying removed SHOP's and the delete removed MAIN's.
            Assert.Empty(ipm.Data("WarehousePC"));
            var onHand = ipm.Data("WHItem").ToDictionary(i => (string)i["ItemID"], i => (double)i["QtyOnHand"]);
            // PAINT goes from 12 on hand (a zero count gives -12 in the next test) to its stored
            // count of 10, while BULB and FILTER keep 100 and 40.
            Assert.Equal((10.0, 100.0, 40.0), (onHand["PAINT"], onHand["BULB"], onHand["FILTER"]));   // only counted items change
        }

        [Fact]
        public void EmptyWarehouseCannotStartAndBlankDocumentIdIsNotSaved()
        {
            using var ipm = new Ipm("data-counts.json");
            // The script confirms a count at EMPTY (row 2) and is refused, then types the letters
            // abc into the calculator for SHOP's item 0 and blanks the document ID before saving.
            var p = new Phone().Prefs(ipm).Run(Run("pick lv 2", "dialog Yes", "dialog OK", "pick lv 1", "pick whccouitempdetail 0",
                "tap layshowcalculator", "type txttounitofmeasurecount abc", "tap btnupdatecount", "tap btncancel", "type documentid", "tap cmdSave"));
            // Screens[4] follows dialog Yes, and the next command, dialog OK, dismisses this
            // message.
            Assert.Contains("message \"No warehouse items exist for Warehouse ID: EMPTY. Please select another warehouse.\"", p.Screens[4]);
            Assert.Contains("[txtitemdescription] TextView \"PAINT - PINTURA CAFÉ\"", p.Screens[7]);   // not ASCII: kept as sent
            Assert.Contains("[txtbindescription] TextView \"Baño\"", p.Screens[7]);
            Assert.Contains("[txttounitofmeasure] TextView \"GALÓN qty:\"", p.Screens[8]);
            Assert.DoesNotContain("[txtstoreofmeasure]", p.Screens[8]);                // factor 1: no store row
            Assert.Contains("[txtcountqty] TextView \"0\"", p.Screens[10]);             // letters are not taken: the empty count is 0
            Assert.Contains("[txtadjustmentqty] TextView \"-12\"", p.Screens[10]);
            Assert.Contains("message \"Document ID is required.\\n\"", p.Last);
            // The refused save leaves the single count record as it was: item 0 still holds 10,
            // not the calculator's 0.
            Assert.Equal(1, ipm.Data("WarehousePC").Count);
            Assert.Equal(10, (double)ipm.Data("WarehousePC")[0]["Items"][0]["NewQuantity"]);
        }

        [Fact]
        public void OAuthModeStartsSavesAndAppliesACount()
        {
            using var ipm = new Ipm("data-counts.json");
            var signIn = Phone.OAuthSignIn(ipm, "T1", "qt-app", "qt-secret");
            // After sign-in the script opens the count tile, starts a count at MAIN, counts FILTER
            // through the calculator, saves, reopens MAIN and applies.
            var p = new Phone().Prefs(ipm, mingle: true).Run(signIn.Concat(new[] { "tap ModuleCounter", "pick lv 0", "dialog Yes", "pick whccouitempdetail 0",
                "tap layshowcalculator", "type txttounitofmeasurecount 3.5", "tap btnupdatecount", "tap btncancel", "tap cmdSave", "pick lv 0",
                "menu action_overflow", "menu action_modify" }).ToArray());
            var s = p.Screens.Skip(signIn.Length).ToList();   // s[i]: after the i-th command past sign-in
            Assert.StartsWith("dialog Yes\n== WareHouseCountActivity", s[3]);
            Assert.Contains("[documentid] EditText \"PC8\"", s[3]);
            // Entering 3.5 in the calculator gives a count of 35 (read back below as 35*), and 35
            // minus the 40 on hand gives -5.
            Assert.Contains("[txtadjustmentqty] TextView \"-5\"", s[7]);
            // s[9] follows the save, and MAIN now has a count in progress.
            Assert.Contains("0: \"MAIN\\nIn Progress\"", s[9]);
            Assert.Contains("0: \"1. FILTER: HVAC filter\" \"35*\"", s[10]);   // the saved count, read back
            Assert.Contains("0: \"MAIN\" \"Main warehouse\"", p.Last);
            // Applying sets FILTER's on-hand to the counted 35 and removes MAIN's count record.
            Assert.Equal(35, (double)ipm.Data("WHItem").Single(i => (string)i["ItemID"] == "FILTER")["QtyOnHand"]);
            Assert.DoesNotContain(ipm.Data("WarehousePC"), c => (string)c["WarehouseID"] == "MAIN");
        }

        [Fact]
        public void DayFirstPhonePicksReopensAndSavesTheAccountingDate()
        {
            using var ipm = new Ipm("data-counts.json");
            // The en-GB locale is set on this phone; the script picks a date, cancels a reopened
            // picker and picks again before saving.
            var p = new Phone { Locale = "en-GB" }.Prefs(ipm).Run(Run("pick lv 1", "tap whc_accdatebtn", "date 2024 3 15",
                "tap whc_accdatebtn", "dialog Cancel", "tap whc_accdatebtn", "date 2024 3 16", "tap cmdSave"));
            // Even on this phone the label shows the date month first.
            Assert.Contains("[accountingdate] TextView \"03/15/2024\"", p.Screens[5]);
            Assert.Contains("-- DatePickerDialog", p.Screens[8]);   // reopened from the stored month-first date
            Assert.Contains("[accountingdate] TextView \"03/16/2024\"", p.Screens[9]);
            Assert.StartsWith("tap cmdSave\n== WarehouseList", p.Last);
            // The last pick, 16 March, is what gets saved, and the cancelled picker changed
            // nothing.
            Assert.Equal("2024-03-16T00:00:00", (string)ipm.Data("WarehousePC").Single()["AccountingDate"]);
        }

        [Fact]
        public void OAuthSaveThatTheServerRefusesKeepsTheScreenAndItsEdits()
        {
            // The two queued failures answer the first two POSTs to WarehousePC in order, 401 and
            // then 400, each with no body; the third save meets no failure.
            using var ipm = new Ipm("data-counts.json", d => d["Fail"] = new JsonArray(Ipm.Fail("POST WarehousePC", 401, body: null), Ipm.Fail("POST WarehousePC", 400, body: null)));
            var signIn = Phone.OAuthSignIn(ipm, "T1", "qt-app", "qt-secret");
            var p = new Phone().Prefs(ipm, mingle: true).Run(signIn.Concat(new[] { "tap ModuleCounter", "pick lv 1", "type documentid PC7B",
                "tap cmdSave", "dialog OK", "tap cmdSave", "dialog OK", "tap cmdSave" }).ToArray());
            var s = p.Screens.Skip(signIn.Length).ToList();
            // The 401 keeps the count screen open with an invalid-session message.
            Assert.StartsWith("tap cmdSave\n== WareHouseCountActivity", s[4]);
            Assert.Contains("message \"Invalid session.\"", s[4]);
            // The 400 on the second save gives a different message.
            Assert.Contains("message \"The physical count was not updated.\"", s[6]);
            // After both failed saves the typed document ID is still in the field.
            Assert.Contains("[documentid] EditText \"PC7B\"", s[7]);
            Assert.StartsWith("tap cmdSave\n== WarehouseList", p.Last);
            // Only the third save reaches the store, and it carries PC7B.
            Assert.Equal("PC7B", (string)ipm.Data("WarehousePC").Single()["DocumentID"]);
        }

        [Fact]
        public void OAuthCountTheServerRefusesIsNotOpened()
        {
            // One queued 400 fails the first POST to WarehousePC, which in this script is the
            // start of the count.
            using var ipm = new Ipm("data-counts.json", d => d["Fail"] = new JsonArray(Ipm.Fail("POST WarehousePC", 400, body: null)));
            var signIn = Phone.OAuthSignIn(ipm, "T1", "qt-app", "qt-secret");
            var p = new Phone().Prefs(ipm, mingle: true).Run(signIn.Concat(new[] { "tap ModuleCounter", "pick lv 0", "dialog Yes", "dialog OK",
                "pick lv 0", "dialog Yes", "back" }).ToArray());
            var s = p.Screens.Skip(signIn.Length).ToList();
            // The failed start stays on the warehouse list with a message and does not open the
            // count.
            Assert.StartsWith("dialog Yes\n== WarehouseList", s[3]);
            Assert.Contains("message \"The physical count was not started.\"", s[3]);
            // The second try, with no failure left in the queue, opens the count.
            Assert.StartsWith("dialog Yes\n== WareHouseCountActivity", s[6]);
            Assert.StartsWith("back\n== WarehouseList", p.Last);
            Assert.DoesNotContain("-- AlertDialog", p.Last);   // a started count leaves no message behind
        }
    }
}

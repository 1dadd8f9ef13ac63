/*
 * Drives the app through scripted command lists against an Ipm loaded from data-receipts.json, and
 * checks inventory receipt behaviour both on screen and in the records read back with ipm.Data
 * once the script ends. Each script is built with Run or OAuth, which put a password or OAuth
 * sign-in and the receiver tile in front of it, and with Pick, which turns a lookup choice into
 * its two commands. Phone.Run records one screen text per command, after an initial screen at
 * index 0, and each text starts with the command that produced it. Tests therefore find screens
 * either by index or through After.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

namespace QuickTask.Tests
{
    /// <summary>Inventory receipts: list, add with a job line, tax and photos, edit, delete, and the rules behind them.</summary>
    public class ReceiptTests
    {
        /// <summary>
        /// Every receipt script in password mode starts by signing in and opening the receiver
        /// tile, so Screens[1] and Screens[2] belong to these two steps and the caller's first
        /// command lands at Screens[3].
        /// </summary>
        static string[] Run(params string[] commands) => new[] { "tap authenticate_button", "tap ModuleReceiver" }.Concat(commands).ToArray();
        /// <summary>
        /// A lookup choice takes two commands: tapping the section opens LookUpView, and picking a
        /// row fills that section. For example, Pick("ir_item_uom_section", 0) yields "tap
        /// ir_item_uom_section" and "pick LookUpView 0".
        /// </summary>
        static string[] Pick(string section, int row) => new[] { "tap " + section, "pick LookUpView " + row };
        /// <summary>
        /// Takes the last matching screen, so a command given twice yields its later result. The
        /// added newline keeps a prefix such as "type IRItem_QuantityRecd 3" from matching the
        /// screen of "type IRItem_QuantityRecd 30".
        /// </summary>
        static string After(Phone p, string command) => p.Screens.Last(s => s.StartsWith(command + "\n"));
        /// <summary>
        /// Replaces Run's password sign-in with the command list Phone.OAuthSignIn builds for
        /// tenant T1, then opens the receiver tile. Callers also set mingle: true in Prefs.
        /// </summary>
        static string[] OAuth(Ipm ipm, params string[] commands) => Phone.OAuthSignIn(ipm, "T1", "qt-app", "qt-secret").Concat(new[] { "tap ModuleReceiver" }).Concat(commands).ToArray();
        /// <summary>
        /// Each call creates its own temp subdirectory and writes the fixed base64 bytes there as
        /// p.png. The returned path is what "camera" commands attach.
        /// </summary>
        static string Png()
        {
            var png = Path.Combine(Directory.CreateTempSubdirectory("qt-").FullName, "p.png");
            File.WriteAllBytes(png, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAIAAAACCAIAAAD91JpzAAAAEElEQVR4nGP4z8AARAwQCgAf7gP9i18U1AAAAABJRU5ErkJggg=="));
            return png;
        }

        /// <summary>
        /// With the receipts data, the list shows three rows. Each row reads "id - DocumentID",
        /// followed by the date, vendor and PO number, and the PO field stays empty when the
        /// receipt has none.
        /// </summary>
        [Fact]
        public void ReceiveTileListsTheReceipts()
        {
            using var ipm = new Ipm("data-receipts.json");
            var p = new Phone().Prefs(ipm).Run(Run());
            Assert.StartsWith("tap ModuleReceiver\n== InvReceiptList", p.Last);
            Assert.Contains("[invreceiptslistview] ListView 3 rows\n    0: \"1 - R-1\" \"Sat, Mar 02, 2024\\nVendor:AAA\\nPO#:\"", p.Last);
            Assert.Contains("1: \"2 - R-2\" \"Wed, Mar 06, 2024\\nVendor:AAA\\nPO#:2001\"", p.Last);
        }

        [Fact]
        public void NewReceiptWithAJobLineTaxAndPhotosIsStored()
        {
            using var ipm = new Ipm("data-receipts.json");
            var png = Png();
            // Five pairs of a photo-menu press and a camera shot, so five images are attached
            // before the sixth press hits the limit.
            var photos = Enumerable.Range(0, 5).SelectMany(_ => new[] { "menu mnuRight", "camera " + png });
            var p = new Phone().Prefs(ipm).Run(Run(new[] { "menu menu_qtright", "type InvReceiptDocIDValue R-9" }
                .Concat(Pick("InvReceiptVendorLayout", 0)).Concat(Pick("InvReceiptBatchLayout", 0))
                .Concat(new[] { "tap InvReceiptAccountingDateLayout", "date 2024 3 20", "type InvReceiptProrateAmtValue 1.5", "tap AddNewWHItemLayout" })
                .Concat(Pick("ir_item_warehouse_section", 0)).Concat(Pick("ir_item_itemid_section", 0)).Concat(Pick("ir_item_job_section", 0))
                .Concat(Pick("ir_item_phase_section", 0)).Concat(new[] { "check IR_DropShip" }).Concat(Pick("ir_item_expense_code_section", 0))
                .Concat(Pick("ir_item_uom_section", 0)).Concat(Pick("ir_item_taxcode_section", 0))
                .Concat(new[] { "type IRItem_QuantityRecd 4", "type IRItem_UnitCost 20", "tap IR_SaveButton" })
                .Concat(photos).Concat(new[] { "menu mnuRight", "dialog 0", "tap InvReceiptSaveButton" }).ToArray()));
            // "menu menu_qtright" on the list opens an empty receipt detail, which is the path for
            // a new receipt.
            Assert.StartsWith("menu menu_qtright\n== InvReceiptDetailActivity", After(p, "menu menu_qtright"));
            Assert.Contains("[InvReceiptVendorValue] TextView \"AAA - AAA Supply\"", After(p, "type InvReceiptProrateAmtValue 1.5"));
            Assert.Contains("[InvReceiptBatchValue] TextView \"7\"", After(p, "type InvReceiptProrateAmtValue 1.5"));
            Assert.Contains("[InvReceiptAccountingDateValue] TextView \"03/20/2024\"", After(p, "date 2024 3 20"));
            var qty = After(p, "type IRItem_QuantityRecd 4");   // 4 x 18 = 72; tax 72 x 6.25% = 4.50
            Assert.Contains("[IRItem_LineTotal] TextView \"72\"", qty);
            Assert.Contains("[IRItem_SalesTaxAmt] TextView \"4.50\"", qty);
            var cost = After(p, "type IRItem_UnitCost 20");      // 4 x 20 = 80; tax 5.00, not in the line total
            Assert.Contains("[IRItem_LineTotal] TextView \"80\"", cost);
            Assert.Contains("[IRItem_SalesTaxAmt] TextView \"5.00\"", cost);
            // After the line is saved, the detail lists it as quantity, item and warehouse, and
            // the receipt total is 4 x 20 = 80.00. The 5.00 tax is not added to that total.
            Assert.Contains("0: \"4 PAINT for MAIN\"", After(p, "tap IR_SaveButton"));
            Assert.Contains("(Total Amount: ", After(p, "tap IR_SaveButton"));
            Assert.Contains("80.00)\"\n  [InvReceiptWHItemView]", After(p, "tap IR_SaveButton"));
            // Counts the "[] ImageView" entries by splitting on them: n matches give n + 1 pieces,
            // so exactly five images remain after the limit message is dismissed.
            Assert.Equal(5, After(p, "dialog 0").Split("[] ImageView").Length - 1);
            // Screens[^3] is the screen of the sixth "menu mnuRight"; [^2] is "dialog 0" and the
            // last is the receipt save. So the limit message appears on that extra press.
            Assert.Contains("message \"Maximum 5 images can be added at a time.\"", p.Screens[^3]);
            // In this regex, "\\\\n" matches the literal backslash-n in the row text, and \D*
            // allows any non-digit prefix such as a currency sign before 80.00. Row 3 means the
            // new receipt follows the three existing rows.
            Assert.Matches("3: \"4 - R-9\" \"Wed, Mar 20, 2024\\\\nVendor:AAA\\\\nPO#:\" \"\\D*80.00\"", p.Last);
            var r = ipm.Data("InvReceipt").Single(x => (string)x["DocumentID"] == "R-9");
            // A receipt with no credit toggle is stored with TransType "RE". TotalAmount is the
            // 80.0 line total, without the tax.
            Assert.Equal(("AAA", "b-7", "03/20/2024", 1.5, 80.0, "RE"),
                ((string)r["VendorID"], (string)r["BatchKey"], (string)r["AccountingDate"], (double)r["ProrateAmount"], (double)r["TotalAmount"], (string)r["TransType"]));
            var l = r["ReceiptDetails"].AsArray().Single();
            // The stored line keeps the entered quantity and unit cost, with tax (5.0) and line
            // total (4 x 20 = 80.0) as separate fields.
            Assert.Equal(("PAINT", "J100", "MAT", true, "5100", "ST", "GAL", 4.0, 20.0, 5.0, 80.0),
                ((string)l["ItemID"], (string)l["Job"], (string)l["Type"], (bool)l["DropShip"], (string)l["ExpenseCode"], (string)l["SalesTaxCode"], (string)l["UOM"],
                 (double)l["QuantityEntered"], (double)l["UnitCost"], (double)l["TaxAmtValue"], (double)l["LineTotal"]));
            var images = ipm.Data("Image");
            // Image descriptions are numbered from 1 in the order the photos were taken.
            Assert.Equal(Enumerable.Range(1, 5).Select(i => "InvRcptImage_" + i), images.Select(i => (string)i["Desc"]));
            Assert.All(images, i => Assert.Equal(((string)r["Key"], "EFIN", "InventoryReceipt"), ((string)i["KeyGUID"], (string)i["EntityType"], (string)i["DocumentMode"])));
            // Latin1 maps each byte to one char, so the decoded upload can be checked against the
            // leading bytes of the PNG signature.
            Assert.StartsWith("\x89PNG", System.Text.Encoding.Latin1.GetString(Convert.FromBase64String((string)images[0]["Base64EncodedImage"])));
        }

        [Fact]
        public void EditedLinesAndDeletedLineAreSavedToTheServer()
        {
            using var ipm = new Ipm("data-receipts.json");
            // Edits R-1's only line from 20 to 30, adds a PAINT line of 2, deletes the BULB line
            // by long-press, renames the receipt to R-1B and saves it.
            var p = new Phone().Prefs(ipm).Run(Run(new[] { "pick invreceiptslistview 0", "pick InvReceiptWHItemView 0", "type IRItem_QuantityRecd 30", "tap IR_SaveButton", "tap AddNewWHItemLayout" }
                .Concat(Pick("ir_item_warehouse_section", 0)).Concat(Pick("ir_item_itemid_section", 0))
                .Concat(new[] { "type IRItem_QuantityRecd 2", "tap IR_SaveButton", "longpick InvReceiptWHItemView 0", "menu delete", "type InvReceiptDocIDValue R-1B", "tap InvReceiptSaveButton" }).ToArray()));
            // Screens[3] is the receipt opened from row 0, and Screens[5] and [6] are the quantity
            // edit and the line save.
            Assert.Contains("[InvReceiptDocIDValue] EditText \"R-1\"", p.Screens[3]);
            Assert.Contains("0: \"20 BULB for MAIN\"", p.Screens[3]);
            // 30 units at the existing unit cost: 67.50 / 30 = 2.25 each, the same rate the
            // original 20 units had.
            Assert.Contains("[IRItem_LineTotal] TextView \"67.50\"", p.Screens[5]);
            Assert.Contains("67.50)\"\n", p.Screens[6]);
            // The later line save gives 67.50 + 36.00 (2 PAINT x 18) = 103.50.
            Assert.Contains("103.50)\"\n  [InvReceiptWHItemView] ListView 2 rows\n    0: \"30 BULB for MAIN\"\n    1: \"2 PAINT for MAIN\"", After(p, "tap IR_SaveButton"));
            Assert.Contains("[delete] \"Delete\"", After(p, "longpick InvReceiptWHItemView 0"));
            Assert.Contains("36.00)\"\n  [InvReceiptWHItemView] ListView 1 rows\n    0: \"2 PAINT for MAIN\"", After(p, "menu delete"));
            Assert.Matches("0: \"1 - R-1B\" \"Sat, Mar 02, 2024\\\\nVendor:AAA\\\\nPO#:\" \"\\D*36.00\"", p.Last);
            var r = ipm.Data("InvReceipt").Single(x => (string)x["Key"] == "ir-1");
            Assert.Equal(("R-1B", 36.0), ((string)r["DocumentID"], (double)r["TotalAmount"]));
            // Only the surviving line is sent to the server, so the deleted one is gone from
            // ReceiptDetails.
            Assert.Equal(new[] { "PAINT" }, r["ReceiptDetails"].AsArray().Select(l => (string)l["ItemID"]));
        }

        [Fact]
        public void OnlyAReceiptThatAllowsItAndHasNoPOIsDeleted()
        {
            using var ipm = new Ipm("data-receipts.json");
            // Row 1 (R-2, PO 2001) and row 2 are refused and their messages dismissed. Row 0 is
            // then deleted at "menu delete", with no confirm dialog in the script.
            var p = new Phone().Prefs(ipm).Run(Run("longpick invreceiptslistview 1", "menu delete", "dialog 0",
                "longpick invreceiptslistview 2", "menu delete", "dialog 0", "longpick invreceiptslistview 0", "menu delete"));
            // Screens[4] is the first "menu delete" and Screens[7] the second; each refusal gives
            // its own reason.
            Assert.Contains("message \"Receipt transaction cannot be deleted. It is linked to a PO.\"", p.Screens[4]);
            Assert.Contains("message \"Receipt transaction cannot be deleted. It is either in an approved batch or received item(s) have been drop shipped.\"", p.Screens[7]);
            Assert.Contains("ListView 2 rows\n    0: \"2 - R-2\"", p.Last);
            // Only ir-1 is removed from the server data, and the refused receipts keep their
            // order.
            Assert.Equal(new[] { "ir-2", "ir-3" }, ipm.Data("InvReceipt").Select(r => (string)r["Key"]));
        }

        [Fact]
        public void POBasedAndDropShipReceiptsOpenReadOnly()
        {
            using var ipm = new Ipm("data-receipts.json");
            // Screens[3] is R-2 opened from row 1 and Screens[4] its first line. The two backs
            // return to the list before R-3 opens as the last screen.
            var p = new Phone().Prefs(ipm).Run(Run("pick invreceiptslistview 1", "pick InvReceiptWHItemView 0", "back", "back", "pick invreceiptslistview 2"));
            foreach (var s in new[] { p.Screens[3], p.Last })
            {
                Assert.Contains("[InvReceiptDocIDValue] EditText", s);
                Assert.Contains("[InvReceiptAccountingDateLayout] LinearLayout", s);
                // The date layout row itself is marked disabled just before its value view, so the
                // date cannot be picked.
                Assert.Contains(" disabled\n    [InvReceiptAccountingDateValue]", s);
                Assert.DoesNotContain("[AddNewWHItemLayout]", s);
                Assert.DoesNotContain("[mnuRight]", s);
            }
            Assert.Contains("[InvReceiptDocIDValue] EditText \"R-2\" disabled", p.Screens[3]);
            Assert.Contains("[InvReceiptDocIDValue] EditText \"R-3\" disabled", p.Last);
            Assert.StartsWith("pick InvReceiptWHItemView 0\n== InvReceiptItemDetailActivity", p.Screens[4]);
            // The line detail of a read-only receipt has no save button, so its lines cannot be
            // changed either.
            Assert.DoesNotContain("[IR_SaveButton]", p.Screens[4]);
        }

        [Fact]
        public void QuantityAndCostEditsRecomputeTaxAndTotalAndLineRulesHold()
        {
            using var ipm = new Ipm("data-receipts.json");
            // Quantity 1 is typed before job, expense code and tax code are chosen, so the first
            // total has no tax yet.
            var p = new Phone().Prefs(ipm).Run(Run(new[] { "menu menu_qtright", "tap AddNewWHItemLayout" })
                .Concat(Pick("ir_item_warehouse_section", 0)).Concat(Pick("ir_item_itemid_section", 0)).Concat(new[] { "type IRItem_QuantityRecd 1" })
                .Concat(Pick("ir_item_job_section", 0)).Concat(Pick("ir_item_phase_section", 0)).Concat(new[] { "check IR_DropShip" })
                .Concat(Pick("ir_item_expense_code_section", 0)).Concat(Pick("ir_item_taxcode_section", 0))
                .Concat(new[] { "type IRItem_QuantityRecd 3", "type IRItem_UnitCost 1.99", "check IR_DropShip", "tap IR_SaveButton", "dialog 0", "back",
                    "check InvReceiptToggleButton", "tap AddNewWHItemLayout" })
                .Concat(Pick("ir_item_warehouse_section", 0)).Concat(Pick("ir_item_itemid_section", 0))
                .Concat(new[] { "type IRItem_QuantityRecd 2", "tap IR_SaveButton" }).ToArray());
            // 1 x 18 = 18; 18 appears to be the default unit cost of the item in row 0.
            Assert.Contains("[IRItem_LineTotal] TextView \"18\"", After(p, "type IRItem_QuantityRecd 1"));
            Assert.DoesNotContain("[IRItem_SalesTaxAmt]", After(p, "type IRItem_QuantityRecd 1"));     // no expense code, no tax
            var qty = After(p, "type IRItem_QuantityRecd 3");                                     // 3 x 18 = 54; 6.25% = 3.375 -> 3.38
            Assert.Contains("[IRItem_LineTotal] TextView \"54\"", qty);
            Assert.Contains("[IRItem_SalesTaxAmt] TextView \"3.38\"", qty);
            var cost = After(p, "type IRItem_UnitCost 1.99");                                     // 3 x 1.99 = 5.97; 6.25% = 0.373 -> 0.37
            Assert.Contains("[IRItem_LineTotal] TextView \"5.97\"", cost);
            Assert.Contains("[IRItem_SalesTaxAmt] TextView \"0.37\"", cost);
            // After gives the later of the two drop-ship toggles, which is the one that switched
            // it off.
            var noDrop = After(p, "check IR_DropShip");                                           // drop ship off: expense code and tax go
            Assert.DoesNotContain("[IRItem_ExpenseCode]", noDrop);
            Assert.DoesNotContain("[IRItem_SalesTaxAmt]", noDrop);
            Assert.Contains("[ir_item_reserveneededdate_section]", noDrop);
            // Neither drop ship nor a reserve-needed date is set when the job line is saved, so
            // the save is refused.
            Assert.Contains("message \"Drop Shipment or Reserve Needed required for an Inventory Job receipt\"", p.Screens.First(s => s.StartsWith("tap IR_SaveButton\n")));
            var credit = p.Screens.Last(s => s.StartsWith("type IRItem_QuantityRecd 2\n"));
            Assert.DoesNotContain("[ir_item_job_section]", credit);                                  // a credit line has no job
            Assert.Contains("message \"Please specify a valid value for quantity received. Credits require a negative value.\"", p.Last);
        }

        [Fact]
        public void OAuthModeAddsAReceiptWithATaxedLineAndAPhoto()
        {
            using var ipm = new Ipm("data-receipts.json");
            // Same flow as the password-mode new receipt, but signed in through OAuth and with one
            // photo and no date or prorate entry.
            var p = new Phone().Prefs(ipm, mingle: true).Run(OAuth(ipm, new[] { "menu menu_qtright", "type InvReceiptDocIDValue R-9" }
                .Concat(Pick("InvReceiptVendorLayout", 0)).Concat(Pick("InvReceiptBatchLayout", 0)).Concat(new[] { "tap AddNewWHItemLayout" })
                .Concat(Pick("ir_item_warehouse_section", 0)).Concat(Pick("ir_item_itemid_section", 0)).Concat(Pick("ir_item_job_section", 0))
                .Concat(Pick("ir_item_phase_section", 0)).Concat(new[] { "check IR_DropShip" }).Concat(Pick("ir_item_expense_code_section", 0))
                .Concat(Pick("ir_item_taxcode_section", 0))
                .Concat(new[] { "type IRItem_QuantityRecd 4", "tap IR_SaveButton", "menu mnuRight", "camera " + Png(), "tap InvReceiptSaveButton" }).ToArray()));
            Assert.Contains("[IRItem_SalesTaxAmt] TextView \"4.50\"", After(p, "type IRItem_QuantityRecd 4"));   // 4 x 18 = 72; 6.25%
            // With the default unit cost, 4 x 18 = 72.00 becomes the receipt total.
            Assert.Contains("72.00)\"\n  [InvReceiptWHItemView] ListView 1 rows\n    0: \"4 PAINT for MAIN\"", After(p, "tap IR_SaveButton"));
            // The date column is matched loosely as [^"]*, since no accounting date is picked in
            // this script.
            Assert.Matches("3: \"4 - R-9\" \"[^\"]*\" \"\\D*72.00\"", p.Last);
            var r = ipm.Data("InvReceipt").Single(x => (string)x["DocumentID"] == "R-9");
            var l = r["ReceiptDetails"].AsArray().Single();
            Assert.Equal(("AAA", "b-7", "J100", "5100", "ST", 4.5, 72.0), ((string)r["VendorID"], (string)r["BatchKey"],
                (string)l["Job"], (string)l["ExpenseCode"], (string)l["SalesTaxCode"], (double)l["TaxAmtValue"], (double)l["LineTotal"]));
            var img = ipm.Data("Image").Single();
            Assert.Equal(((string)r["Key"], "InvRcptImage_1"), ((string)img["KeyGUID"], (string)img["Desc"]));
        }

        [Fact]
        public void OAuthModeOpensEditsAndDeletesAReceipt()
        {
            using var ipm = new Ipm("data-receipts.json");
            // Opens R-1, renames it to R-1B and saves it, then long-presses the renamed row and
            // deletes it at "menu delete".
            var p = new Phone().Prefs(ipm, mingle: true).Run(OAuth(ipm, "pick invreceiptslistview 0", "type InvReceiptDocIDValue R-1B", "tap InvReceiptSaveButton",
                "longpick invreceiptslistview 0", "menu delete"));
            Assert.Contains("ListView 1 rows\n    0: \"20 BULB for MAIN\"", After(p, "pick invreceiptslistview 0"));
            Assert.Contains("0: \"1 - R-1B\"", After(p, "tap InvReceiptSaveButton"));
            Assert.Contains("ListView 2 rows\n    0: \"2 - R-2\"", p.Last);
            Assert.Equal(new[] { "ir-2", "ir-3" }, ipm.Data("InvReceipt").Select(r => (string)r["Key"]));
        }
        [Fact]
        public void AFailedReloadKeepsTheShownReceiptsTappable()
        {
            // Two scripted replies for GET InvReceipt: the first is answered with a single receipt
            // R-1, and the second fails. The reload after "back" meets the second.
            using var ipm = new Ipm("data-receipts.json", d => d["Fail"] = new JsonArray(
                Ipm.Fail("GET InvReceipt", 200, """[{"Key":"ir-1","InventoryID":1,"DocumentID":"R-1","AccountingDate":"2024-03-02T00:00:00","VendorID":"AAA","TotalAmount":45,"POID":"","AllowDelete":"Y"}]"""),
                Ipm.Fail("GET InvReceipt")));
            // "menu menu_qtright" leaves the list, and "back" returns and reloads it. "dialog 0"
            // dismisses the error before row 0 is picked.
            var p = new Phone().Prefs(ipm).Run(Run("menu menu_qtright", "back", "dialog 0", "pick invreceiptslistview 0"));
            Assert.Contains("(500) Internal Server Error", After(p, "back"));
            // Even though the reload failed, row 0 still opens R-1's detail from the rows loaded
            // earlier.
            Assert.StartsWith("pick invreceiptslistview 0\n== InvReceiptDetailActivity", p.Last);
            Assert.Contains("[InvReceiptDocIDValue] EditText \"R-1\"", p.Last);
        }

        [Fact]
        public void ACreditFixedAfterAFailedCheckIsSaved()
        {
            using var ipm = new Ipm("data-receipts.json");
            // Item row 1 is saved with a positive quantity before the receipt is toggled to
            // credit. The first receipt save is refused, and the line is then edited to -2 and
            // saved again.
            var p = new Phone().Prefs(ipm).Run(Run(new[] { "menu menu_qtright", "type InvReceiptDocIDValue C-1" })
                .Concat(Pick("InvReceiptVendorLayout", 0)).Concat(Pick("InvReceiptBatchLayout", 0)).Concat(new[] { "tap AddNewWHItemLayout" })
                .Concat(Pick("ir_item_warehouse_section", 0)).Concat(Pick("ir_item_itemid_section", 1))
                .Concat(new[] { "type IRItem_QuantityRecd 2", "tap IR_SaveButton", "check InvReceiptToggleButton", "tap InvReceiptSaveButton", "dialog 0",
                    "pick InvReceiptWHItemView 0", "type IRItem_QuantityRecd -2", "tap IR_SaveButton", "tap InvReceiptSaveButton" }).ToArray());
            // The first receipt save is where the positive credit quantity is caught, so First is
            // used rather than After.
            Assert.Contains("message \"Quantity entered for credits must be a negative value.", p.Screens.First(s => s.StartsWith("tap InvReceiptSaveButton\n")));
            Assert.StartsWith("tap InvReceiptSaveButton\n== InvReceiptList", p.Last);
            Assert.DoesNotContain("message", p.Last);
            var r = ipm.Data("InvReceipt").Single(x => (string)x["DocumentID"] == "C-1");
            // A credit receipt is stored with TransType "CR" and the negative quantity as entered.
            Assert.Equal(("CR", -2.0), ((string)r["TransType"], (double)r["ReceiptDetails"][0]["QuantityEntered"]));
        }

        [Fact]
        public void AnUnreadableSaveReplyIsShownAndTheSaveCanBeRepeated()
        {
            // The first POST InvReceipt is answered with status 200 and a body of plain "saved".
            using var ipm = new Ipm("data-receipts.json", d => d["Fail"] = new JsonArray(Ipm.Fail("POST InvReceipt", 200, "saved")));
            // The first save meets the scripted reply and the second goes through, which shows the
            // save can be repeated.
            var p = new Phone().Prefs(ipm).Run(Run("pick invreceiptslistview 0", "type InvReceiptDocIDValue R-1B", "tap InvReceiptSaveButton", "dialog 0", "tap InvReceiptSaveButton"));
            // Screens[^3] is the first save: it stays on the detail screen, shows an alert, and
            // leaves no progress dialog open.
            Assert.StartsWith("tap InvReceiptSaveButton\n== InvReceiptDetailActivity", p.Screens[^3]);
            Assert.DoesNotContain("ProgressDialog", p.Screens[^3]);
            Assert.Contains("-- AlertDialog", p.Screens[^3]);
            Assert.Contains("0: \"1 - R-1B\"", p.Last);
        }

        [Fact]
        public void OAuthModeShowsAnUnreadableSaveReply()
        {
            // In OAuth mode the first POST is answered with status 200 and an empty JSON object.
            using var ipm = new Ipm("data-receipts.json", d => d["Fail"] = new JsonArray(Ipm.Fail("POST InvReceipt", 200, "{}")));
            var p = new Phone().Prefs(ipm, mingle: true).Run(OAuth(ipm, "pick invreceiptslistview 0", "type InvReceiptDocIDValue R-1B", "tap InvReceiptSaveButton", "dialog 0", "tap InvReceiptSaveButton"));
            Assert.StartsWith("tap InvReceiptSaveButton\n== InvReceiptDetailActivity", p.Screens[^3]);
            Assert.DoesNotContain("ProgressDialog", p.Screens[^3]);
            Assert.Contains("-- AlertDialog", p.Screens[^3]);
            Assert.Contains("0: \"1 - R-1B\"", p.Last);
        }

        [Fact]
        public void ATaxCodesCapHoldsWhenQuantityOrCostChanges()
        {
            // Changes the first tax code's MoreInfo so that a fourth field, 3.00, caps the line's
            // tax, as the 3.00 results below show.
            using var ipm = new Ipm("data-receipts.json", d => d["TaxCodeApi"][0]["MoreInfo"] = "ST|x|6.25|3.00");
            var p = new Phone().Prefs(ipm).Run(Run(new[] { "menu menu_qtright", "type InvReceiptDocIDValue R-9" })
                .Concat(Pick("InvReceiptVendorLayout", 0)).Concat(Pick("InvReceiptBatchLayout", 0)).Concat(new[] { "tap AddNewWHItemLayout" })
                .Concat(Pick("ir_item_warehouse_section", 0)).Concat(Pick("ir_item_itemid_section", 0)).Concat(new[] { "type IRItem_QuantityRecd 4" })
                .Concat(Pick("ir_item_job_section", 0)).Concat(Pick("ir_item_phase_section", 0)).Concat(new[] { "check IR_DropShip" })
                .Concat(Pick("ir_item_expense_code_section", 0)).Concat(Pick("ir_item_taxcode_section", 0))
                .Concat(new[] { "type IRItem_QuantityRecd 5", "type IRItem_UnitCost 20", "tap IR_SaveButton", "tap InvReceiptSaveButton" }).ToArray());
            // Screens[^5] is the screen after the tax code is picked; after it come the quantity
            // 5, the unit cost 20, the line save and the receipt save.
            Assert.Contains("[IRItem_SalesTaxAmt] TextView \"3.00\"", p.Screens[^5]);                          // 4 x 18 x 6.25% = 4.50, capped
            Assert.Contains("[IRItem_SalesTaxAmt] TextView \"3.00\"", After(p, "type IRItem_QuantityRecd 5"));  // 5.63, capped
            Assert.Contains("[IRItem_SalesTaxAmt] TextView \"3.00\"", After(p, "type IRItem_UnitCost 20"));     // 6.25, capped
            var l = ipm.Data("InvReceipt").Single(x => (string)x["DocumentID"] == "R-9")["ReceiptDetails"][0];
            // The cap applies to the stored tax too, while the line total is 5 x 20 = 100.0
            // without tax.
            Assert.Equal((3.0, 100.0), ((double)l["TaxAmtValue"], (double)l["LineTotal"]));
        }

        [Fact]
        public void DayFirstPhoneKeepsPickedDates()
        {
            using var ipm = new Ipm("data-receipts.json");
            // An en-GB phone picks both dates twice and confirms with "dialog Done". With no drop
            // ship, the line takes a reserve-needed date instead.
            var p = new Phone { Locale = "en-GB" }.Prefs(ipm).Run(Run(new[] { "menu menu_qtright", "type InvReceiptDocIDValue R-9" })
                .Concat(Pick("InvReceiptVendorLayout", 0)).Concat(Pick("InvReceiptBatchLayout", 0))
                .Concat(new[] { "tap InvReceiptAccountingDateLayout", "date 2024 3 20", "tap InvReceiptAccountingDateLayout", "dialog Done", "tap AddNewWHItemLayout" })
                .Concat(Pick("ir_item_warehouse_section", 0)).Concat(Pick("ir_item_itemid_section", 0)).Concat(Pick("ir_item_job_section", 0)).Concat(Pick("ir_item_phase_section", 0))
                .Concat(new[] { "tap ir_item_reserveneededdate_section", "date 2024 3 20", "tap ir_item_reserveneededdate_section", "dialog Done",
                    "type IRItem_QuantityRecd 2", "tap IR_SaveButton", "tap InvReceiptSaveButton" }).ToArray());
            // No screen may carry a "!! FATAL" marker under the day-first locale.
            Assert.DoesNotContain(p.Screens, s => s.Contains("!! FATAL"));
            Assert.Contains("[InvReceiptAccountingDateValue] TextView \"03/20/2024\"", p.Screens.First(s => s.StartsWith("dialog Done\n")));
            Assert.Contains("[IR_ItemReserveDate] TextView \"03/20/2024\"", After(p, "type IRItem_QuantityRecd 2"));
            Assert.Contains("3: \"4 - R-9\" \"Wed, Mar 20, 2024", p.Last);
            var r = ipm.Data("InvReceipt").Single(x => (string)x["DocumentID"] == "R-9");
            // Both dates are stored month-first, whatever the phone's locale.
            Assert.Equal(("03/20/2024", "03/20/2024"), ((string)r["AccountingDate"], (string)r["ReceiptDetails"][0]["ReserveNeededDate"]));
        }
    }
}

/*
 * Covers tenant connection profiles, which are typed in or scanned from a JSON text, and the OAuth
 * sign-in, token refresh, session expiry and log off built on them. Profile builds the scanned
 * text with every URL pointing at the Ipm, and Scan wraps it in the commands that add and save a
 * profile. The accounts.json file in the phone's data directory is read to see which tenant's
 * account is kept. Ipm's IonSession data is used to count the requests that carried a session.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace QuickTask.Tests
{
    /// <summary>Tenant connection profiles and OAuth sign-in (ION form of the API).</summary>
    public class TenantSignInTests
    {
        /// <summary>
        /// The client secret follows from the tenant id in lower case, so "ACME" gives
        /// "acme-secret". The issuer and API URLs are both ipm.Url.
        /// </summary>
        static string Profile(Ipm ipm, string ti, string ci) =>
            $"{{\"ti\":\"{ti}\",\"ci\":\"{ci}\",\"cs\":\"{ti.ToLower()}-secret\",\"iu\":\"{ipm.Url}\",\"pu\":\"{ipm.Url}\",\"oa\":\"/oauth/authorize\",\"ot\":\"/oauth/token\",\"or\":\"/oauth/revoke\",\"ru\":\"dorveren.propmgmt.quicktask://oauth\",\"ev\":\"test\"}}";

        /// <summary>
        /// Opens an empty profile form, then starts the scanner. The scanned profile text fills the
        /// form, and the profile is saved.
        /// </summary>
        static string[] Scan(Ipm ipm, string ti, string ci) => new[] { "menu quicktaskAdd", "menu menu_release", "scan " + Profile(ipm, ti, ci), "tap btnsave" };

        /// <summary>
        /// Unlike the receipt tests, there is no trailing newline, so "scan" matches "scan {...}"
        /// whatever text follows it.
        /// </summary>
        static string After(Phone p, string command) => p.Screens.Last(s => s.StartsWith(command));

        /// <summary>
        /// Returns an empty string when the file does not exist yet, so DoesNotContain checks still
        /// work before any sign-in.
        /// </summary>
        static string Accounts(Phone p) => File.Exists(Path.Combine(p.DataDir, "accounts.json")) ? File.ReadAllText(Path.Combine(p.DataDir, "accounts.json")) : "";

        [Fact]
        public void ProfileTypedInIsSavedEditedAndDeleted()
        {
            using var ipm = new Ipm("data-tenants.json");
            // Types in all eleven fields and saves, then edits the environment to prod and saves
            // again. It reopens the profile, goes back, and deletes it from the context menu.
            var p = new Phone().Prefs(ipm, mingle: true).Run("tap settings_button", "menu quicktaskAdd",
                "type txtprofilename Acme Corp", "type txtci acme-app", "type txtcs acme-secret", "type txtiu " + ipm.Url, "type txtpu " + ipm.Url,
                "type txtoa /oauth/authorize", "type txtot /oauth/token", "type txtor /oauth/revoke", "type txtti ACME",
                "type txtru dorveren.propmgmt.quicktask://oauth", "type txtev test", "tap btnsave",
                "pick settingslistview 0", "type txtev prod", "tap btnsave", "pick settingslistview 0", "back", "longpick settingslistview 0", "menu contextmenudelete");
            Assert.Contains("[settingslistview] ListView 0 rows", p.Screens[1]);
            Assert.Contains("[ab_title_layout_onetitle] TextView \"Add Profile\"", p.Screens[2]);
            // Screens[14] is the first save, after eleven typed fields at Screens[3] to [13]. The
            // list row shows the tenant id, not the profile name.
            Assert.Contains("ListView 1 rows\n    0: \"ACME\"", p.Screens[14]);
            Assert.Contains("[ab_title_layout_onetitle] TextView \"Edit Profile\"", p.Screens[15]);
            Assert.Contains("[txtprofilename] EditText \"Acme Corp\"", p.Screens[15]);
            Assert.Contains("[txtev] EditText \"prod\"", p.Screens[18]);
            // Screens[18] is the reopened profile: the edited value and the untouched fields are
            // kept.
            Assert.Contains("[txtiu] EditText \"" + ipm.Url + "\"", p.Screens[18]);
            Assert.Contains("-- menu\n  [contextmenudelete] \"Delete\"", p.Screens[20]);
            Assert.Contains("[settingslistview] ListView 0 rows", p.Last);
            // The profiles live in an IPM_QT.db3 file inside the phone's data directory.
            Assert.True(File.Exists(Path.Combine(p.DataDir, "IPM_QT.db3")));
        }

        [Fact]
        public void MissingFieldIsRefusedAndScanFillsTheForm()
        {
            using var ipm = new Ipm("data-tenants.json");
            var p = new Phone().Prefs(ipm, mingle: true).Run(new[] { "tap settings_button", "menu quicktaskAdd", "type txtprofilename Acme", "type txtci acme-app",
                "tap btnsave", "dialog Ok", "back" }.Concat(Scan(ipm, "ACME", "acme-app")).ToArray());
            // Screens[5] is the save with only name and client id filled in, and the secret is the
            // first missing field reported.
            Assert.Contains("message \"Client Secret is required. Please specify a valid value.\"", p.Screens[5]);
            Assert.Contains("[settingslistview] ListView 0 rows", p.Screens[7]);
            var scanned = After(p, "scan");
            Assert.Contains("[txtprofilename] EditText \"ACME\"", scanned);
            Assert.Contains("[txtcs] EditText \"acme-secret\"", scanned);
            Assert.Contains("[txtru] EditText \"dorveren.propmgmt.quicktask://oauth\"", scanned);
            Assert.Contains("ListView 1 rows\n    0: \"ACME\"", p.Last);
        }

        [Fact]
        public void OneProfileSignsInWithTheTenantsUserAndLogOffForgetsTheAccount()
        {
            using var ipm = new Ipm("data-tenants.json");
            var p = new Phone().Prefs(ipm, mingle: true);
            // With exactly one profile, the sign-in button skips the tenant picker and goes
            // straight to the home screen.
            p.Run(new[] { "tap settings_button" }.Concat(Scan(ipm, "ACME", "acme-app")).Concat(new[] { "back", "tap mingleauthenticate_button" }).ToArray());
            Assert.StartsWith("tap mingleauthenticate_button\n== MainActivity", p.Last);
            Assert.Contains("[ModuleManager]", p.Last);
            Assert.Contains("[ModuleCounter]", p.Last);
            Assert.DoesNotContain("[ModuleApprover]", p.Last);
            Assert.DoesNotContain("[ModuleReceiver]", p.Last);
            Assert.Contains("\"Service\": \"ACME\"", Accounts(p));
            Assert.Equal("clerk", (string)ipm.Data("Device").Single()["UserName"]);
            var session = ipm.Data("IonSession").Single();
            Assert.Equal("clerk", (string)session["UserName"]);
            Assert.Equal(10, (int)session["Requests"]);   // /Version, 8 role checks and PUT /Device carried X-IPM-SessionId
            // This second Run starts its own screen list on the same phone, so its indices count
            // from a fresh initial screen while the saved profile stays in place.
            p.Run("tap mingleauthenticate_button", "menu", "menu mm_count", "back", "menu mm_logoff");
            Assert.Contains("[mm_manage]", p.Screens[2]);   // the options menu follows the roles that arrived after it was built
            Assert.DoesNotContain("[mm_approve]", p.Screens[2]);
            Assert.StartsWith("menu mm_count\n== WarehouseList", p.Screens[3]);
            Assert.StartsWith("menu mm_logoff\n== Login", p.Last);
            // Log off removes the tenant's account from accounts.json.
            Assert.DoesNotContain("ACME", Accounts(p));
        }

        [Fact]
        public void WithoutProfilesLoginSaysSoAndWithTwoItAsksForTheTenant()
        {
            using var ipm = new Ipm("data-tenants.json");
            // The first sign-in has no profile and is refused. Two scans then add ACME and BETA,
            // and row 1 of the picker signs in to BETA.
            var p = new Phone().Prefs(ipm, mingle: true).Run(new[] { "tap mingleauthenticate_button", "dialog Ok", "tap settings_button" }
                .Concat(Scan(ipm, "ACME", "acme-app")).Concat(Scan(ipm, "BETA", "beta-app"))
                .Concat(new[] { "back", "tap mingleauthenticate_button", "pick settingslistview 1", "wait 2", "tap ModuleManager", "back", "back" }).ToArray());
            Assert.Contains("message \"No tenant connection profiles found. Use 'Configure...' to add a profile or to scan connection details from QR code.\"", p.Screens[1]);
            var picker = After(p, "tap mingleauthenticate_button");
            // With two profiles, the sign-in button opens the profile list as a picker, without
            // the add menu.
            Assert.StartsWith("tap mingleauthenticate_button\n== SettingsList", picker);
            Assert.Contains("0: \"ACME\"\n    1: \"BETA\"", picker);
            Assert.DoesNotContain("[quicktaskAdd]", picker);
            var home = After(p, "pick settingslistview 1");
            Assert.Contains("[ModuleApprover]", home);
            Assert.Contains("[ModuleReceiver]", home);
            Assert.Contains("\"Service\": \"BETA\"", Accounts(p));
            Assert.Equal("manager", (string)ipm.Data("Device").Single()["UserName"]);
            // BETA's token lives one second: the role check refreshes it and is answered.
            Assert.StartsWith("tap ModuleManager\n== ManageTasks", After(p, "tap ModuleManager"));
            // The first try's message is not shown again after the sign-in that followed.
            Assert.StartsWith("back\n== Login", p.Last);
            Assert.DoesNotContain("-- AlertDialog", p.Last);
        }

        [Fact]
        public void RequestsRetriedWithARefreshedTokenKeepTheSession()
        {
            using var ipm = new Ipm("data-tenants.json");
            var p = new Phone().Prefs(ipm, mingle: true).Run(new[] { "tap settings_button" }.Concat(Scan(ipm, "BETA", "beta-app"))
                .Concat(new[] { "back", "tap mingleauthenticate_button", "wait 2", "token", "wait 2", "tap ModuleManager" }).ToArray());
            Assert.StartsWith("tap ModuleManager\n== ManageTasks", p.Last);
            Assert.Equal(2, ipm.Data("Device").Count);
            // BETA's token lives one second, so PUT /Device and the role check are sent again with a new token:
            // sign-in's 10 requests, PUT /Device, the role check and the task list all carried X-IPM-SessionId.
            Assert.Equal(13, (int)ipm.Data("IonSession").Single()["Requests"]);
        }

        [Fact]
        public void LinkWithNoSignInPendingLeavesTheLoginAsItIs()
        {
            // A redirect link that arrives with no sign-in pending leaves the Login screen
            // unchanged and without an error marker.
            var p = new Phone().Run("view dorveren.propmgmt.quicktask://oauth?code=abc&state=xyz");
            Assert.StartsWith("view dorveren.propmgmt.quicktask://oauth?code=abc&state=xyz\n== Login", p.Last);
            Assert.DoesNotContain("!!", p.Last);
        }

        [Fact]
        public void ScanOfTextThatIsNoProfileSaysSoAndKeepsTheForm()
        {
            using var ipm = new Ipm("data-tenants.json");
            // A valid scan fills the form first. A second scan of plain text is refused, and
            // "dialog Ok" returns to the still-filled form.
            var p = new Phone().Prefs(ipm, mingle: true).Run("tap settings_button", "menu quicktaskAdd", "menu menu_release", "scan " + Profile(ipm, "ACME", "acme-app"),
                "menu menu_release", "scan hello", "dialog Ok", "tap btnsave");
            Assert.Contains("message \"The QR code does not hold a tenant connection profile.", After(p, "scan hello"));
            Assert.Contains("[txtci] EditText \"acme-app\"", After(p, "dialog Ok"));
            Assert.Contains("ListView 1 rows\n    0: \"ACME\"", p.Last);
        }

        [Fact]
        public void RoleCheckAnsweredUnauthorizedLeadsBackToLogin()
        {
            using var ipm = new Ipm("data-tenants.json");
            // "wait 3" lets the session pass its idle limit before the tile is tapped, and the two
            // "dialog Ok" commands dismiss the error and what follows it.
            var p = new Phone().Prefs(ipm, mingle: true).Run(new[] { "tap settings_button" }.Concat(Scan(ipm, "ACME", "acme-app"))
                .Concat(new[] { "back", "tap mingleauthenticate_button", "wait 3", "tap ModuleManager", "dialog Ok", "dialog Ok" }).ToArray());
            Assert.Contains("[ModuleManager]", After(p, "wait 3"));
            // ACME's session ends after 2 idle seconds, so the server answers 401.
            Assert.Contains("message \"Invalid session\"", After(p, "tap ModuleManager"));
            // After the session error, the app is back at Login with no dialog left open.
            Assert.StartsWith("dialog Ok\n== Login", p.Last);
            Assert.DoesNotContain("-- AlertDialog", p.Last);
        }
    }
}

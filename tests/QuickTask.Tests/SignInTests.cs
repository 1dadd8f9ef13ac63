/*
 * Covers the app's start screen, preferences typed through the settings screen, password sign-in
 * against an Ipm with its default data, the tiles and home-menu entries each user is granted,
 * device registration and log off. Each test runs a command script on a Phone and inspects the
 * screens it records, which start with an initial screen at index 0.
 */
using System.Linq;
using Xunit;

namespace QuickTask.Tests
{
    /// <summary>Start, preferences, direct sign-in, home menu and log off.</summary>
    public class SignInTests
    {
        /// <summary>
        /// With no preferences set, the first screen is the sign-in form with no "!!" marker.
        /// </summary>
        [Fact]
        public void StartShowsTheSignInForm()
        {
            var p = new Phone().Run();
            Assert.StartsWith("== Login", p.Screens[0]);
            Assert.Contains("[authenticate_button] Button \"Sign In\"", p.Screens[0]);
            Assert.DoesNotContain("!!", p.Screens[0]);
        }

        [Fact]
        public void PreferencesAreKeptAndFillTheSignInForm()
        {
            // Screens[3] is after the URL is typed and Screens[5] after the password. "back"
            // returns to the sign-in form, now filled in.
            var p = new Phone().Run("longtap applicationoptions", "menu ss_settings",
                "type PREF_AMSIAPIURL http://127.0.0.1:1", "type PREF_USERNAME clerk", "type PREF_PASSWORD secret", "back");
            Assert.Contains("[PREF_AMSIAPIURL] EditTextPreference \"API URL\" summary \"http://127.0.0.1:1\"", p.Screens[3]);
            // The password summary is masked, one bullet per character of "secret".
            Assert.Contains("[PREF_PASSWORD] EditTextPreference \"Password\" summary \"••••••\"", p.Screens[5]);
            Assert.Contains("[usernametext] EditText \"clerk\"", p.Last);
            Assert.Contains("[passwordtext] EditText \"••••••\"", p.Last);
        }

        [Fact]
        public void WrongPasswordShowsTheServersMessage()
        {
            using var ipm = new Ipm();
            // A wrong password keeps the Login screen with an alert, and no Device record is
            // written.
            var p = new Phone().Prefs(ipm, password: "wrong").Run("tap authenticate_button");
            Assert.StartsWith("tap authenticate_button\n== Login", p.Last);
            Assert.Contains("-- AlertDialog", p.Last);
            Assert.Empty(ipm.Data("Device"));
        }

        [Fact]
        public void SignInShowsTheGrantedTilesAndRegistersTheDevice()
        {
            using var ipm = new Ipm();
            var manager = new Phone().Prefs(ipm).Run("tap authenticate_button");
            // Two phones sign in against the same Ipm, so both devices end up in its data in
            // sign-in order.
            var clerk = new Phone().Prefs(ipm, "clerk", "pass2").Run("tap authenticate_button");
            foreach (var tile in new[] { "Approver", "Inquirer", "Inspector", "Manager", "Prospector", "Counter", "Receiver" })
                Assert.Contains("[Module" + tile + "]", manager.Last);
            Assert.Contains("[ModuleManager]", clerk.Last);
            Assert.Contains("[ModuleCounter]", clerk.Last);
            Assert.DoesNotContain("[ModuleApprover]", clerk.Last);
            Assert.DoesNotContain("[ModuleReceiver]", clerk.Last);
            Assert.Equal(new[] { "manager", "clerk" }, ipm.Data("Device").Select(d => (string)d["UserName"]));
            Assert.StartsWith("fcm-", (string)ipm.Data("Device")[0]["DeviceToken"]);
        }

        [Fact]
        public void HomeMenuListsTheModulesAndLogOffEndsTheSession()
        {
            using var ipm = new Ipm();
            // Screens[2] is the open home menu and Screens[3] the preferences screen; after
            // "back", log off returns to Login.
            var p = new Phone().Prefs(ipm, "clerk", "pass2").Run("tap authenticate_button", "menu", "menu mm_preferences", "back", "menu mm_logoff");
            Assert.Contains("[mm_manage] \"Manage\"", p.Screens[2]);
            Assert.DoesNotContain("[mm_approve]", p.Screens[2]);
            Assert.StartsWith("menu mm_preferences\n== UserPreferences", p.Screens[3]);
            Assert.Contains("[PREF_USEMINGLE] SwitchPreference \"Use Mingle Sign-In\" unchecked disabled", p.Screens[3]);
            Assert.StartsWith("menu mm_logoff\n== Login", p.Last);
        }

        [Fact]
        public void HomeMenuRoleCheckThatFailsShowsTheError()
        {
            // data-signin.json answers the 8 role checks of sign-in, then fails the next one (the menu's)
            using var ipm = new Ipm("data-signin.json");
            // The first "dialog Ok" dismisses the role-check error, and the second brings the home
            // screen back with no dialog left.
            var p = new Phone().Prefs(ipm).Run("tap authenticate_button", "menu mm_manage", "dialog Ok", "dialog Ok");
            Assert.DoesNotContain("!!", string.Join("\n", p.Screens));
            Assert.Contains("message \"The remote server returned an error: (500) Internal Server Error.", p.Screens[2]);
            Assert.StartsWith("dialog Ok\n== MainActivity", p.Last);
            Assert.DoesNotContain("-- AlertDialog", p.Last);
        }
    }
}

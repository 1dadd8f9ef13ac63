/*
 * Runs the Device without a server to show pushes as notifications and open one, and with a server
 * to check that a refreshed token is registered again.
 */
using System.Linq;
using Xunit;

namespace QuickTask.Tests
{
    /// <summary>Push notifications: a message, opening it, a message without a body, a refreshed token.</summary>
    public class PushTests
    {
        [Fact]
        public void MessageShowsANotificationThatOpensTheApp()
        {
            // A push given only notification=Plain is titled with the app's name. Opening
            // notification 0 lands on Login and clears the list.
            var p = new Phone().Run("back", "push title=Hello body=World id=7", "push notification=Plain", "open 0");
            Assert.Contains("-- notification 0: \"Hello\" \"World\"", p.Screens[2]);   // shown while the app is closed
            Assert.Contains("-- notification 1: \"Dorveren Property Management - QuickTask\" \"Plain\"", p.Screens[3]);
            Assert.StartsWith("open 0\n== Login", p.Last);
            Assert.DoesNotContain("-- notification", p.Last);
        }

        [Fact]
        public void MessageWithoutBodyShowsItsTitle()
        {
            var p = new Phone().Run("push id=8 title=Hello");
            Assert.DoesNotContain("!!", p.Last);
            Assert.Contains("-- notification 0: \"Hello\" \"\"", p.Last);
        }

        [Fact]
        public void RefreshedTokenReachesTheServer()
        {
            using var ipm = new Ipm();
            // Signing in registers a token and the token command refreshes it, so the server ends
            // with two differing tokens.
            new Phone().Prefs(ipm).Run("tap authenticate_button", "token");
            var tokens = ipm.Data("Device").Select(d => (string)d["DeviceToken"]).ToList();
            Assert.Equal(2, tokens.Count);
            Assert.NotEqual(tokens[0], tokens[1]);
        }
    }
}

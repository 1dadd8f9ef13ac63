using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using Xamarin.Auth;


namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
    /// <summary>
    /// Holds the authenticator across activities so the redirect interceptor can hand the result
    /// back to it.
    /// </summary>
    public class AuthenticationState
    {
        public static OAuth2Authenticator Authenticator;
    }
    /// <summary>
    /// Catches the identity service's redirect to the app's own URL scheme; NoHistory keeps it off
    /// the back stack.
    /// </summary>
    [Activity(Name = "dorveren.propmgmt.QuickTask.UrlSchemeInterceptor",
    Label = "UrlSchemeInterceptor", LaunchMode = Android.Content.PM.LaunchMode.SingleTop, NoHistory = true), IntentFilter(
    new[] { Intent.ActionView },
    Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
    DataSchemes = new[] { "dorveren.propmgmt.quicktask" })]
    public class UrlSchemeInterceptor : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var uri_android = new Uri(Intent.Data.ToString());

            // Load redirectUrl page
            WebAuthenticator.ClearCookies();
            // With no login pending (none started, or the process was restarted since), there is
            // no authenticator and the redirect is dropped.
            AuthenticationState.Authenticator?.OnPageLoading(uri_android);

            Finish();
        }
    }
}

// Stand-in for Xamarin.Auth's login presenters, written from QuickTask's calls. Instead of showing a
// browser, Login makes the authorize request the browser would make (following web redirects itself,
// with the sign-in cookies) and hands the redirect to the app's own URL to the OS as the browser
// would: an ACTION_VIEW Intent, which the Android stand-in routes by intent filter to the app.
using System;
using System.Net.Http;
using Android.App;
using Android.Content;
using Android.OS;

namespace Xamarin.Auth.Presenters
{
    public class OAuthLoginPresenter
    {
        // Set by AuthenticationConfiguration.Init, as upstream's platform presenter is.
        internal static Action<Authenticator> PlatformLogin;

        public void Login(Authenticator authenticator)
        {
            if (PlatformLogin == null) throw new InvalidOperationException("AuthenticationConfiguration.Init must be called before Login.");
            PlatformLogin(authenticator);
        }

        internal static async void BrowserLogin(Authenticator authenticator)
        {
            var web = (WebAuthenticator)authenticator;
            try
            {
                if (web.ClearCookiesBeforeLogin) WebAuthenticator.ClearCookies();
                using var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = WebAuthenticator.Cookies });
                var url = web.InitialUrl;
                for (int hops = 0; hops < 10; hops++)
                {
                    using var response = await http.GetAsync(url);
                    var location = response.Headers.Location;
                    if ((int)response.StatusCode is < 300 or >= 400 || location == null)
                    {
                        var text = await response.Content.ReadAsStringAsync();
                        web.OnError($"The sign-in page answered {(int)response.StatusCode} {response.ReasonPhrase}"
                            + (text.Length > 0 ? ": " + (text.Length > 300 ? text[..300] : text) : ""));
                        return;
                    }
                    url = location.IsAbsoluteUri ? location : new Uri(url, location);
                    bool isWebPage = url.Scheme == Uri.UriSchemeHttp || url.Scheme == Uri.UriSchemeHttps;
                    if (isWebPage && !url.AbsoluteUri.StartsWith(web.RedirectUrl.AbsoluteUri, StringComparison.Ordinal)) continue;
                    Application.Context.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(url.OriginalString)));
                    return;
                }
                web.OnError("The sign-in page redirected too many times.");
            }
            catch (Exception ex) { web.OnError(ex); }
        }
    }
}

namespace Xamarin.Auth.Presenters.XamarinAndroid
{
    public static class AuthenticationConfiguration
    {
        public static void Init(Activity activity, Bundle bundle) => OAuthLoginPresenter.PlatformLogin = OAuthLoginPresenter.BrowserLogin;
    }
}

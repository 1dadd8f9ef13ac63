// Stand-in for Xamarin.Auth's authenticators, written from QuickTask's calls. There is no browser
// page: OAuthLoginPresenter (Presenters.cs) makes the authorize request and hands the redirect to
// the OS; the app's UrlSchemeInterceptor passes it to OnPageLoading, which redeems the code at the
// token endpoint and raises Completed with a signed-in Account (or Error). HTTP is awaited without
// ConfigureAwait(false), so the events are raised on the caller's SynchronizationContext.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;

namespace Xamarin.Auth
{
    public delegate Task<string> GetUsernameAsyncFunc(IDictionary<string, string> accountProperties);

    public class AuthException : Exception { public AuthException(string message) : base(message) { } }

    public class AuthenticatorCompletedEventArgs : EventArgs
    {
        public AuthenticatorCompletedEventArgs(Account account) { Account = account; }
        public bool IsAuthenticated => Account != null;
        public Account Account { get; }
    }

    public class AuthenticatorErrorEventArgs : EventArgs
    {
        public AuthenticatorErrorEventArgs(string message) { Message = message; }
        public AuthenticatorErrorEventArgs(Exception exception) : this(exception.GetBaseException().Message) { Exception = exception; }
        public string Message { get; }
        public Exception Exception { get; }
    }

    public abstract class Authenticator
    {
        public event EventHandler<AuthenticatorCompletedEventArgs> Completed;
        public event EventHandler<AuthenticatorErrorEventArgs> Error;
        bool hasCompleted;

        internal void OnSucceeded(Account account)
        {
            if (hasCompleted) return;
            hasCompleted = true;
            Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(account));
        }
        internal void OnError(string message) => Error?.Invoke(this, new AuthenticatorErrorEventArgs(message));
        internal void OnError(Exception exception) => Error?.Invoke(this, new AuthenticatorErrorEventArgs(exception));
    }

    public abstract class WebAuthenticator : Authenticator
    {
        // The sign-in "browser"'s cookies: used by the presenter's authorize request.
        internal static CookieContainer Cookies = new();
        /// <summary>
        /// This stub only swaps in an empty CookieContainer, which the presenter picks up the next
        /// time it builds its handler for the authorize request. Xamarin.Auth's ClearCookies clears
        /// the platform web view's cookies instead.
        /// </summary>
        public static void ClearCookies() => Cookies = new CookieContainer();

        public bool ClearCookiesBeforeLogin { get; set; }
        internal abstract Uri InitialUrl { get; }
        internal abstract Uri RedirectUrl { get; }
        public virtual void OnPageLoading(Uri url) { }
    }

    public class OAuth2Authenticator : WebAuthenticator
    {
        static readonly HttpClient http = new(new HttpClientHandler { UseCookies = false });
        readonly string clientId, clientSecret, scope, requestState = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
        readonly Uri authorizeUrl, redirectUrl, accessTokenUrl;
        readonly GetUsernameAsyncFunc getUsernameAsync;
        bool reportedForgery;

        // isUsingNativeUI chose the browser kind upstream; there is only one way here.
        public OAuth2Authenticator(string clientId, string clientSecret, string scope, Uri authorizeUrl, Uri redirectUrl,
            Uri accessTokenUrl, GetUsernameAsyncFunc getUsernameAsync = null, bool isUsingNativeUI = false)
        {
            if (string.IsNullOrEmpty(clientId)) throw new ArgumentException("clientId must be provided", nameof(clientId));
            this.clientId = clientId;
            this.clientSecret = clientSecret;
            this.scope = scope ?? "";
            this.authorizeUrl = authorizeUrl ?? throw new ArgumentNullException(nameof(authorizeUrl));
            this.redirectUrl = redirectUrl ?? throw new ArgumentNullException(nameof(redirectUrl));
            this.accessTokenUrl = accessTokenUrl ?? throw new ArgumentNullException(nameof(accessTokenUrl));
            this.getUsernameAsync = getUsernameAsync;
        }

        internal override Uri RedirectUrl => redirectUrl;
        internal override Uri InitialUrl => new(authorizeUrl.AbsoluteUri + (authorizeUrl.Query.Length > 0 ? "&" : "?")
            + "client_id=" + Uri.EscapeDataString(clientId) + "&redirect_uri=" + Uri.EscapeDataString(redirectUrl.AbsoluteUri)
            + "&response_type=code&scope=" + Uri.EscapeDataString(scope) + "&state=" + Uri.EscapeDataString(requestState));

        public override void OnPageLoading(Uri url) => _ = OnRedirectAsync(url);

        async Task OnRedirectAsync(Uri url)
        {
            if (!url.AbsoluteUri.StartsWith(redirectUrl.AbsoluteUri, StringComparison.Ordinal)) return;
            var all = FormDecode(url.Query);
            foreach (var kv in FormDecode(url.Fragment)) all[kv.Key] = kv.Value;
            if (all.TryGetValue("error", out var error))
            {
                OnError(all.TryGetValue("error_description", out var description) ? description : error);
                return;
            }
            if (all.TryGetValue("state", out var state) && state != requestState)
            {
                if (!reportedForgery) { reportedForgery = true; OnError("Invalid state from server. Possible forgery!"); }
                return;
            }
            if (!all.TryGetValue("code", out var code))
            {
                OnError("Expected code in response, but did not receive one.");
                return;
            }
            try
            {
                var properties = await RequestAccessTokenAsync(new Dictionary<string, string>
                {
                    ["grant_type"] = "authorization_code", ["code"] = code, ["redirect_uri"] = redirectUrl.AbsoluteUri, ["client_id"] = clientId,
                });
                var username = getUsernameAsync != null ? await getUsernameAsync(properties) : "";
                OnSucceeded(new Account(username, properties));
            }
            catch (Exception ex) { OnError(ex); }
        }

        public Task<IDictionary<string, string>> RequestRefreshTokenAsync(string refreshToken) => RequestAccessTokenAsync(
            new Dictionary<string, string> { ["grant_type"] = "refresh_token", ["refresh_token"] = refreshToken, ["client_id"] = clientId });

        async Task<IDictionary<string, string>> RequestAccessTokenAsync(Dictionary<string, string> values)
        {
            if (!string.IsNullOrEmpty(clientSecret)) values["client_secret"] = clientSecret;
            using var response = await http.PostAsync(accessTokenUrl, new FormUrlEncodedContent(values));
            var text = await response.Content.ReadAsStringAsync();
            var data = text.Contains('{') ? JsonDecode(text) : FormDecode(text);
            if (data.TryGetValue("error", out var error))
                throw new AuthException("Error authenticating: " + (data.TryGetValue("error_description", out var d) ? d : error));
            if (!response.IsSuccessStatusCode)
                throw new AuthException($"Access token request failed: {(int)response.StatusCode} {response.ReasonPhrase}");
            if (!data.ContainsKey("access_token"))
                throw new AuthException("Expected access_token in access token response, but did not receive one.");
            return data;
        }

        static Dictionary<string, string> JsonDecode(string text)
        {
            using var doc = JsonDocument.Parse(text);
            return doc.RootElement.EnumerateObject().Where(p => p.Value.ValueKind != JsonValueKind.Null)
                .ToDictionary(p => p.Name, p => p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : p.Value.GetRawText());
        }

        static Dictionary<string, string> FormDecode(string text)
        {
            var values = new Dictionary<string, string>();
            foreach (var part in text.TrimStart('?', '#').Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = part.IndexOf('=');
                values[Uri.UnescapeDataString(eq < 0 ? part : part[..eq])] = eq < 0 ? "" : Uri.UnescapeDataString(part[(eq + 1)..]);
            }
            return values;
        }
    }
}

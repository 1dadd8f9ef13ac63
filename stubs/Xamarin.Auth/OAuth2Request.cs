// Stand-in for Xamarin.Auth's OAuth2Request and Response, written from QuickTask's calls: real HTTP
// through HttpClient, carrying "Authorization: Bearer <access_token>" from the account. SetBody and
// SetCustomHeaders are members of this stand-in that the app calls. Any HTTP status comes back as a
// Response (only a failed connection throws).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace Xamarin.Auth
{
    public class OAuth2Request
    {
        static readonly HttpClient http = new(new HttpClientHandler { UseCookies = false });
        string body, contentType;
        Dictionary<string, string> customHeaders;

        public OAuth2Request(string method, Uri url, IDictionary<string, string> parameters, Account account)
        {
            Method = method;
            Url = url;
            Parameters = parameters == null ? new Dictionary<string, string>() : new Dictionary<string, string>(parameters);
            Account = account;
        }

        public string Method { get; }
        public Uri Url { get; }
        public IDictionary<string, string> Parameters { get; }
        public Account Account { get; set; }

        public void SetBody(string body, string contentType) { this.body = body ?? ""; this.contentType = contentType; }
        public void SetCustomHeaders(Dictionary<string, string> headers) => customHeaders = headers;

        public async Task<Response> GetResponseAsync()
        {
            var url = Url;
            HttpContent content = null;
            bool isGet = string.Equals(Method, "GET", StringComparison.OrdinalIgnoreCase);
            if (isGet && Parameters.Count > 0)
                url = new Uri(Url.AbsoluteUri + (Url.Query.Length > 0 ? "&" : "?")
                    + string.Join("&", Parameters.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? ""))));
            else if (Parameters.Count > 0)
                content = new FormUrlEncodedContent(Parameters);
            if (body != null)
                content = new StringContent(body, Encoding.UTF8, contentType ?? "text/plain");

            using var request = new HttpRequestMessage(new HttpMethod(Method), url) { Content = content };
            if (Account != null && Account.Properties.TryGetValue("access_token", out var token))
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            if (customHeaders != null)
                foreach (var h in customHeaders) request.Headers.TryAddWithoutValidation(h.Key, h.Value);

            using var response = await http.SendAsync(request);
            return new Response(response, await response.Content.ReadAsStringAsync());
        }
    }

    public class Response
    {
        readonly string text;

        internal Response(HttpResponseMessage response, string text)
        {
            this.text = text;
            StatusCode = response.StatusCode;
            foreach (var h in response.Headers.Concat(response.Content.Headers))
                Headers[h.Key] = string.Join(", ", h.Value);
        }

        public HttpStatusCode StatusCode { get; }
        public IDictionary<string, string> Headers { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public string GetResponseText() => text;
    }
}

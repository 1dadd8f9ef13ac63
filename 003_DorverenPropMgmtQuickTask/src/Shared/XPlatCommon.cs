/*
 * Sends requests to the current tenant's API and shapes their results, using static tenant state
 * that every call reads, so the profile, tenant ID and session ID must be set before any request.
 * The authorized GET and POST helpers load the Xamarin.Auth account stored under the tenant ID and
 * send an OAuth2Request to a URL built from the profile, with the session header added. If the
 * reply carries an invalid_token challenge, they refresh the token through RefreshAuthToken and
 * UpdateAccount, save the account and retry once. Status codes become result strings, response
 * text or exceptions. Cookie-based HttpWebRequest builders, URL, month-end and error-message
 * helpers complete the class.
 */
using Dorveren.PropMgmt.QuickTask.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Auth;
using System.Net;
using System.IO;
using System.Threading.Tasks;


namespace Dorveren.PropMgmt.QuickTask.Shared
{
    public class XPlatCommon
    {
        /// <summary>
        /// Read by RefreshAuthToken, PeldevioURL_IONAPI and RevokeRefreshTokenURL; while it is
        /// null, the first two throw NullReferenceException when they dereference it.
        /// </summary>
        public static ProfileSetting CurrentTenantProfileSetting;
        /// <summary>
        /// Used as the service key in the account store, so each tenant keeps its own stored
        /// account.
        /// </summary>
        public static string CurrentTenantID = "";
        /// <summary>
        /// An empty value means GetCustomHeaders returns null and no X-IPM-SessionId header is
        /// sent.
        /// </summary>
        public static string X_IPM_SessionId = "";
        public enum HttpContentTypes
        {
            JSON = 1,
            XML = 2
        }

        /// <summary>
        /// Values outside the enum fall to the default case and are sent as JSON.
        /// </summary>
        private static string GetContentTypeString(HttpContentTypes type)
        {
            switch (type)
            {
                case HttpContentTypes.JSON:
                    return "application/json";
                case HttpContentTypes.XML:
                    return "application/xml";
                default:
                    return "application/json";
            }

        }


        /// <summary>
        /// Returns the first account stored for the current tenant, or null; a null result makes
        /// the authorized GET and POST return an empty string without sending anything.
        /// </summary>
        private static Account GetAccount()
        {
            return AccountStore.Create()
                .FindAccountsForService(XPlatCommon.CurrentTenantID).FirstOrDefault();
        }

        /// <summary>
        /// Deletes any account already stored for the tenant before saving, which keeps exactly one
        /// stored account per tenant service.
        /// </summary>
        private static void SaveAccount(Account newAccount)
        {
            AccountStore store = AccountStore.Create();

            Xamarin.Auth.Account existingAccount = store.FindAccountsForService(XPlatCommon.CurrentTenantID).FirstOrDefault();

            if (existingAccount != null)
            {
                store.Delete(existingAccount, XPlatCommon.CurrentTenantID);

            }

            store.Save(newAccount, XPlatCommon.CurrentTenantID);
        }

        /// <summary>
        /// Returns the response body for OK or Created, "unauthorized" or "badrequest" for those
        /// codes, and an empty string for other codes or when no account is stored. It throws a
        /// WebException carrying the body for server errors and unavailable service;
        /// GetCustomWebResponseExceptionNew can pull the "Message" out of that text. sMethod lets
        /// the same path send other verbs such as PUT.
        /// </summary>
        public static async Task<string> PostAuthorizedData(string querystringwithparams, XPlatCommon.HttpContentTypes contenttype, String RawBody,string sMethod="POST")
        {
            String userJson = "";
            var account = GetAccount();

            if (account != null)
            {

                // The query string is appended directly to the API base, which has no trailing
                // slash, so callers supply the leading "/".
                Xamarin.Auth.OAuth2Request request = new Xamarin.Auth.OAuth2Request(sMethod, new Uri(PeldevioURL_IONAPI("") + querystringwithparams), new Dictionary<string, string>(), account);
                
                // A body is attached only when RawBody is non-null and non-empty.
                if ((RawBody ?? "") != "")
                    request.SetBody(RawBody, XPlatCommon.GetContentTypeString(contenttype));

                // Headers are built once and reused for the retry, so a session ID changed in
                // between is not picked up.
                Dictionary<string, string> sHeaders = GetCustomHeaders();
                if (sHeaders != null)
                    request.SetCustomHeaders(sHeaders);

                var response = await request.GetResponseAsync();

                if (response != null)
                {


                    // Only a challenge containing invalid_token triggers a refresh; any other
                    // challenge, or none, goes straight to the status mapping below.
                    if (response.Headers.ContainsKey("WWW-Authenticate"))
                    {
                        if (response.Headers["WWW-Authenticate"].Contains("invalid_token"))
                        {
                            //get the token and update with latest info and do the request again
                            account = XPlatCommon.UpdateAccount(await XPlatCommon.RefreshAuthToken(account), account);

                            //retrying with refreshed token
                            Xamarin.Auth.OAuth2Request request2 = new Xamarin.Auth.OAuth2Request(sMethod, new Uri(PeldevioURL_IONAPI("") + querystringwithparams), new Dictionary<string, string>(), account);
                            request2.SetBody(RawBody, XPlatCommon.GetContentTypeString(contenttype));
                            if (sHeaders != null)
                                request2.SetCustomHeaders(sHeaders);
                            var response2 = await request2.GetResponseAsync();

                            //after refreshing the access token, retrying one more time for the service for which we had to refresh the token
                            if (response2 != null)
                            {
                                
                                #region  check the status codes
                                // The HttpStatusCode name is upper-cased for matching, for example
                                // ServiceUnavailable becomes "SERVICEUNAVAILABLE". The retried
                                // response is final and is never refreshed a second time.
                                var CurrentStatusCode = response2.StatusCode.ToString().ToUpper();
                                switch (CurrentStatusCode)
                                {
                                    case "UNAUTHORIZED":
                                        return "unauthorized";
                                    case "BADREQUEST":
                                        return "badrequest";
                                    case "INTERNALSERVERERROR":
                                        throw new WebException(response2.GetResponseText());
                                    case"SERVICEUNAVAILABLE":
                                        throw new WebException(response2.GetResponseText());
                                    case "OK":
                                    case "CREATED" :
                                        userJson = response2.GetResponseText(); // We fetched the response body 
                                        break;
                                }
                                #endregion


                            }
                        }
                        else
                        {
                            #region check the status codes
                            var CurrentStatusCode = response.StatusCode.ToString().ToUpper();
                            switch (CurrentStatusCode)
                            {
                                case "UNAUTHORIZED":
                                    return "unauthorized";
                                case "BADREQUEST":
                                    return "badrequest";
                                case "INTERNALSERVERERROR":
                                    throw new WebException(response.GetResponseText());
                                case "SERVICEUNAVAILABLE":
                                    throw new WebException(response.GetResponseText());
                                case "OK":
                                case "CREATED" :
                                    userJson = response.GetResponseText(); // We fetched the response body ; 
                                    break;
                            }
                            #endregion

                        }
                    }
                    else
                    {
                        #region check the status codes
                        // With no challenge header, the first response is mapped directly; codes
                        // not listed leave userJson empty.
                        var CurrentStatusCode = response.StatusCode.ToString().ToUpper();
                        switch (CurrentStatusCode)
                        {
                            case "UNAUTHORIZED":
                                return "unauthorized";
                            case "BADREQUEST":
                                return "badrequest";
                            case "INTERNALSERVERERROR":
                                throw new WebException(response.GetResponseText());
                            case "SERVICEUNAVAILABLE":
                                throw new WebException(response.GetResponseText());
                            case "OK":
                            case "CREATED" :
                                userJson = response.GetResponseText(); // We fetched the response body ; 
                                break;
                        }
                        #endregion

                    }

                }
            }
            return userJson;

        }


        /// <summary>
        /// Returns a dictionary holding only the session header when a session ID is set, and null
        /// otherwise; callers check for null before calling SetCustomHeaders.
        /// </summary>
        public static Dictionary<string, string> GetCustomHeaders()
        {
            Dictionary<string, string> dHeader = new Dictionary<string, string>();

            if (XPlatCommon.X_IPM_SessionId != "")
            {
                dHeader.Add("X-IPM-SessionId", XPlatCommon.X_IPM_SessionId);

                return dHeader;
            }
            else if (dHeader.Count > 0)
            {
                return dHeader;
            }


            return null;
        }

        /// <summary>
        /// Same refresh-and-retry flow as PostAuthorizedData, but GET with no body. Here a server
        /// error returns "internalservererror" instead of throwing, only OK yields the body, and
        /// Created falls through to an empty string.
        /// </summary>
        public static async Task<string> GetAuthorizedData(string querystringwithparams)
        {
            string userJson = "";
            try
            {
                Account account = GetAccount();

                if (account != null)
                {
                    Xamarin.Auth.OAuth2Request request = new Xamarin.Auth.OAuth2Request("GET", new Uri(PeldevioURL_IONAPI("") + querystringwithparams), new Dictionary<string, string>(), account);

                    Dictionary<string, string> sHeaders = GetCustomHeaders();
                    if (sHeaders != null)
                        request.SetCustomHeaders(sHeaders);
                    
                    var response = await request.GetResponseAsync();
                    
                    if (response != null)
                    {
                        

                        if (response.Headers.ContainsKey("WWW-Authenticate"))
                        {
                            if (response.Headers["WWW-Authenticate"].Contains("invalid_token"))
                            {
                                //get the token and update with latest info and do the request again
                                account = XPlatCommon.UpdateAccount(await XPlatCommon.RefreshAuthToken(account), account);

                                //retrying with refreshed token
                                Xamarin.Auth.OAuth2Request request2 = new Xamarin.Auth.OAuth2Request("GET", new Uri(PeldevioURL_IONAPI("") + querystringwithparams), new Dictionary<string, string>(), account);
                                if (sHeaders != null)
                                    request2.SetCustomHeaders(sHeaders);
                                var response2 = await request2.GetResponseAsync();

                                //after refreshing the access token, retrying one more time for the service for which we had to refresh the token
                                if (response2 != null)
                                {

                                    #region  check the status codes
                                    var CurrentStatusCode = response2.StatusCode.ToString().ToUpper();
                                    switch (CurrentStatusCode)
                                    {
                                        case "UNAUTHORIZED":
                                            return "unauthorized";
                                        case "BADREQUEST":
                                            return "badrequest";
                                        case "INTERNALSERVERERROR":
                                            return "internalservererror";
                                        case "OK":
                                            userJson = response2.GetResponseText(); // We fetched the response body 
                                            // A body of the literal text "null" is turned into a
                                            // null reference, so callers must handle null as well
                                            // as the status strings.
                                            if ((userJson == null) || (userJson == "null"))
                                                userJson = null;
                                            break;
                                    }
                                    #endregion


                                }
                            }
                            else
                            {
                                #region check the status codes
                                var CurrentStatusCode = response.StatusCode.ToString().ToUpper();
                                switch (CurrentStatusCode)
                                {
                                    case "UNAUTHORIZED":
                                        return "unauthorized";
                                    case "BADREQUEST":
                                        return "badrequest";
                                    case "INTERNALSERVERERROR":
                                        return "internalservererror";
                                    case "OK":
                                        userJson = response.GetResponseText(); // We fetched the response body ; 
                                        if ((userJson == null) || (userJson == "null"))
                                            userJson = null;
                                        break;
                                }
                                #endregion

                            }
                        }
                        else
                        {
                            #region check the status codes
                            var CurrentStatusCode = response.StatusCode.ToString().ToUpper();
                            switch (CurrentStatusCode)
                            {
                                case "UNAUTHORIZED":
                                    return "unauthorized";
                                case "BADREQUEST":
                                    return "badrequest";
                                case "INTERNALSERVERERROR":
                                    return "internalservererror";
                                case "OK":
                                    userJson = response.GetResponseText(); // We fetched the response body ; 
                                    if ((userJson == null) || (userJson == "null"))
                                        userJson = null;
                                    break;
                            }
                            #endregion

                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Every exception, including failed refreshes and bad URIs, is logged and turned
                // into an empty string, the same result as having no stored account.
                Console.WriteLine(ex.Message);
                userJson = "";
            }
            return userJson;
            
        }

       
        /// <summary>
        /// Builds an OAuth2Authenticator from profile fields (authorize URL pu + oa, token URL pu +
        /// ot, redirect ru, client ci and cs) and exchanges the account's stored "refresh_token"
        /// for new token values. It returns that dictionary, or null when no account is given.
        /// </summary>
        public static async Task<IDictionary<string, string>> RefreshAuthToken(Account account)
        {
            if (account != null)
            {
                OAuth2Authenticator auth = new OAuth2Authenticator(
                              clientId: CurrentTenantProfileSetting.ci,
                              clientSecret: CurrentTenantProfileSetting.cs,
                              scope: "openid",
                              authorizeUrl: new Uri(CurrentTenantProfileSetting.pu + CurrentTenantProfileSetting.oa),
                              redirectUrl: new Uri(CurrentTenantProfileSetting.ru),
                              accessTokenUrl: new Uri(CurrentTenantProfileSetting.pu + CurrentTenantProfileSetting.ot),
                              getUsernameAsync: null,
                              isUsingNativeUI: true);
                
                string refreshToken = account.Properties["refresh_token"];
                
                return await auth.RequestRefreshTokenAsync(refreshToken);
            }
            return null;
        }
        

        /// <summary>
        /// Copies every returned key onto the account, replacing existing values such as the access
        /// token, then persists it through SaveAccount. newvalues must not be null; callers only
        /// reach here with a non-null account, so RefreshAuthToken never takes its null branch on
        /// this path.
        /// </summary>
        private static Account UpdateAccount(IDictionary<string, string> newvalues, Account account)
        {
            foreach (KeyValuePair<string, string> item in newvalues)
            {
                account.Properties[item.Key] = item.Value;
            }
            SaveAccount(account);
            return account;
        }

        #region Service related stuff
        /// <summary>
        /// Concatenates the profile's pu and or fields; any exception, such as a null profile, is
        /// logged and an empty string is returned.
        /// </summary>
        public static string RevokeRefreshTokenURL(string srefreshtoken)
        {
            string sUrl = "";
            try
            {
                sUrl = CurrentTenantProfileSetting.pu + CurrentTenantProfileSetting.@or;
            }
            catch (WebException webex)
            {
                Console.WriteLine(webex.Message);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            };
            return sUrl;
        }

        public static string PeldevioURL(string baseurl)
        {
            if (baseurl.LastIndexOf("/") == baseurl.Length - 1)
                return baseurl.Substring(0, baseurl.Length - 1);
            else
                return baseurl;
        }

        public static string PeldevioURL_IONAPI(string baseurl="")
        {
            baseurl = CurrentTenantProfileSetting.iu + "/" + CurrentTenantProfileSetting.ti + "/IPM/api";
            

            if(baseurl.LastIndexOf("/") == baseurl.Length - 1)
                return baseurl.Substring(0, baseurl.Length -1);
            else
                return baseurl;
        }

        /// <summary>
        /// Example: "02/10/2024" gives first of month 02/01, plus one month 03/01, minus one day
        /// 02/29, formatted "02/29/2024". MM/dd/yyyy is read month first on every device.
        /// </summary>
        public static String GetMonthEnd(String ForDate)
        {
            // Only the year and month of the parsed date are used.
            DateTime dDate = GuestCardsCommon.ParseStoredDate(ForDate);
            DateTime dMonthStart = new DateTime(dDate.Year, dDate.Month, 1);

            dMonthStart = dMonthStart.AddMonths(1);
            dMonthStart = dMonthStart.AddDays(-1);
            dMonthStart = DateTime.Parse(dMonthStart.ToString());
            
            return dMonthStart.ToString("MM/dd/yyyy");
        }

        /// <summary>
        /// Reads the error body from ex.Response, which therefore must be non-null. JSON with a
        /// "Message" key returns that message, a non-JSON body is returned as it stands, and JSON
        /// without "Message" or an empty body keeps ex.Message.
        /// </summary>
        public static string GetCustomWebResponseExceptionLegacy(WebException ex)
        {
            string sResponse = ex.Message;
            using (var stream = ex.Response.GetResponseStream())
            using (var reader = new StreamReader(stream))
            {
                var errorResponse = reader.ReadToEnd();
                if (ex.Response.Headers["Content-Type"].Contains("application/json"))
                {
                    if (errorResponse != "")
                    {
                        var response = System.Json.JsonValue.Parse(errorResponse);
                        if (response.ContainsKey("Message"))
                        {
                            sResponse = response["Message"];
                        }
                    }
                }
                else
                {
                    sResponse = errorResponse;
                }

            }
            return sResponse;

        }
        /// <summary>
        /// Parses ex.Message itself as JSON, matching the WebExceptions that PostAuthorizedData
        /// builds from response text, and returns its "Message" if present. When parsing fails, the
        /// exception is swallowed and the plain message is returned unchanged.
        /// </summary>
        public static string GetCustomWebResponseExceptionNew(WebException ex)
        {
            string sResponse = ex.Message;
            try
            {
                var errorResponse = sResponse;
                if (errorResponse != "")
                {
                    var response = System.Json.JsonValue.Parse(errorResponse);
                    if (response != null)
                        if (response.ContainsKey("Message"))
                        {
                            sResponse = response["Message"];
                        }
                }
                else
                {
                    sResponse = errorResponse;
                }


            }
            catch (Exception )
            {
            }

            return sResponse;

        }
        

        /// <summary>
        /// Returns a POST request to base + "/session/" with the JSON login body already written,
        /// so the caller only has to get the response. The fresh CookieContainer collects the
        /// session cookies the response sets.
        /// </summary>
        public static HttpWebRequest LoginWebRequest(string baseurl, string userid, string pwd, string amsiportfolio)
        {
            string workingURL = XPlatCommon.PeldevioURL(baseurl);
            CookieContainer Cookies = new CookieContainer();

            //first create a request with post method and set all the properties.
            HttpWebRequest hwrequest = (HttpWebRequest)WebRequest.Create(workingURL + "/session/");
            hwrequest.Method = "POST";
            hwrequest.ContentType = "application/json";


            hwrequest.CookieContainer = Cookies;




            //then write the username and password to the request stream
            using (var streamWriter = new StreamWriter(hwrequest.GetRequestStream()))
            {
                string sDB = "";
                string sPortal = "";
                char[] delimiterChars = { '|' };
                string sParameters;

                // A separator after position 0 splits the value, for example "DB1|Portal1" gives
                // DbSet "DB1" and Portal "Portal1", and any third part is ignored. With no
                // separator, or a leading one, the whole value becomes DbSet; "DB1|" leaves Portal
                // empty and also sends "DB1|" whole.
                if (amsiportfolio.IndexOf("|") > 0)
                {
                    string[] words = amsiportfolio.Split(delimiterChars[0]);

                    //Read first word
                    sDB = (words[0]).ToString();
                    sPortal = (words[1]).ToString();
                }

                System.Json.JsonObject loginBody = new System.Json.JsonObject();
                loginBody["UserName"] = userid ?? "";
                loginBody["Password"] = pwd ?? "";

                // Both branches send the same role; Portal is added only when one was split out.
                if (sPortal != "")
                {
                    loginBody["Portal"] = sPortal;
                    loginBody["Role"] = "Mobile.Mobile";
                    loginBody["DbSet"] = sDB;
                }
                else
                {
                    loginBody["Role"] = "Mobile.Mobile";
                    loginBody["DbSet"] = amsiportfolio;
                }

                sParameters = loginBody.ToString();


                streamWriter.Write(sParameters);
                streamWriter.Close();
            }

            return hwrequest;

        }

        public static HttpWebRequest PELDEVIOWebRequest(string sMethod, string sAPIController, string sParameterstring, string ContentType, List<QTCookie> cookiecontainer,string baseurl)
        {
            string workingURL = XPlatCommon.PeldevioURL(baseurl);

            string build_url = workingURL + "/" + sAPIController + "/";
            // An empty parameter string leaves off the "?" entirely.
            if (sParameterstring != string.Empty)
            {
                build_url = build_url + "?" + sParameterstring;
            }

            HttpWebRequest hwrequest = (HttpWebRequest)WebRequest.Create(build_url);
            CookieContainer Cookies = new CookieContainer();

            foreach (QTCookie qtcookie in cookiecontainer)
            {
                Cookie nCookie = new Cookie()
                {
                    Name = qtcookie.Name,
                    Value = qtcookie.Value,
                    Domain = qtcookie.Domain,
                    Path = qtcookie.Path
                };
                Cookies.Add(nCookie);
            }


            hwrequest.ContentType = ContentType;
            hwrequest.CookieContainer = Cookies;
            hwrequest.Method = sMethod;

            return hwrequest;
        }
        #endregion
    }
}

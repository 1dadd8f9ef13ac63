/*
 * Holds process-wide mutable state shared by the activities. CookieStorage holds the session
 * cookies written by CommonFunctions.SaveCookies and read by GetCookies. Each boolean flag
 * controls whether one module item appears in the main menu. Every flag starts false, so an item
 * stays hidden until something sets its flag.
 */
using System.Net;

namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
    public static class GlobalDataStorage
    {
        public static CookieCollection CookieStorage;
        public static string LoggedInUser;

               

        public static bool ApprovePO = false;
        public static bool ApprovePOApprovePO = false;
        public static bool ApprovePOAuthorizeInvoice = false;
        public static bool Inspect = false;
        public static bool Inquire = false;
        public static bool InquireAvailability = false;
        public static bool Manage = false;
        public static bool Prospect = false;
        public static bool Count = false;
        public static bool Receive = false;
        public static bool Ship = false;

        public static int PeldevioWebAPIVersion = 1;
    }
}

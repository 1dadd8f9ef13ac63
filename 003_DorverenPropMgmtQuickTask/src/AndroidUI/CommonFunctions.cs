/*
 * Static helpers shared by the Android screens: they read login and endpoint values from the
 * default shared preferences, show alert and time picker dialogs, fill and style views by resource
 * id, turn exceptions into user-facing messages with a login-redirect flag, downscale bitmaps and
 * convert screen metrics. Session state passes through GlobalDataStorage.CookieStorage.
 * SaveCookies and SessionIsNotValid write it from HTTP responses. GetCookies copies it into
 * QTCookie objects for outgoing requests, and it throws while the store is null, so a response
 * must have been saved first. Fonts loaded from assets are cached by file name in cachedfonts, and
 * the preferences object can be cached in SharedSettings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Javax.Xml.Xpath;
using Dorveren.PropMgmt.QuickTask.Shared;
using Android.Preferences;
using static Android.Widget.TimePicker;
using Dorveren.PropMgmt.QuickTask.Model;

namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
    public static class CommonFunctions
    {
        public static Android.Content.ISharedPreferences SharedSettings; //stores a pointer to the settings, to prevent having to call the Settings every second

        /// <summary>
        /// The string getters below read the default shared preferences afresh on every call rather
        /// than going through SharedSettings. Each returns an empty string when its key has never
        /// been stored.
        /// </summary>
        public static String PELDEVIOPortfolio(Context ctxt)
        {
            String temp = PreferenceManager.GetDefaultSharedPreferences(ctxt).GetString("PREF_PORTFOLIO", "");
            return temp;
        }


        public static String AMSIURL(Context ctxt)
        {
            String temp = PreferenceManager.GetDefaultSharedPreferences(ctxt).GetString("PREF_AMSIAPIURL", "");
            return temp;
        }

        public static String PELDEVIODefaultUser(Context ctxt)
        {
            String temp = PreferenceManager.GetDefaultSharedPreferences(ctxt).GetString("PREF_USERNAME", "");
            return temp;
        }

        public static String PELDEVIODefaultPassword(Context ctxt)
        {
            String temp = PreferenceManager.GetDefaultSharedPreferences(ctxt).GetString("PREF_PASSWORD", "");
            return temp;
        }

        public static String EmployeeID(Context ctxt) {
            String temp = PreferenceManager.GetDefaultSharedPreferences(ctxt).GetString("PREF_EMPLOYEEID", "");
            return temp;
        }

        /// <summary>
        /// GetErrorMessage and the base activity's menu handlers branch on this value to choose
        /// between the two back-end paths. A key that was never stored counts as false.
        /// </summary>
        public static bool UseMingle(Context ctxt)
        {
            var temp = PreferenceManager.GetDefaultSharedPreferences(ctxt).GetBoolean("PREF_USEMINGLE", false);
            return temp;
        }



        

        /// <summary>
        /// Decodes the whole array as an encoded image. BitmapFactory returns null for bytes it
        /// cannot decode, and that null is passed straight to the view. A null array throws on
        /// data.Length before any decoding.
        /// </summary>
        public static void SetImageViewWithByteArray(ImageView view, byte[] data)
        {
            Bitmap bmp = BitmapFactory.DecodeByteArray(data, 0, data.Length);
            view.SetImageBitmap(bmp);
        }

        /// <summary>
        /// An empty message shows nothing and returns null, so callers that attach handlers to the
        /// result need a non-empty message. The dialog is not cancelable, so only the Ok button
        /// closes it. When bLoginScreen is true, that button also calls RedirectToLogin.
        /// </summary>
        public static AlertDialog ShowMessage(String sMessage, Context thisCtxt, Boolean bLoginScreen = false)
        {
            AlertDialog adNotice = null;

            if (sMessage != "")
            {


                var builder = new AlertDialog.Builder(thisCtxt);
                builder.SetTitle(Resource.String.app_name);
                builder.SetCancelable(false);
                builder.SetMessage(sMessage);
                builder.SetNeutralButton("Ok", delegate {
                    if (bLoginScreen == true) { RedirectToLogin(thisCtxt); }
                });
                adNotice = builder.Create();
                adNotice.Show();
            }
            return adNotice;
        }


        /// <summary>
        /// Puts the supplied picker in 12-hour display and sets its time, then returns the builder
        /// unbuilt so the caller can add buttons before calling Create.
        /// </summary>
        public static AlertDialog.Builder QTTimePickerDialog(TimePicker tp, int currentHour, int currentminutes, Context thisCtxt, string stitle)
        {
            // We want to set the style of the Time Picker dialog here.
            tp.SetIs24HourView(Java.Lang.Boolean.False);
            // CurrentHour takes 0–23 even in 12-hour display, so a currentHour of 14 shows as 2
            // PM.
            tp.CurrentHour = (Java.Lang.Integer)currentHour;
            tp.CurrentMinute = (Java.Lang.Integer)currentminutes;

            var builder = new AlertDialog.Builder(thisCtxt);
            builder.SetTitle(stitle);
            builder.SetView(tp);
            return builder;

        }


        /// <summary>
        /// GetTypeFace adds one entry per distinct asset file name on its first request and serves
        /// later requests for that name from here.
        /// </summary>
        public static Dictionary<string, Typeface> cachedfonts = new Dictionary<string, Typeface>();

        /// <summary>
        /// ctxt is cast to Activity because the view is found with FindViewById on it. fieldtype is
        /// matched case-insensitively, and any value other than the three cases does nothing. If no
        /// view has that id, the lookup returns null and the call throws.
        /// </summary>
        public static void SetFieldValue(Context ctxt, int fieldresourceid, string fieldvalue, string fieldtype)
        {
            var theActivity = (Activity)ctxt;
            switch (fieldtype.ToLower())
            {
                case "textview":
                    theActivity.FindViewById<TextView>(fieldresourceid).SetText(fieldvalue, TextView.BufferType.Normal);
                    break;
                case "edittext":
                    theActivity.FindViewById<EditText>(fieldresourceid).SetText(fieldvalue, TextView.BufferType.Normal);
                    break;
                case "switch":
                    var theswitch = theActivity.FindViewById<Switch>(fieldresourceid);
                    // StateListDrawable uses the first state set that matches, so the empty set
                    // added last is the fallback. The thumb is blue when checked, silver when
                    // disabled, and silver otherwise. A switch that is both checked and disabled
                    // shows blue because the checked entry comes first.
                    var hottrack = ctxt.Resources.GetColor(Resource.Color.qsblue);
                    var unchecked1 = ctxt.Resources.GetColor(Resource.Color.silver);
                   

                    var stateColors = new Android.Graphics.Drawables.StateListDrawable();
                    stateColors.AddState(new int[] { Android.Resource.Attribute.StateChecked }, new Android.Graphics.Drawables.ColorDrawable(hottrack));
                    stateColors.AddState(new int[] { -Android.Resource.Attribute.StateEnabled }, new Android.Graphics.Drawables.ColorDrawable(unchecked1));
                    stateColors.AddState(new int[] { }, new Android.Graphics.Drawables.ColorDrawable(unchecked1));

                    theswitch.ThumbDrawable = stateColors;
                    theswitch.SwitchPadding = 0;

                    // Only the exact string "Y" checks the switch; "y", "yes" or null leave it
                    // unchecked.
                    theswitch.Checked = (fieldvalue == "Y" ? true : false);
                    break;


            }

      

        }

        /// <summary>
        /// GoToLogin is reset first, so the caller's flag reflects only this exception. For a web
        /// error, a custom message from XPlatCommon takes priority. After that, a missing response
        /// means login is required, a 401 asks the user to check credentials, and any other status
        /// keeps the exception text plus the URL.
        /// </summary>
        public static string GetErrorMessage(Exception ex, ref Boolean GoToLogin)
        {
            GoToLogin = false;
            string errormsg = "";
            // The runtime type name is compared, so a subclass of WebException with another name
            // takes the plain Message path.
            if (ex.GetType().Name.ToString().ToLower() == "webexception")
            {
                var wxc = (WebException)ex;
                HttpWebResponse resp = (HttpWebResponse)wxc.Response;

                // Parse failures are swallowed here so that control falls through to the
                // status-based messages below.
                try {

                    // The parser choice follows the same UseMingle preference, read from the
                    // application context because no Context is passed in.
                    if (UseMingle(Android.App.Application.Context))
                    {
                        errormsg = XPlatCommon.GetCustomWebResponseExceptionNew(wxc);
                    } else
                    {
                        errormsg = XPlatCommon.GetCustomWebResponseExceptionLegacy(wxc);
                    }

                          
                } catch {

                }
                if (errormsg != "") {
                    GoToLogin = false;
                    return errormsg;
                } 

                // A WebException that carries no HTTP response is treated as a lost session, and
                // the caller is told to go to login.
                if (resp == null) {
                    errormsg = "Login required.";
                    GoToLogin = true;
                    return errormsg;
                }

                if (resp.StatusCode == HttpStatusCode.Unauthorized)
                {
                    errormsg = "Unauthorized - Verify User id and/or Password";
                    GoToLogin = true;
                }
                else
                {
                    // For example, a 500 reply reads as the exception message, a blank line, then
                    // the responding URL inside brackets.
                    errormsg = ex.Message + "\n\n [ URL: " + wxc.Response.ResponseUri + " ]";
                }
            }
            else
            {
                errormsg = ex.Message;
            }

            return errormsg;

        }


        // resizes a bitmap in order to prevent an Out of Memory exception
        // this was taken and revised from http://mobile.dzone.com/news/saving-memory-when-working
        public static Bitmap LoadAndResizeBitmap(Context ctxt, string filename, int width, int height)
        {
            // First we get the the dimensions of the file on disk
            BitmapFactory.Options options = new BitmapFactory.Options { InJustDecodeBounds = true };
            // With InJustDecodeBounds set, DecodeFile returns no bitmap and only fills OutWidth
            // and OutHeight.
            BitmapFactory.DecodeFile(filename, options);

            int outHeight = options.OutHeight;
            int outWidth = options.OutWidth;
            // In the landscape case the height is derived from the requested width. For example, a
            // 4000x3000 file with width 800 gives height 0.75 * 800 = 600, which keeps the aspect
            // ratio.
            if (outWidth > outHeight)
            {
                // If Landscape
                height = (int)(((float)outHeight / (float)outWidth) * width);
            }
            else
            {
                // If Portrait
                width = (outWidth / outHeight) * height;
            }



            // Next we calculate the ratio that we need to resize the image by
            // in order to fit the requested dimensions.
            int inSampleSize = 1;

            // inSampleSize stays 1 when the file already fits inside the requested box, so such a
            // file is decoded at full size.
            if (outHeight > height || outWidth > width)
            {
                inSampleSize = outWidth > width ? outHeight / height : outWidth | width;
            }

            // Now we will load the image and have BitmapFactory resize it for us.
            options.InSampleSize = inSampleSize;
            // With InJustDecodeBounds cleared, the second DecodeFile returns pixels, scaled down
            // by the sample size chosen above.
            options.InJustDecodeBounds = false;

            Bitmap resizedBitmap = BitmapFactory.DecodeFile(filename, options);


            //Added on 4/9/2016 to further resize the image if the first resize still isn't smaller
            //than 2,500,000 bytes (when sending large images the server complains about the process crashing)
            while (resizedBitmap.RowBytes * resizedBitmap.Height > 2500000)
            {
                // Each pass cuts the height by 10% and scales the width by the same aspect ratio.
                // For example, a 2000x1500 bitmap at 4 bytes per pixel holds 12,000,000 bytes. One
                // pass gives 1800x1350, which is 9,720,000 bytes, so passes continue until
                // RowBytes times Height is at most 2,500,000.
                int newheight = resizedBitmap.Height;
                int newwidth = resizedBitmap.Width;
                float ratio = (float)newwidth / (float)newheight;
                newheight = (int)(0.9f * newheight);
                newwidth = (int)(ratio * newheight);
                resizedBitmap = Bitmap.CreateScaledBitmap(resizedBitmap, newwidth, newheight, true);
            }


            return resizedBitmap;
        }



        /// <summary>
        /// Copies the name, value, domain and path of each stored cookie into a QTCookie for the
        /// shared request builder. A null store throws WebException("Invalid session"), while an
        /// empty store yields an empty list.
        /// </summary>
        public static List<QTCookie> GetCookies()
        {
            List<QTCookie> cookies = new List<QTCookie>();
            if (GlobalDataStorage.CookieStorage == null)
            {
                throw new WebException("Invalid session");
            }

            foreach (System.Net.Cookie cookie in GlobalDataStorage.CookieStorage)
            {
                QTCookie c = new QTCookie();
                c.Name = cookie.Name;
                c.Value = cookie.Value;
                c.Domain = cookie.Domain;
                c.Path = cookie.Path;
                cookies.Add(c);
            }

            return cookies;
        }


        /// <summary>
        /// Loads the preferences once and returns the same instance afterwards. Only the Context
        /// from the first call is ever used.
        /// </summary>
        public static ISharedPreferences GetSharedSettings(Context ctxt)
        {
            if (SharedSettings == null)
            {
                SharedSettings = PreferenceManager.GetDefaultSharedPreferences(ctxt);
            }

            return SharedSettings;
        }


        /// <summary>
        /// A null name returns null without touching the cache. If the asset cannot be loaded,
        /// CreateFromAsset throws before the Add, so nothing is cached for that name.
        /// </summary>
        public static Typeface GetTypeFace(Context context, string fontname)
        {
            Typeface tf = null;

            if (fontname!=null)
            {
                if (cachedfonts.ContainsKey(fontname))
                {
                    tf = cachedfonts[fontname];
                }
                else
                {
                    tf = Typeface.CreateFromAsset(context.Assets, fontname);
                    cachedfonts.Add(fontname, tf);
                }
            }

            return tf;
        }



        public static void CustomizeActionBar(Context ctxt, String actionbartitle, Boolean showimage = false)
        {


            var thisActivity = (Activity)ctxt;

            thisActivity.ActionBar.SetCustomView(Resource.Layout.actionbar_layout_onetitle);
            thisActivity.ActionBar.SetDisplayShowCustomEnabled(true);
            thisActivity.ActionBar.SetDisplayUseLogoEnabled(false);
            thisActivity.ActionBar.SetDisplayShowHomeEnabled(false);


            // The title view is looked up on the activity after SetCustomView has inflated the
            // layout that contains it. Swapping these steps would make the lookup return null.
            thisActivity.FindViewById<TextView>(Resource.Id.ab_title_layout_onetitle).Text = actionbartitle;


        


        }


        /// <summary>
        /// Each non-null title makes its segment button visible and sets its text. A null title
        /// leaves that button's visibility and text as the layout sets them.
        /// </summary>
        public static void CustomizeActionBarWithSegments(Context ctxt, String segment1title, String segment2title, String segment3title, Boolean showimage = false)
        {


            var thisActivity = (Activity)ctxt;

            thisActivity.ActionBar.SetCustomView(Resource.Layout.actionbar_layout_withsegments);
            thisActivity.ActionBar.SetDisplayShowCustomEnabled(true);
            thisActivity.ActionBar.SetDisplayUseLogoEnabled(false);
            thisActivity.ActionBar.SetDisplayShowHomeEnabled(false);


            if (segment1title != null)
            {
                var s1button = thisActivity.FindViewById<Button>(Resource.Id.segment1);
                s1button.Visibility = ViewStates.Visible;
                s1button.Text = segment1title;


            }

            if (segment2title != null)
            {
                var s2button = thisActivity.FindViewById<Button>(Resource.Id.segment2);
                s2button.Visibility = ViewStates.Visible;
                s2button.Text = segment2title;
            }

            if (segment3title != null)
            {
                var s3button = thisActivity.FindViewById<Button>(Resource.Id.segment3);
                s3button.Visibility = ViewStates.Visible;
                s3button.Text = segment3title;
            }

        }





        /// <summary>
        /// With ClearTop, if Login is already in the back stack, the activities above it are
        /// finished. A non-empty message is passed to Login as the authMessage extra.
        /// </summary>
        public static void RedirectToLogin(Context ctxt, String message = "")
        {
            var loginActivity = new Intent(ctxt, typeof(Login));
            if (message != "")
            {
                loginActivity.PutExtra("authMessage", message);
            }

            loginActivity.AddFlags(ActivityFlags.ClearTop);

            ctxt.StartActivity(loginActivity);

        }

        /// <summary>
        /// Only the .ASPXAUTH cookie is examined. An empty value means the session ended. A
        /// non-empty value replaces the stored cookies with this response's cookies. A response
        /// without that cookie counts as valid and changes nothing.
        /// </summary>
        public static bool SessionIsNotValid(HttpWebResponse httpRes)
        {

            foreach (System.Net.Cookie item in httpRes.Cookies)
            {
                if (item.Name == ".ASPXAUTH")
                {
                    if (item.Value == "")
                    {
                        // session timed out
                        return true;
                    }
                    else
                    {
                        // The store is cleared before SaveCookies, which here always replaces it
                        // because the response holds at least the .ASPXAUTH cookie.
                        GlobalDataStorage.CookieStorage = null;
                        SaveCookies(httpRes);
                        return false;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Each cookie is rebuilt with only its name, value, path and domain. A response with no
        /// cookies leaves the previous store in place rather than clearing it.
        /// </summary>
        public static void SaveCookies(HttpWebResponse httpRes)
        {
            CookieCollection cookies = new CookieCollection();

            foreach (System.Net.Cookie item in httpRes.Cookies)
            {
                System.Net.Cookie loadedCookie = new System.Net.Cookie(item.Name, item.Value, item.Path, item.Domain);
                cookies.Add(loadedCookie);
            }

            if (cookies.Count > 0) { GlobalDataStorage.CookieStorage = cookies; }
        }

        /// <summary>
        /// Each screen helper below reads fresh DisplayMetrics from the activity's default display
        /// on every call.
        /// </summary>
        public static int ScreenWidthInIntegers(Activity thisActivity)
        {
            Display display = thisActivity.WindowManager.DefaultDisplay;
            DisplayMetrics metricsB = new DisplayMetrics();
            display.GetMetrics(metricsB);
            return metricsB.WidthPixels;
        }

        public static int ScreenHeightInIntegers(Activity thisActivity)
        {
            Display display = thisActivity.WindowManager.DefaultDisplay;
            DisplayMetrics metricsB = new DisplayMetrics();
            display.GetMetrics(metricsB);
            return metricsB.HeightPixels;
        }

        public static float XDotsPerInch(Activity thisActivity)
        {
            Display display = thisActivity.WindowManager.DefaultDisplay;
            DisplayMetrics metricsB = new DisplayMetrics();
            display.GetMetrics(metricsB);
            return metricsB.Xdpi;
        }

        public static float YDotsPerInch(Activity thisActivity)
        {
            Display display = thisActivity.WindowManager.DefaultDisplay;
            DisplayMetrics metricsB = new DisplayMetrics();
            display.GetMetrics(metricsB);
            return metricsB.Ydpi;
        }

        /// <summary>
        /// Pixels are divided by the physical dots per inch, so 1080 px at 420 dpi is about 2.57
        /// inches.
        /// </summary>
        public static float ScreenWidthInInches(Activity thisActivity)
        {
            Display display = thisActivity.WindowManager.DefaultDisplay;
            DisplayMetrics metricsB = new DisplayMetrics();
            display.GetMetrics(metricsB);
            return metricsB.WidthPixels / metricsB.Xdpi;
        }

        public static float ScreenHeightInInches(Activity thisActivity)
        {
            Display display = thisActivity.WindowManager.DefaultDisplay;
            DisplayMetrics metricsB = new DisplayMetrics();
            display.GetMetrics(metricsB);
            return metricsB.HeightPixels / metricsB.Ydpi;
        }


        /// <summary>
        /// The diagonal comes from Pythagoras on the inch sizes. For example, 2.57 by 4.57 inches
        /// gives about 5.24, which returns false. Only a diagonal strictly above 7 returns true.
        /// </summary>
        public static bool DeviceIs7InchPlus(Activity thisact)
        {
            var diag = Math.Sqrt(ScreenHeightInInches(thisact) * ScreenHeightInInches(thisact) + ScreenWidthInInches(thisact) * ScreenWidthInInches(thisact));
            if (diag > 7)
            {
                return true;
            }
            else
            {
                return false;

            }
        }

        /// <summary>
        /// ApplyDimension multiplies by the display density and the cast truncates, so 10 dip at
        /// density 2.625 gives 26.25, returned as 26.
        /// </summary>
        public static int DIPs_in_IntValue(int DIPs, Activity thisact)
        {

            return (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, DIPs, thisact.Resources.DisplayMetrics);
        }

        /// <summary>
        /// This helper rounds up, so 10 dip at density 2.625 gives 27. It can therefore differ by
        /// one pixel from DIPs_in_IntValue for the same input.
        /// </summary>
        public static int Pixels_From_DIPs(Activity thisActivity, int DIPs)
        {
            Display display = thisActivity.WindowManager.DefaultDisplay;
            DisplayMetrics metricsB = new DisplayMetrics();
            display.GetMetrics(metricsB);
            var densities = metricsB.Density;

            return (int)System.Math.Ceiling(DIPs * densities);
        }


    }
}

/*
 * Lists the images attached to a work-order header and pages through them. On each start it
 * fetches image metadata for the header key in the intent, using either the cookie-based request
 * or, when CommonFunctions.UseMingle is true, GetAuthorizedData with HandleResponseIONAPI. An
 * empty list shows the no-images text. Otherwise the list goes to an ImageFragmentPagerAdapter,
 * and each page fetches its own image.
 */
using System;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Support.V13.App;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;
using Android.Text.Method;
using Android.Text;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Json;

using Dorveren.PropMgmt.QuickTask.Model;
using Dorveren.PropMgmt.QuickTask.Shared;
namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
	[Activity(Label = "")]
	public class WOImageViewer : QuickTaskBaseActivity
	{
		string HeaderKey = "";
		string sMessage = "";

		protected override void OnCreate(Bundle bundle) {
			base.OnCreate(bundle);
			SetContentView(Resource.Layout.WOImageViewer);
			// CloseTask's images menu item sets this extra from its header key.
			HeaderKey = Intent.GetStringExtra("woheaderkey");
			ActionBar.SetIcon(Android.Resource.Color.Transparent);
		}

		protected override void OnStart() {
			base.OnStart();
			// This runs on every start, so coming back to this screen fetches the list again and
			// attaches a new adapter.
			if (CommonFunctions.UseMingle(this))
			{
				SetupScreenIONAPI();
			}
			else
			{
				SetupScreen();
			}
		}

		void HandleResponseIONAPI(string responsemessage)
		{
			try
			{
				ViewPager pager = FindViewById<ViewPager>(Resource.Id.wo_images_pager);
				ImageFragmentPagerAdapter pageradapter = new ImageFragmentPagerAdapter(FragmentManager);
				// On the authorized-data path, the exact text "unauthorized" means the session has
				// expired.
				if (responsemessage != null && responsemessage == "unauthorized")
				{
					CommonFunctions.ShowMessage("Invalid session.", this).DismissEvent += (object sender, EventArgs e) => { CommonFunctions.RedirectToLogin(this); };
				}
				else
				{
					List<EntityImages> thisWOImages = new EntityImagesService().GetImagesMetaData(responsemessage);
					// With no images listed, the pager gets no adapter and only the no-images text
					// is shown.
					if (thisWOImages.Count == 0)
					{
						FindViewById<TextView>(Resource.Id.txtWONoImages).Visibility = ViewStates.Visible;
						return;
					}
					else
					{
						// The list is set before the adapter is attached, because an adapter
						// without a list reports 0 pages.
						pageradapter.thisWOImages = thisWOImages;
						pager.Adapter = pageradapter;
					}
				}
			}
			catch (System.Exception ex)
			{
				bool gotologin = false;
				sMessage = CommonFunctions.GetErrorMessage(ex, ref gotologin);
				CommonFunctions.ShowMessage(sMessage, this).DismissEvent += (object sender, EventArgs e) =>
				{
					if (gotologin)
						CommonFunctions.RedirectToLogin(this);
				};
			}
		}

		async void SetupScreen()
		{
			CommonFunctions.CustomizeActionBar(this, "Work Order Images", true);
			try
			{
				ViewPager pager = FindViewById<ViewPager>(Resource.Id.wo_images_pager);
				ImageFragmentPagerAdapter pageradapter = new ImageFragmentPagerAdapter(FragmentManager);

				// Asks for the metadata of the header key's images, sending the session cookies.
				HttpWebResponse httpRes1 = (HttpWebResponse)await XPlatCommon.PELDEVIOWebRequest("GET", "Image", "KeyGUID=" + HeaderKey + "&images=y&entitytype=ESV", "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(this)).GetResponseAsync();
				if (CommonFunctions.SessionIsNotValid(httpRes1))
				{
					CommonFunctions.ShowMessage("Invalid session.", this).DismissEvent += (object sender, EventArgs e) => { CommonFunctions.RedirectToLogin(this); };
					return;
				}
				var sr1 = new StreamReader(httpRes1.GetResponseStream());
				string responsedata1 = sr1.ReadToEnd();
				httpRes1.Close();

				List<EntityImages> thisWOImages = new EntityImagesService().GetImagesMetaData(responsedata1);

				if (thisWOImages.Count == 0)
				{
					FindViewById<TextView>(Resource.Id.txtWONoImages).Visibility = ViewStates.Visible;
					return;
				}
				else
				{
					pageradapter.thisWOImages = thisWOImages;
					pager.Adapter = pageradapter;

				}

			}
			catch (System.Exception ex)
			{
				bool gotologin = false;
				CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(ex, ref gotologin), this).DismissEvent += (object sender, EventArgs e) =>
				{
					if (gotologin)
						CommonFunctions.RedirectToLogin(this);
				};
			}
		}		

		async void SetupScreenIONAPI()
		{
			bool gotologin;
			CommonFunctions.CustomizeActionBar(this, "Work Order Images", true);
			sMessage = "";
			try
			{
				string res = await XPlatCommon.GetAuthorizedData("/Image?KeyGUID=" + HeaderKey + "&images=y&entitytype=ESV");
				// A null reply leaves both the pager and the no-images text unset.
				if (res != null)
				{
					HandleResponseIONAPI(res);
				}
			}
			catch (System.Exception ex)
			{
				gotologin = false;
				sMessage = CommonFunctions.GetErrorMessage(ex, ref gotologin);
				CommonFunctions.ShowMessage(sMessage, this).DismissEvent += (object sender, EventArgs e) => { if (gotologin) CommonFunctions.RedirectToLogin(this); };
			}
		}

	}
}

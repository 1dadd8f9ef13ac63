/*
 * Shows one work-order image inside the pager. The page label and image GUID come from the
 * fragment arguments, and the image bytes for that GUID are fetched when the view is created.
 * CommonFunctions.UseMingle picks between a cookie-based request in SetupScreen and an
 * authorized-data request whose reply HandleResponseIONAPI handles. Both paths keep the content
 * behind a busy overlay and decode the JSON with EntityImagesService.GetImageFromJson. They set
 * the bytes on the ImageView when there are any, then swap the overlay for the content.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Support.V13.App;
using System.IO;
using System.Net;
using System.Json;
using Dorveren.PropMgmt.QuickTask.Shared;
namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
	public class ImageFragment : Android.App.Fragment
	{
		LinearLayout llBusyView;
		/// <summary>
		/// Holds a page label such as "Image 2 of 5."; this default is used when the argument is
		/// missing.
		/// </summary>
		private string currentpage = "No Images Found.";
		private string ImageGUID = "";

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			Bundle arguments = Arguments;
			// The arguments must be set before the fragment is created, as
			// ImageFragmentPagerAdapter.GetItem does.
			currentpage = arguments.GetString("current_page", "No Images Found.");
			ImageGUID = arguments.GetString("imageguid");
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View rootView = inflater.Inflate(Resource.Layout.ImageFragment, container, false);
			// The view is returned at once, and the fetch fills it in later, when the await
			// resumes.
			if (CommonFunctions.UseMingle(Activity))
			{
				SetupScreenIONAPI(rootView);
			}
			else
			{
				SetupScreen(rootView);
			}
			return rootView;
		}

		void HandleResponseIONAPI(View v, string responsemessage)
		{


			// On this path the overlay is looked up only here, after the request has returned, so
			// the catch in SetupScreenIONAPI null-checks llBusyView.
			llBusyView = null;
			llBusyView = (v.FindViewById(Resource.Id.llBusydimmer) as LinearLayout);
			LinearLayout llscreen = (v.FindViewById(Resource.Id.llscreen) as LinearLayout);
			llscreen.Visibility = ViewStates.Gone;
			llBusyView.Visibility = ViewStates.Visible;
			v.FindViewById<TextView>(Resource.Id.txtImageCurrentPage).SetText(string.Format("{0}", currentpage), TextView.BufferType.Normal);
			ImageView img = v.FindViewById<ImageView>(Resource.Id.imgImage);
			try
			{ 
				if (responsemessage != null && responsemessage == "unauthorized")
				{
					CommonFunctions.ShowMessage("Invalid session.", Activity).DismissEvent += (object sender, EventArgs e) => { CommonFunctions.RedirectToLogin(Activity); };
				}
				else
				{
					byte[] imgbytes = new EntityImagesService().GetImageFromJson(responsemessage);
					// A null byte array leaves the ImageView empty but still reveals the content,
					// so the page label is shown.
					if (imgbytes != null)
						CommonFunctions.SetImageViewWithByteArray(img, imgbytes);
					llBusyView.Visibility = ViewStates.Gone;
					llscreen.Visibility = ViewStates.Visible;
				}
			}
			catch (System.Exception ex)
			{
				bool gotologin = false;
				CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(ex, ref gotologin), Activity).DismissEvent += (object sender, EventArgs e) =>
				{
					if (gotologin)
						CommonFunctions.RedirectToLogin(Activity);
				};
			}
		}

		async void SetupScreen(View v)
		{
			llBusyView = null;
			llBusyView = (v.FindViewById(Resource.Id.llBusydimmer) as LinearLayout);
			LinearLayout llscreen = (v.FindViewById(Resource.Id.llscreen) as LinearLayout);
			llscreen.Visibility = ViewStates.Gone;
			llBusyView.Visibility = ViewStates.Visible;
			v.FindViewById<TextView>(Resource.Id.txtImageCurrentPage).SetText(string.Format("{0}", currentpage), TextView.BufferType.Normal);
			ImageView img = v.FindViewById<ImageView>(Resource.Id.imgImage);
			try
			{
				// Requests one image by ImageGUID, scoped with DocumentMode=WorkOrder.
				HttpWebResponse httpRes1 = (HttpWebResponse)await XPlatCommon.PELDEVIOWebRequest("GET", "Image", "ImageGUID=" + ImageGUID + "&DocumentMode=WorkOrder&imagesonly=y&entitytype=ESV", "application/json", CommonFunctions.GetCookies(), CommonFunctions.AMSIURL(v.Context)).GetResponseAsync();
				if (CommonFunctions.SessionIsNotValid(httpRes1))
				{
					CommonFunctions.ShowMessage("Invalid session.", v.Context).DismissEvent += (object sender, EventArgs e) => { CommonFunctions.RedirectToLogin(v.Context); };
					return;
				}
				var sr1 = new StreamReader(httpRes1.GetResponseStream());
				string responsedata1 = sr1.ReadToEnd();
				httpRes1.Close();

				byte[] imgbytes = new EntityImagesService().GetImageFromJson(responsedata1);
				if (imgbytes != null)
					CommonFunctions.SetImageViewWithByteArray(img, imgbytes); 
				llBusyView.Visibility = ViewStates.Gone;
				llscreen.Visibility = ViewStates.Visible;
			}
			catch (System.Exception ex)
			{
				llBusyView.Visibility = ViewStates.Gone;
				bool gotologin = false;
				CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(ex, ref gotologin), v.Context).DismissEvent += (object sender, EventArgs e) =>
				{
					if (gotologin)
						CommonFunctions.RedirectToLogin(v.Context);
				};
			}
		}

		async void SetupScreenIONAPI(View v)
		{
			try
			{
				string res = await XPlatCommon.GetAuthorizedData("/Image?ImageGUID=" + ImageGUID + "&DocumentMode=WorkOrder&imagesonly=y&entitytype=ESV");
				
				// A null reply skips the handler, so the inflated view stays as it is and the
				// overlay is never shown.
				if (res != null)
				{
					HandleResponseIONAPI(v, res);
				}
				
			}
			catch (System.Exception ex)
			{
				if (llBusyView != null)
					llBusyView.Visibility = ViewStates.Gone;
				bool gotologin = false;
				CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(ex, ref gotologin), v.Context).DismissEvent += (object sender, EventArgs e) =>
				{
					if (gotologin)
						CommonFunctions.RedirectToLogin(v.Context);
				};
			}
		}
	}
}

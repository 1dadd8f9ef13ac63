/*
 * Feeds the work-order image pager by turning each position into a new ImageFragment whose
 * arguments carry a page label and that image's GUID. WOImageViewer sets the image list before it
 * attaches the adapter.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V13.App;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using Dorveren.PropMgmt.QuickTask.Shared;
using Dorveren.PropMgmt.QuickTask.Model;

namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
	public class ImageFragmentPagerAdapter : FragmentStatePagerAdapter
	{
		int page_count;
		public List<EntityImages> thisWOImages;

		public ImageFragmentPagerAdapter(FragmentManager fm) : base(fm)
		{

		}

		public override int Count {
			get {
				if (thisWOImages != null) {
					page_count = thisWOImages.Count;
				}
				// Until the list is set, page_count keeps its default of 0, so the pager shows no
				// pages.
				return page_count;
			}
		}

		public override Fragment GetItem(int position) {
			ImageFragment frag = new ImageFragment();

			Bundle arguments = new Bundle();
			// Positions start at zero, so position 0 of 3 images is labelled "Image 1 of 3.".
			arguments.PutString("current_page", string.Format("Image {0} of {1}.", position + 1, thisWOImages.Count));
			arguments.PutString("imageguid", thisWOImages[position].ImageGUID);
			frag.Arguments = arguments;

			return frag;
		}
	}
}

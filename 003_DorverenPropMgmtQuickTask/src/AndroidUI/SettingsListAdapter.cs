/*
 * Binds tenant profile settings to list rows and supplies section indexing for the ListView's
 * fast-scroll thumb. The constructor maps each distinct first character of the ti values to the
 * position of its first item. It keeps those keys both as strings and as Java strings for
 * GetSections. GetPositionForSection looks a section up in that map, and GetSectionForPosition
 * walks the sections to find the one that covers a position.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Dorveren.PropMgmt.QuickTask.Model;
using Java.Lang;

namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
	public class SettingsListAdapter : BaseAdapter<ProfileSetting>, ISectionIndexer
	{
		public List<ProfileSetting> TenantProfileSettingList;
		Activity context;
		/// <summary>
		/// Maps each first character to the index of the first item that starts with it, for
		/// example "A"→0, "B"→3.
		/// </summary>
		Dictionary<string, int> alphaIndex;
		public Java.Lang.Object[] sectionObjects;
		public string[] sections;

		public SettingsListAdapter(Activity context, List<ProfileSetting> allTenantProfileSettings)
		{
			alphaIndex = new Dictionary<string, int>();

			this.context = context;
			this.TenantProfileSettingList = allTenantProfileSettings;

			for (int i = 0; i < TenantProfileSettingList.Count; i++)
			{
				// Every ti must be non-empty, because Substring(0, 1) throws on an empty string.
				// Only the first occurrence of each character is recorded.
				if (!alphaIndex.ContainsKey(TenantProfileSettingList[i].ti.Substring(0, 1)))
				{
					alphaIndex.Add(TenantProfileSettingList[i].ti.Substring(0, 1), i);
				}
			}
			sections = new string[alphaIndex.Keys.Count];
			alphaIndex.Keys.CopyTo(sections, 0);
			// The fast-scroll API needs Java objects, so each section string is wrapped as a
			// Java.Lang.String.
			sectionObjects = new Java.Lang.Object[sections.Length];
			for (int s = 0; s < sections.Length; s++)
			{
				sectionObjects[s] = new Java.Lang.String(sections[s]);
			}
		}

		public override int Count
		{
			get { return TenantProfileSettingList.Count; }
		}

		public override long GetItemId(int position)
		{
			return position;
		}

		public override ProfileSetting this[int position]
		{
			get { return TenantProfileSettingList[position]; }
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			var item = TenantProfileSettingList[position];
			View view = convertView;
			// A recycled row is reused only when it is a LinearLayout; otherwise a new row is
			// inflated.
			if (view == null || !(view is LinearLayout))
			{
				view = context.LayoutInflater.Inflate(Resource.Layout.singlesettingslistitem, parent, false);
			}

            TextView titletextview = view.FindViewById(Resource.Id.titletextview) as TextView;
            // Surrounding whitespace is trimmed for display only; the stored ti is left unchanged.
            titletextview.SetText(item.ti.Trim(), TextView.BufferType.Normal);

            return view;
		}

        public int GetPositionForSection(int sectionIndex)
		{
				// Throws for a section index outside the sections array.
				return alphaIndex[sections[sectionIndex]];
		}

		public int GetSectionForPosition(int position)
		{
			int prevSection = 0;
			// This returns the last section whose start is at or before position. With starts A→0,
			// B→3, C→7 and position 5, sections 0 and 1 qualify and C breaks the loop, so the
			// result is 1.
			for (int i = 0; i < sections.Length; i++)
			{
				if (GetPositionForSection(i) > position)
				{
					break;
				}
				prevSection = i;
			}
			return prevSection;
		}

		public Java.Lang.Object[] GetSections()
		{
			return sectionObjects;
		}

	}
}

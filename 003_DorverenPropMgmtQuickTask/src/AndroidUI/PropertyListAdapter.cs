/*
 * Binds properties to ListView rows and gives the fast-scroll bar one section per distinct first
 * character of PropertyName. The constructor builds alphaIndex, which maps each first character to
 * the position of its first row. It then copies the keys into sections and wraps them as Java
 * strings for GetSections. GetPositionForSection and GetSectionForPosition translate between rows
 * and sections through alphaIndex and sections.
 */
using Android.App;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Dorveren.PropMgmt.QuickTask.Model;
using Java.Lang;
using System.Collections.Generic;

namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
    public class PropertyListAdapter : BaseAdapter<WOProperty>, ISectionIndexer
    {
        Activity context;
        public List<WOProperty> Propertylist;
        Dictionary<string, int> alphaIndex;
        public Java.Lang.Object[] sectionObjects;
        public string[] sections;

        public PropertyListAdapter(Activity context, List<WOProperty> allproperties)
        {
            alphaIndex = new Dictionary<string, int>();
            this.context = context;
            Propertylist = allproperties;
            for (int i = 0; i < Propertylist.Count; i++)
            {
                // Each PropertyName needs at least one character. Only the first row per character
                // is recorded, and keys are case-sensitive, so "a" and "A" form separate sections.
                if (!alphaIndex.ContainsKey(Propertylist[i].PropertyName.Substring(0, 1)))
                {
                    alphaIndex.Add(Propertylist[i].PropertyName.Substring(0, 1), i);
                }
            }

            sections = new string[alphaIndex.Keys.Count];
            // sections follows the dictionary's key order. GetSectionForPosition assumes start
            // positions rise with the section index, which holds when rows sharing a first
            // character sit together, as in a name-sorted list.
            alphaIndex.Keys.CopyTo(sections, 0);

            sectionObjects = new Java.Lang.Object[sections.Length];

            for (int j = 0; j < sections.Length; j++)
            {
                sectionObjects[j] = new Java.Lang.String(sections[j]);
            }
        }

        public override int Count
        {
            get { return Propertylist.Count; }
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override WOProperty this[int position]
        {
            get { return Propertylist[position]; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var thisProperty = Propertylist[position];

            View view = convertView;
            if (convertView == null || !(convertView is LinearLayout))
                view = context.LayoutInflater.Inflate(Resource.Layout.PropertyRow, parent, false);

            var txtPropertyId = view.FindViewById<TextView>(Resource.Id.txtPropertyId);
            var txtPropertyName = view.FindViewById(Resource.Id.txtPropertyName) as TextView;

            txtPropertyId.SetText(thisProperty.PropertyId, TextView.BufferType.Normal);
            txtPropertyName.SetText(thisProperty.PropertyName, TextView.BufferType.Normal);

            return view;
        }

        public int GetPositionForSection(int sectionIndex)
        {
            return alphaIndex[sections[sectionIndex]];
        }

        /// <summary>
        /// Walks the sections until one starts after the row. For example, Ash, Birch, Bay, Cedar
        /// give A:0, B:1, C:3; position 2 passes A and B, stops at C (3 &gt; 2) and returns 1, the
        /// B section.
        /// </summary>
        public int GetSectionForPosition(int position)
        {
            int prevSection = 0;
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

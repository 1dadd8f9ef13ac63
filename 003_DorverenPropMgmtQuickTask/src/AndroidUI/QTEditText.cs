/*
 * An EditText that sets its font from the TypefacedTextView styleable attribute when created with
 * attributes, defaulting to Roboto-Regular.ttf. The Typeface comes from
 * CommonFunctions.GetTypeFace's cache. Every constructor routes through Init, which does nothing
 * when attrs is null, so a QTEditText built in code keeps the platform font.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Widget;

namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
    public class QTEditText : EditText
    {
        public QTEditText(Context ctxt) : base(ctxt)
        {
            Init(ctxt, null);
        }

        public QTEditText(Context ctxt, IAttributeSet attrs) : base(ctxt, attrs)
        {
            Init(ctxt, attrs);
        }

        public QTEditText(Context ctxt, IAttributeSet attrs, int defStyle) : base(ctxt, attrs, defStyle)
        {
            Init(ctxt, attrs);
        }


        void Init(Context context, IAttributeSet attrs)
        {
            if (attrs != null)
            {
                string name = context.ObtainStyledAttributes(attrs, Resource.Styleable.TypefacedTextView).GetString(0);
                if (name != null)
                {
                    Typeface typeface = CommonFunctions.GetTypeFace(context, name);
                    this.SetTypeface(typeface, TypefaceStyle.Normal);
                }
                else
                {
                    // This may be a default from the current theme
                    Typeface typeface = CommonFunctions.GetTypeFace(context, "Roboto-Regular.ttf");
                    this.SetTypeface(typeface, TypefaceStyle.Normal);
                }
            }
        }

    }
}

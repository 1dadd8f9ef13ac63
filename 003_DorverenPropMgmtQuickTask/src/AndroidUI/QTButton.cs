/*
 * A Button that takes its font name from the TypefacedTextView styleable attribute, falling back
 * to Roboto-Regular.ttf, and loads the font through the cache in CommonFunctions.GetTypeFace. Only
 * the (Context, IAttributeSet) constructor, the one layout inflation uses, applies a font. The
 * other constructors run just the empty Initialize. In the layout designer (IsInEditMode) the font
 * step is skipped.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Widget;

namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
    public class QTButton : Button
    {
        public QTButton(Context context) : base(context)
        {
            Initialize();
            
        }
        public QTButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
            if (this.IsInEditMode)
            {
                return;
            }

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

        public QTButton(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        void Initialize()
        {
        }
    }
}

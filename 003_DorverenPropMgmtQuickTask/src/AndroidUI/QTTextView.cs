/*
 * A TextView whose constructors all run Initialize. Initialize reads a font name from index 0 of
 * the TypefacedTextView styleable and applies it through CommonFunctions.GetTypeFace, or applies
 * Roboto-Regular.ttf when the attribute is absent. Nothing is changed in the layout designer
 * (IsInEditMode) or when the view is built in code without attributes.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Widget;

namespace Dorveren.PropMgmt.QuickTask.AndroidUI {
    public class QTTextView : TextView {
        public QTTextView(Context context) : base(context) {
            Initialize(context, null);
        }

        public QTTextView(Context context, IAttributeSet attrs) : base(context, attrs) {
            Initialize(context, attrs);
        }

        public QTTextView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) {
            Initialize(context, attrs);
        }

        void Initialize(Context context, IAttributeSet attrs) {
            if (this.IsInEditMode) {
                return;
            }

            if (attrs != null) {
                string name = context.ObtainStyledAttributes(attrs, Resource.Styleable.TypefacedTextView).GetString(0);
                if (name != null) {
                    Typeface typeface = CommonFunctions.GetTypeFace(context, name);
                    SetTypeface(typeface, TypefaceStyle.Normal);
                }
                else {
                    // This may be a default from the current theme
                    Typeface typeface = CommonFunctions.GetTypeFace(context, "Roboto-Regular.ttf");
                    SetTypeface(typeface, TypefaceStyle.Normal);
                }
            }
        }


    }
}

/*
 * Text view that loads a font from the app's assets, using the path from the Typeface styleable
 * attribute when XML supplies one and a bundled default otherwise. Every constructor ends in
 * Initialize, which applies the font and keeps the style of any typeface the view already has.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace PogodaTorun.Droid
{
    public class TypefaceTextView : Android.Support.V7.Widget.AppCompatTextView
    {
        private const string defaultFontPath = "Fonts/OpenSans-Regular.ttf";
        private string fontPath;

        public TypefaceTextView(Context context) : base(context)
        {
            Initialize();
        }

        public TypefaceTextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            // Only this two-argument constructor, the one layout inflation uses, reads the custom
            // attribute; the other constructors always get the default font.
            TypedArray styledAttrs = Context.ObtainStyledAttributes(attrs, Resource.Styleable.Typeface, 0, 0);
            try
            {
                fontPath = styledAttrs.GetString(0);
            }
            finally
            {
                // Recycling in finally returns the TypedArray even if reading the attribute
                // throws.
                styledAttrs.Recycle();
            }

            Initialize();
        }

        public TypefaceTextView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        public TypefaceTextView(System.IntPtr javaReference, JniHandleOwnership handle) : base(javaReference, handle)
        {
            Initialize();
        }

        private void Initialize()
        {
            // An unset attribute leaves fontPath null, which falls back to the default path.
            fontPath = fontPath ?? defaultFontPath;

            // An asset path that does not exist makes CreateFromAsset throw.
            Typeface typeface = Typeface.CreateFromAsset(Context.Assets, fontPath);

            // Tests the view's current typeface so that an existing bold or italic style carries
            // over to the loaded font; with no current typeface, Normal is used.
            if (Typeface != null)
            {
                SetTypeface(typeface, Typeface.Style);
            }
            else
            {
                SetTypeface(typeface, TypefaceStyle.Normal);
            }
        }
    }
}

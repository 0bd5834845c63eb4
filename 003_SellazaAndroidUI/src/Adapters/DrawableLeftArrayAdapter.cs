/*
 * Extends the shared list adapter so each row's CheckedTextView also shows an icon on its left.
 * The icon depends on the adapter's type argument: a thermometer for zones, the component's own
 * thumbnail for components, and a hub icon for hubs. Init reads the theme's preferred list item
 * height once. GetView lets the base class inflate the row and set its text, then scales the icon
 * to fit within 80% of that height while keeping its aspect ratio.
 */
using android = global::Android;
using app = global::Android.App;
using content = global::Android.Content;
using net = global::Android.Net;
using text = global::Android.Text;
using util = global::Android.Util;
using widget = global::Android.Widget;
using views = global::Android.Views;
using graphics = global::Android.Graphics;
using drawable = global::Android.Graphics.Drawables;
using os = global::Android.OS;

using system = global::System;
using systemIO = global::System.IO;
using systemLinq = global::System.Linq;
using systemText = global::System.Text;
using systemThreading = global::System.Threading;
using systemThreadingTasks = global::System.Threading.Tasks;

using Common;

namespace Sellaza.AndroidUI.Adapters
{
    class DrawableLeftArrayAdapter<T> : SellazaArrayAdapter<T>
    {
        private const string TAG = "SellazaEnergy.DrawableLeftArrayAdapter";

        /// <summary>
        /// Height in pixels resolved from the theme in Init. It is the basis of the icon size
        /// limit.
        /// </summary>
        private int listPreferredItemHeight;

        public DrawableLeftArrayAdapter(content.Context context, int textViewResourceId, system.Collections.Generic.IList<T> objects)
            : base(context, textViewResourceId, objects)
        {
            Init();
        }

        private void Init()
        {
            util.TypedValue tv = new util.TypedValue();
            util.DisplayMetrics metrics = this.Context.Resources.DisplayMetrics;

            // If the attribute fails to resolve or is not a dimension, the code only logs;
            // GetDimension below still runs on whatever value was returned.
            if (!Context.Theme.ResolveAttribute(android.Resource.Attribute.ListPreferredItemHeight, tv, true))
            {
                util.Log.Info("CheckedArrayAdapter", "Could not resolve");
            }
            if (tv.Type != util.DataType.Dimension)
            {
                util.Log.Info("CheckedArrayAdapter", "Not dimension");
            }

            // GetDimension converts the dimension to pixels with the display metrics, and the cast
            // truncates the fraction.
            listPreferredItemHeight = (int)tv.GetDimension(metrics);
        }

        public override views.View GetView(int position, views.View convertView, views.ViewGroup parent)
        {
            views.View v = base.GetView(position, convertView, parent);

            // The row layout may itself be the CheckedTextView, or it may contain one with the
            // platform text1 id.
            widget.CheckedTextView textView = v as widget.CheckedTextView ?? v.FindViewById<widget.CheckedTextView>(global::Android.Resource.Id.Text1);

            int icon = 0;
            // Compares the type argument itself, not each item's runtime type, so only adapters
            // declared with exactly IZone, IComponent or IHub get these icons.
            if (typeof(T) == typeof(IZone))
            {
                icon = Resource.Drawable.thermo_small;
            }
            else if (typeof(T) == typeof(IComponent))
            {
                icon = ((IComponent)GetItem(position)).GetThumbnail();
            }

            else if (typeof(T) == typeof(IHub))
            {
                icon = Resource.Drawable.hub_small;
            }

            var draw = Context.Resources.GetDrawable(icon);

            // Example, with a preferred height of 160 px, giving a limit of 128. A 64×256 icon
            // (width×height) falls in the first branch: ratio 0.5, drawn 32×128. A 200×300 icon
            // falls in the third branch and is scaled by its taller side: ratio about 0.427, drawn
            // 85×128. An icon with both sides under 128 keeps its intrinsic size.
            double maxIconSide = this.listPreferredItemHeight * 0.8;
            double drawableHeight = draw.IntrinsicHeight;
            double drawableWidth = draw.IntrinsicWidth;
            double ratio = 0;

            if (drawableHeight > maxIconSide && drawableWidth < maxIconSide)
            {
                ratio = maxIconSide / drawableHeight;
                int height = (int)(maxIconSide);
                double width = (drawableWidth * ratio);

                drawableHeight = height;
                drawableWidth = (int)width;
            }
            else if (drawableWidth > maxIconSide && drawableHeight < maxIconSide)
            {
                ratio = maxIconSide / drawableWidth;
                int width = (int)(maxIconSide);
                double height = (drawableHeight * ratio);

                drawableHeight = (int)height;
                drawableWidth = width;
            }
            else if (drawableWidth > maxIconSide && drawableHeight > maxIconSide)
            {
                if (drawableWidth >= drawableHeight)
                {
                    ratio = maxIconSide / drawableWidth;
                }
                else
                {
                    ratio = maxIconSide / drawableHeight;
                }

                var height = (drawableHeight * ratio);
                var width = (drawableWidth * ratio);

                drawableHeight = (int)height;
                drawableWidth = (int)width;
            }

            // SetCompoundDrawables draws the drawable at its own bounds, so the bounds must be set
            // before the drawable is attached.
            using (var rect = new global::Android.Graphics.Rect(0, 0, (int)drawableWidth, (int)drawableHeight))
            {
                draw.Bounds = rect;
            }



            textView.SetCompoundDrawables(draw, null, null, null);
            draw.Dispose();

            // Returns the row after passing it through ChangeFonts, as the base adapter does.
            return v.ChangeFonts();
        }
    }
}

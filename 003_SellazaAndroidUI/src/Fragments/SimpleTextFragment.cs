/*
 * Shows one text centred in a full-size layout, taken either from a string resource id or from a
 * plain string passed to newInstance.
 */
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace Sellaza.AndroidUI.Fragments
{
    public class SimpleTextFragment : Fragment
    {

        public static SimpleTextFragment newInstance(string text)
        {
            var f = new SimpleTextFragment();
            var args = new Bundle();
            args.PutString("text", text);

            f.Arguments = args;
            return f;
        }

        public static SimpleTextFragment newInstance (int textRes)
        {
            var f = new SimpleTextFragment();
            var args = new Bundle();
            args.PutInt("textRes", textRes);

            f.Arguments = args;
            return f;
        }

        public override View OnCreateView(LayoutInflater p0, ViewGroup p1, Bundle p2)
        {
            // A textRes above zero wins. A value of 0, which is the default when only text was
            // stored, falls back to the string argument, which itself defaults to empty.
            int textRes = Arguments.GetInt("textRes", 0);
            var text = textRes > 0 ? Activity.Resources.GetString(textRes) :
                Arguments.GetStringSafe("text", string.Empty);

            LinearLayout layout = new LinearLayout(Activity) {LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent)};
            layout.SetGravity(GravityFlags.Center);

            TextView tv = new TextView(Activity);
            LinearLayout.LayoutParams tvParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
            {
                Gravity = GravityFlags.Center
            };
            tv.LayoutParameters = tvParams;
            // Limits the width to about 20 ems so that longer text wraps onto more lines.
            tv.SetMaxEms(20);
            tv.Gravity = GravityFlags.Center;
            tv.Text = text;

            int paddingPixel = Util.DpToPx(Activity, 20);
            tv.SetPadding(paddingPixel, paddingPixel, paddingPixel, paddingPixel);

            layout.AddView(tv);

            // Only the managed wrappers are released here; the layout still holds the view and
            // params added above.
            tv.Dispose();
            tvParams.Dispose();

            return layout.ChangeFonts();
        }
    }
}

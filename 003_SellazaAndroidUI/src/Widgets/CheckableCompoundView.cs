using Android.Content;
using Android.Widget;

namespace Sellaza.AndroidUI.Widgets
{
    /// <summary>
    /// A list row of an icon followed by a label; the list it sits in keeps its checked state.
    /// </summary>
    public class CheckableCompoundView : LinearLayout
    {
        public ImageView ImageView { get; private set; }
        public TextView TextView { get; private set; }

        public CheckableCompoundView(Context context) : base(context)
        {
            Orientation = Orientation.Horizontal;
            ImageView = new ImageView(context);
            TextView = new TextView(context);
            AddView(ImageView);
            AddView(TextView);
        }
    }
}

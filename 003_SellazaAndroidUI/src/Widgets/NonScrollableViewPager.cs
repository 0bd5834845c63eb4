using Android.Content;
using Android.Support.V4.View;
using Android.Util;
using Android.Views;

namespace Sellaza.AndroidUI.Widgets
{
    /// <summary>
    /// A pager the user cannot swipe: its pages change only when the code sets CurrentItem.
    /// </summary>
    public class NonScrollableViewPager : ViewPager
    {
        public NonScrollableViewPager(Context context) : base(context)
        {
        }

        public NonScrollableViewPager(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            return false;
        }
    }
}

/*
 * Keeps a TextView's text in step with the current page of a ViewPager. It registers itself as the
 * pager's page-change listener, rewrites its text each time a page is selected, and passes every
 * scroll and selection event on to one optional listener. SetViewPager must be called before
 * SetCurrentItem or NotifyDataSetChanged, because both use the pager without a null check.
 */
using Android.Content;
using Android.Util;
using Android.Widget;
using ViewPager = Android.Support.V4.View.ViewPager;
using IOnPageChangeListener = Android.Support.V4.View.ViewPager.IOnPageChangeListener;

namespace Sellaza.AndroidUI.External.ViewPagerIndicator
{
    /// <summary>
    /// Shows the title of the pager's current page, taken from the pager's adapter when it is a
    /// TitleProvider, and follows the pager as its page changes.
    /// </summary>
    public class TitlePageIndicator : TextView, PageIndicator
    {
        private ViewPager m_viewPager;
        private IOnPageChangeListener m_listener;

        public TitlePageIndicator(Context context) : base(context)
        {
        }

        public TitlePageIndicator(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public void SetViewPager(ViewPager view)
        {
            SetViewPager(view, view.CurrentItem);
        }

        public void SetViewPager(ViewPager view, int initialPosition)
        {
            // Unregisters from the previous pager, so a pager that has been swapped out no longer
            // changes this text.
            if (m_viewPager != null)
            {
                m_viewPager.RemoveOnPageChangeListener(this);
            }
            m_viewPager = view;
            m_viewPager.AddOnPageChangeListener(this);
            SetCurrentItem(initialPosition);
        }

        public void SetCurrentItem(int item)
        {
            // The text is refreshed here as well as in OnPageSelected, so it is set even when item
            // is already the current page and no selection event follows.
            m_viewPager.CurrentItem = item;
            NotifyDataSetChanged();
        }

        public void SetOnPageChangeListener(IOnPageChangeListener listener)
        {
            m_listener = listener;
        }

        public void NotifyDataSetChanged()
        {
            var titles = m_viewPager.Adapter as TitleProvider;
            // A null adapter, or one that is not a TitleProvider, makes the as-cast give null, so
            // the text is empty and Count is never read. An empty adapter also gives empty text.
            // With 3 pages and page 1 current, the text is GetTitle(1).
            Text = titles == null || m_viewPager.Adapter.Count == 0 ? string.Empty : titles.GetTitle(m_viewPager.CurrentItem);
        }

        public void OnPageScrollStateChanged(int state)
        {
            if (m_listener != null) m_listener.OnPageScrollStateChanged(state);
        }

        public void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels)
        {
            if (m_listener != null) m_listener.OnPageScrolled(position, positionOffset, positionOffsetPixels);
        }

        public void OnPageSelected(int position)
        {
            // The text is refreshed before forwarding, so the outer listener already sees the new
            // title shown.
            NotifyDataSetChanged();
            if (m_listener != null) m_listener.OnPageSelected(position);
        }
    }
}

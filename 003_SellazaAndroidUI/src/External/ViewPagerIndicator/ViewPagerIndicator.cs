/*
 * Declares the contracts for a page indicator bound to a support-library ViewPager: a per-page
 * title source, the indicator styles, and the binding and notification interface.
 */
using System;
using Android.Content;
using Android.Content.Res;
using Android.Database;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using Android.OS;
using Android.Runtime;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Java.Util;
using IOnPageChangeListener = Android.Support.V4.View.ViewPager.IOnPageChangeListener;
using Boolean = System.Boolean;
using Double = System.Double;
using Exception = System.Exception;
using Int32 = System.Int32;
using Math = Java.Lang.Math;
using Object = System.Object;
using String = System.String;

namespace Sellaza.AndroidUI.External.ViewPagerIndicator
{
    #region TitleProvider
    /// <summary>
    /// Supplies the text for a page, looked up by its pager position.
    /// </summary>
    public interface TitleProvider
    {
        String GetTitle(int position);
    }
    #endregion

    #region PageIndicator
    /// <summary>
    /// None has the value 0, so a default-initialized IndicatorStyle is None.
    /// </summary>
    public enum IndicatorStyle
    {
        None = 0,
        Triangle = 1,
        Underline = 2
    }

    /// <summary>
    /// An indicator is itself a page-change listener. The second SetViewPager overload adds a
    /// starting page position.
    /// </summary>
    public interface PageIndicator : IOnPageChangeListener
    {
        void SetViewPager(global::Android.Support.V4.View.ViewPager view);
        void SetViewPager(global::Android.Support.V4.View.ViewPager view, int initialPosition);
        void SetCurrentItem(int item);
        void SetOnPageChangeListener(IOnPageChangeListener listener);
        void NotifyDataSetChanged();
    }
    #endregion
}

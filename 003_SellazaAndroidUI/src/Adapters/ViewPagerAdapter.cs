/*
 * Supplies the pager with two pages: the home page and the zone overview. Titles come from string
 * resources and sit at the same indexes as their fragments, so index 0 pairs the home title with
 * HomePageFragment and index 1 pairs the zone title with ZoneOverviewFragment.
 */
using System;
using System.Text;

using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using SupportFragment = Android.Support.V4.App.Fragment;
using SupportFragmentManager = Android.Support.V4.App.FragmentManager;
using Sellaza.AndroidUI.Fragments;

using app = global::Android.App;
using graphics = global::Android.Graphics;
using content = global::Android.Content;
using text = global::Android.Text;
using support = global::Android.Support;
using util = global::Android.Util;
using widget = global::Android.Widget;
using views = global::Android.Views;
using media = global::Android.Media;
using net = global::Android.Net;
using provider = global::Android.Provider;
using os = global::Android.OS;

namespace Sellaza.AndroidUI.Adapters
{
    public class ViewPagerAdapter : SellazaViewPagerAdapter
    {
        public ViewPagerAdapter(Context c, SupportFragmentManager fm) : base(fm)
        {
            // Titles and Fragments must stay in the same order and of equal length, since one
            // index selects both.
            Titles = new string[] { c.GetString(Resource.String.home_page_menu), c.GetString(Resource.String.zone_overview_menu) };

            Fragments = new SupportFragment[] { HomePageFragment.NewInstance(), ZoneOverviewFragment.NewInstance() };
        }
    }
}

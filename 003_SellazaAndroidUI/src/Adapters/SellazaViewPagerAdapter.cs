/*
 * Pages fragments in a ViewPager from two parallel lists, one of fragments and one of titles, and
 * supplies each page's title through TitleProvider. Adding and removing keep both lists in step by
 * index, and a title doubles as the tag used to look a fragment up.
 */
using System.Collections.Generic;
using Android.Support.V4.App;
using Sellaza.AndroidUI.External.ViewPagerIndicator;

namespace Sellaza.AndroidUI.Adapters
{
    public class SellazaViewPagerAdapter : FragmentPagerAdapter, TitleProvider
    {
        protected IList<Fragment> Fragments;
        protected IList<string> Titles;

        public SellazaViewPagerAdapter (FragmentManager p0, IList<Fragment> fragments, IList<string> tags) : base (p0)
        {
            Fragments = fragments;
            this.Titles = tags;
        }
        public SellazaViewPagerAdapter (FragmentManager p0) : base (p0)
        {
        }
        public SellazaViewPagerAdapter (System.IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base (handle, transfer)
        {
        }

        public void AddFragment(Fragment f, string title)
        {
            Fragments.Add(f);
            Titles.Add(title);   
        }

        /// <summary>
        /// Throws if f is not in the list, because IndexOf then returns -1 and RemoveAt rejects it.
        /// </summary>
        public void RemoveFragment(Fragment f)
        {
            var i = Fragments.IndexOf(f);
            Fragments.RemoveAt(i);
            Titles.RemoveAt(i);
        }

        /// <summary>
        /// Returns the first fragment whose title equals tag, or null when none does.
        /// </summary>
        public Fragment GetFragmentByTag(string tag)
        {
            for (int i = 0; i < Titles.Count; i++)
            {
                if (Titles[i] == tag)
                {
                    return Fragments[i];
                }
            }

            return null;
        }

        public override int Count => Fragments.Count;
         
        public override Fragment GetItem (int p0)
        {
            return Fragments[p0];
        }

        public string GetTitle(int position) { return Titles[position]; }
    }
}

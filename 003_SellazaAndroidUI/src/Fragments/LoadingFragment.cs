/*
 * Fragment that only inflates the fragment_loading layout, without attaching it to the container
 * itself.
 */
using Android.OS;
using Android.Support.V4.App;
using Android.Views;

namespace Sellaza.AndroidUI.Fragments
{
    public class LoadingFragment : Fragment
    {
        public static LoadingFragment NewInstance()
        {
            return new LoadingFragment();
        }

        public override View OnCreateView(LayoutInflater p0, ViewGroup p1, Bundle p2)
        {
            return p0.Inflate(Resource.Layout.fragment_loading, p1, false);
        }
    }
}

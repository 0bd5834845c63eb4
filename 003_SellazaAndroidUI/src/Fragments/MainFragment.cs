/*
 * Hosts the main screen in one of two layout variants: with a main_pager view it shows pages
 * through a ViewPager and title indicator, and without one it places the home page and zone
 * overview fragments side by side as child fragments. The current page is saved through
 * SettingsManager while scrolling and on destroy, and restored on resume. Resume also shows
 * one-time first-launch toasts and the encryption notice.
 */
namespace Sellaza.AndroidUI.Fragments {
	using System.Linq;
	using Android.OS;
	using Android.Runtime;
	using Android.Support.V4.App;
	using Android.Support.V4.View;
	using Android.Views;
	using External.ViewPagerIndicator;
	using Sellaza.AndroidUI.Adapters;
	using Widget = global::Android.Widget;

	/// <summary>
	/// The base fragment for most of the screen. Includes the title indicator.
	/// </summary>
	public class MainFragment : Fragment {

		const string ENCRYPTION_DIALOG_TAG = "encryption_dialog";

		const string TAG = "SellazaEnergy.MainFragment";

		ViewPager m_pager;

		public MainFragment (System.IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) { }

		public MainFragment () { }

		public static MainFragment NewInstance ()
		{
			return new MainFragment ();
		}

		public override View OnCreateView (LayoutInflater p0, ViewGroup p1, Bundle p2)
		{
			View view = p0.Inflate (Resource.Layout.main, p1, false);

			// A layout without the pager gets both child fragments at once, tagged "hpf" and
			// "zof".
			if (view.FindViewById<ViewPager> (Resource.Id.main_pager) == null) {

				HomePageFragment homeFragment = HomePageFragment.NewInstance ();
				ZoneOverviewFragment zoneFragment = ZoneOverviewFragment.NewInstance ();

				FragmentTransaction ft = ChildFragmentManager.BeginTransaction ();
				ft.Replace (Resource.Id.main_homepage_container, homeFragment, "hpf");
				ft.Replace (Resource.Id.main_zone_container, zoneFragment, "zof");
				ft.Commit ();
			} else {
				m_pager = view.FindViewById<ViewPager> (Resource.Id.main_pager);
				ViewPagerAdapter pagerAdapter = new ViewPagerAdapter (Activity, ChildFragmentManager);

				m_pager.Adapter = pagerAdapter;
				TitlePageIndicator titleIndicator = view.FindViewById<TitlePageIndicator> (Resource.Id.main_pagerIndicator);

				titleIndicator.SetTypeface (Util.tf);
				titleIndicator.SetViewPager (m_pager);

				// Removing before adding keeps one handler even if the view is created again for
				// the same pager.
				m_pager.PageScrolled -= m_pager_PageScrolled;
				m_pager.PageScrolled += m_pager_PageScrolled;
			}

			return view;
		}

		void m_pager_PageScrolled (object sender, ViewPager.PageScrolledEventArgs e)
		{
			// Saves on every scroll callback, so the stored page tracks the pager continuously.
			SettingsManager.Instance.SetMainViewPage (Activity, m_pager.CurrentItem);
		}

		public override void OnResume ()
		{
			base.OnResume ();
			if (m_pager != null) {
				// Only the pager variant restores the page; m_pager stays null in the side-by-side
				// layout.
				m_pager.CurrentItem = SettingsManager.Instance.GetMainViewPage (Activity);
			}

			if (SettingsManager.Instance.GetIsFirstLaunch (Activity)) {
				Widget.Toast.MakeText (Activity, Resource.String.reminder_help, Widget.ToastLength.Long).Show ();
				Widget.Toast.MakeText (Activity, Resource.String.app_long_vector_images, Widget.ToastLength.Long).Show ();
				// The flag is cleared after showing both toasts, so they appear only on the first
				// resume.
				SettingsManager.Instance.SetIsFirstLaunch (Activity, false);
			}

			if (SettingsManager.Instance.GetNotifyEncryption (Activity) && !SettingsManager.Instance.GetClientKey (Activity).SequenceEqual (new byte[16])) {
				ShowEncryptionDialog ();
				// Clearing the flag right after showing makes the notice appear only once.
				SettingsManager.Instance.SetNotifyEncryption (Activity, false);
			}
		}

		public override void OnDestroy ()
		{
			// When the fragment is being removed the saved page resets to 0; otherwise, such as on
			// recreation, the current page is kept.
			if (IsRemoving) {
				SettingsManager.Instance.SetMainViewPage (Activity, 0);
			} else if (m_pager != null) {
				SettingsManager.Instance.SetMainViewPage (Activity, m_pager.CurrentItem);
			}
			base.OnDestroy ();
		}

		public void ShowEncryptionDialog ()
		{
			SellazaAlertDialogFragment encryptionDialog =
				SellazaAlertDialogFragment.NewInstance (Resource.String.encryption_enabled_title,
					Resource.String.encryption_enabled_message,
					Resource.String.agree_and_continue_button);
			FragmentTransaction ft = ChildFragmentManager.BeginTransaction ();
			encryptionDialog.Show (ft, ENCRYPTION_DIALOG_TAG);
		}
	}
}

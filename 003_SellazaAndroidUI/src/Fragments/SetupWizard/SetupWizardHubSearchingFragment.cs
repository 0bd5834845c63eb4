/*
 * Lists hubs found by the BonGiornoWrapper singleton and lets the user pick one or add one by
 * hand. Searching runs only while the fragment is resumed, and a Wi‑Fi multicast lock is taken
 * before StartSearch and released after StopSearch. Each HubFound event refreshes the list on the
 * UI thread and hides the progress view. A tapped row goes to the host ISetupWizardActivity, and
 * the manual button opens a verification dialog.
 */
using System.Linq;

using Sellaza.AndroidUI.Adapters;

using System;

using Android.Content;
using Android.Net.Wifi;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;

using BusinessLogic;

using Android.Support.V4.App;

namespace Sellaza.AndroidUI.Fragments.SetupWizard
{
	class SetupWizardHubSearchingFragment : Fragment
	{
		const string TAG = "SellazaEnergy.HubSearchingFragment";
		const string tag_verify = "tag_verify";

		/// <summary>
		/// Built over BonGiornoWrapper.Instance.Results; HubFound carries no data and only tells
		/// this adapter to redraw.
		/// </summary>
		HubSearchListAdapter m_adapter;
		ListView m_listView;
		/// <summary>
		/// Android drops incoming Wi‑Fi multicast packets unless a MulticastLock is held, so one is
		/// kept while searching.
		/// </summary>
		WifiManager.MulticastLock m_multicastLock;
		ISetupWizardActivity m_parentActivity;
		ViewGroup m_progressView;

		public static SetupWizardHubSearchingFragment NewInstance()
		{
			return new SetupWizardHubSearchingFragment();
		}

		#region Fragment life cycle
		public override void OnAttach(Android.App.Activity p0)
		{
			base.OnAttach(p0);

			m_parentActivity = (ISetupWizardActivity)p0;
		}

		public override void OnDetach()
		{
			base.OnDetach();

			m_parentActivity = null;
		}

		public override View OnCreateView(LayoutInflater p0, ViewGroup p1, Bundle p2)
		{
			HasOptionsMenu = true;

			var view = p0.Inflate(Resource.Layout.SetupWizardHubSearchingLayout, p1, false);

			// -1 means no saved row; OnSaveInstanceState writes a position only when a row was
			// selected.
			var selectedPosition = -1;

			if (p2 != null)
			{
				selectedPosition = p2.GetInt("selectedPosition", -1);
			}

			view.FindViewById<Button>(Resource.Id.setup_wizard_hub_searching_manual_add_btn).Click += manualAddBtn_Click;
			m_progressView = view.FindViewById<ViewGroup>(Resource.Id.setup_wizard_hub_searching_progress_view);
			m_listView = view.FindViewById<ListView>(Resource.Id.setup_wizard_hub_searching_list);
			m_listView.Adapter = m_adapter = new HubSearchListAdapter(Activity, BonGiornoWrapper.Instance.Results);
			m_listView.ChoiceMode = ChoiceMode.Single;
			// Shown in place of the list while the adapter has no rows.
			m_listView.EmptyView = view.FindViewById<TextView>(Resource.Id.setup_wizard_hub_searching_no_hubs_label);
			m_listView.ItemClick += listViewItemClick;

			if (selectedPosition > -1)
			{
				m_listView.SetSelection(selectedPosition);
			}

			// Removed again in OnDestroyView, because the handler uses views from this layout.
			BonGiornoWrapper.Instance.HubFound += BonGiorno_HubFound;
			
			return Util.ChangeFonts(view);
		}

		public override void OnResume()
		{
			base.OnResume();

			// The lock is taken before StartSearch, and in OnPause StopSearch runs before the
			// release, so the search never runs while this fragment has released its lock.
			acquireMulticastLock();

			BonGiornoWrapper.Instance.StartSearch();
		}

		public override void OnPause()
		{
			base.OnPause();

			BonGiornoWrapper.Instance.StopSearch();

			releaseMulticastLock();
		}

		public override void OnDestroyView()
		{
			base.OnDestroyView();

			BonGiornoWrapper.Instance.HubFound -= BonGiorno_HubFound;
		}

		public override void OnSaveInstanceState(Bundle p0)
		{
			base.OnSaveInstanceState(p0);

			if (m_listView.SelectedItemPosition > AdapterView.InvalidPosition)
			{
				p0.PutInt("selectedPosition", m_listView.SelectedItemPosition);
			}
		}
		#endregion

		#region Options menu
		public override void OnCreateOptionsMenu(IMenu p0, MenuInflater p1)
		{
			p1.Inflate(Resource.Menu.MenuHelp, p0);
			
			base.OnCreateOptionsMenu(p0, p1);
		}

		public override bool OnOptionsItemSelected(IMenuItem p0)
		{
			if (p0.ItemId == Resource.Id.menu_help)
			{
				Intent i = new Intent(Activity, typeof(HelpActivity));
                i.PutExtra("url", SharedUtils.UserGuideUrls.SystemSetup);
                StartActivity(i);
				return true;
			}

			return base.OnOptionsItemSelected(p0);
		}
		#endregion

		#region Private methods
		private void acquireMulticastLock()
		{
			// A lock left from an earlier OnResume, released in OnPause, is acquired again;
			// otherwise a new one is made. With no WifiManager only a log line is written, and the
			// search still starts.
			if (m_multicastLock != null && !m_multicastLock.IsHeld)
			{
				m_multicastLock.Acquire();
			}
			else
			{
				var wifi = (WifiManager)Activity.GetSystemService(Context.WifiService);

				if (wifi != null)
				{
					m_multicastLock = wifi.CreateMulticastLock("sellaza_mcl");
					m_multicastLock.Acquire();
					Log.Info(TAG, "Got multicast lock");
				}
				else
				{
					Log.Info(TAG, "Unable to get WifiManager service");
				}
			}
		}

		private void releaseMulticastLock()
		{
			// IsHeld is checked first, so a pause with no lock, or a repeated release, does
			// nothing.
			if (m_multicastLock != null && m_multicastLock.IsHeld)
			{
				m_multicastLock.Release();
			}
		}
		#endregion

		#region Event handlers
		private void manualAddBtn_Click(object sender, EventArgs e)
		{
			// show dialog to verify connection
			var ft = ChildFragmentManager.BeginTransaction();
			// Hosted by the child fragment manager under tag_verify, so it belongs to this
			// fragment.
			VerifyOrionHubDialogFragment.NewInstance().Show(ft, tag_verify);
		}
        
        private void listViewItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            var result = m_adapter.GetItem(e.Position);
            m_parentActivity.OnDiscoverResultSelected(result);
        }

		void BonGiorno_HubFound(object sender, EventArgs e)
		{
			Log.Info(TAG, string.Format("BonGiorno_HubFound: adapter.Count={0}, BGW.Results.Count={1}", m_listView.Adapter.Count, BonGiornoWrapper.Instance.Results.Count()));
			// HubFound may arrive off the UI thread, so the adapter and progress view are changed
			// only inside RunOnUiThread. The progress view is hidden on the first hit and stays
			// hidden.
			Activity.RunOnUiThread(() => 
				{
					m_adapter.NotifyDataSetChanged();

					if (m_progressView.Visibility != ViewStates.Invisible) m_progressView.Visibility = ViewStates.Invisible;
				});
		}
		#endregion
	}
}

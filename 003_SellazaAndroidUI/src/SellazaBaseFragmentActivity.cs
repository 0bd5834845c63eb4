using System;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Android.Content;
using Sellaza.AndroidUI.Interfaces;

namespace Sellaza.AndroidUI
{
    /// <summary>
    /// Base for app activities: OnCreate and OnResume are sealed, so subclasses use the Conditional
    /// hooks, which run only when the state handler allows it.
    /// </summary>
    public abstract class SellazaBaseFragmentActivity : AppCompatActivity
    {
        int mMenuId = -1;
        View customView;
        TextView titleView;
        Action homeAction;
		protected FrameworkStateHandlerBase frameworkStateHandler;

        public int MenuId { get { return mMenuId; } set { mMenuId = value; } }

		public FrameworkStateHandlerBase FrameworkStateHandler { get { return frameworkStateHandler; } }

        protected sealed override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

			frameworkStateHandler = CreateFrameworkStateHandler();
			// A false result means the handler already redirected (for example to the loading
			// screen), so this activity just finishes.
			if (!frameworkStateHandler.OnCreate())
			{
				Finish();
				return;
			}

            // Action bar setup failures are ignored so the activity still opens without the custom
            // title bar.
            try
            {
                if (customView == null)
				{
					customView = LayoutInflater.Inflate(Resource.Layout.view_actionbar_titlebar, null);
					titleView = customView.FindViewById<TextView>(Resource.Id.titleTextView);
                }

                Util.ChangeFonts(customView);
                SupportActionBar.SetDisplayShowCustomEnabled(true);
                SupportActionBar.CustomView = customView;
                SupportActionBar.Title = "";
            }
            catch (System.Exception)
            {
            }

            ConditionalOnCreate(savedInstanceState);
        }

        protected virtual void ConditionalOnCreate(Bundle savedInstanceState)
        {

        }

        protected override void OnStart()
        {
            base.OnStart();
			frameworkStateHandler.OnStart();
        }

        protected sealed override void OnResume()
        {
			base.OnResume();

			// Same rule as OnCreate: ConditionalOnResume runs only if the state handler lets the
			// activity continue.
			if (!frameworkStateHandler.OnResume())
			{
				Finish();
				return;
			}

			ConditionalOnResume();
        }

        protected virtual void ConditionalOnResume()
        {

        }

        protected override void OnPause()
        {
            base.OnPause();
			frameworkStateHandler.OnPause();
        }

        protected override void OnStop()
        {
            // The handler unhooks hub events before the base stop runs.
            frameworkStateHandler.OnStop();
            base.OnStop();
        }

        protected override void OnDestroy()
        {
			frameworkStateHandler.OnDestroy();
            base.OnDestroy();

            if (SupportActionBar != null)
                SupportActionBar.Dispose();

            if (titleView != null)
                titleView.Dispose();

            if (customView != null)
                customView.Dispose();

            titleView = null;
            customView = null;
        }

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			// MenuId stays -1 unless a subclass sets it, in which case no menu is inflated.
			if (MenuId > -1)
				MenuInflater.Inflate(MenuId, menu);

			frameworkStateHandler.OnCreateOptionsMenu(menu);

			return base.OnCreateOptionsMenu(menu);
		}

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Without a home action the press is left to the base handling.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                if (homeAction != null)
                {
                    homeAction();
                    return true;
                }
            }

            return base.OnOptionsItemSelected(item);
        }
    
		/// <summary>
		/// Used to submit a lambda action that is invoked when the user presses the home button in the top left corner in the action bar.
		/// Used for example if you wan't to be able to go back in the navigation hirarchy.
		/// </summary>
        public void AddHomeAction()
		{
            SupportActionBar.SetHomeButtonEnabled(true);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            // Home returns to MainActivity, clearing activities above it, and closes this one.
            var homeIntent = new Intent(this, typeof(MainActivity));
            homeIntent.AddFlags(ActivityFlags.ClearTop);
			homeAction = () => 
			{
				StartActivity(homeIntent);
				Finish();
			};
		}

        /// <summary>
        /// Used to submit a lambda action that is invoked when the user presses the home button in the top left corner in the action bar.
        /// Used for example if you wan't to be able to go back in the navigation hirarchy.
        /// </summary>
        /// <param name="i">Intent to start.</param>
        public void AddHomeActionIntent(Intent i)
        {
            SupportActionBar.SetHomeButtonEnabled(true);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            homeAction = () =>
            {
                StartActivity(i);
                Finish();
            };
        }

		/// <summary>
		/// Used to submit a lambda action that is invoked when the user presses the home button in the top left corner in the action bar.
		/// Used for example if you wan't to be able to go back in the navigation hirarchy.
		/// </summary>
		/// <param name="callback">Action.</param>
		public void AddHomeAction(Action callback)
        {
            SupportActionBar.SetHomeButtonEnabled(true);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                                    
            homeAction = callback;
        }

        protected void SetActionBarTitle(int titleRes)
        {
            SetActionBarTitle(Resources.GetString(titleRes));
        }

        protected void SetActionBarTitle(string title)
        {
            if (titleView != null)
                titleView.Text = title;
        }

       protected void StartMainActivity(bool showErrorDialogImmediately = false)
		{
			frameworkStateHandler.StartLoadingActivity(showErrorDialogImmediately);
		}

		protected virtual FrameworkStateHandlerBase CreateFrameworkStateHandler()
		{
			return new FrameworkStateHandlerBase(this);
		}
	}
}

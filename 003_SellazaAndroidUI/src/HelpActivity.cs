/*
 * Screen that shows a help page in a WebView, loading the URL from the "url" intent extra. Two
 * nested clients share one progress bar. The chrome client updates its value, and the view client
 * shows it at page start, hides it at page finish and routes link clicks. PDF links go to an
 * external viewer, while other links stay in the WebView. Back walks the WebView history first,
 * and WebView state is saved and restored when the activity is recreated.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Support.V4.App;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Sellaza.AndroidUI.Interfaces;

namespace Sellaza.AndroidUI
{
    [Activity]
	public class HelpActivity : SellazaBaseFragmentActivity
	{
        private const string TAG = "SellazaEnergy.HelpActivity";

		private class MyWebChromeClient : WebChromeClient
		{
			private readonly ProgressBar m_progressBar;

			public MyWebChromeClient(ProgressBar progressBar)
			{
				m_progressBar = progressBar;
			}

			public override void OnProgressChanged(WebView view, int newProgress)
			{
				base.OnProgressChanged(view, newProgress);
				m_progressBar.Progress = newProgress;
			}
		}

		private class MyWebViewClient : WebViewClient
		{
			private readonly ProgressBar m_progressBar;
			public MyWebViewClient(ProgressBar progressBar)
			{
				m_progressBar = progressBar;
			}

			public override void OnPageFinished(Android.Webkit.WebView view, string url)
			{
				base.OnPageFinished(view, url);

				m_progressBar.Visibility = ViewStates.Gone;
			}

			public override void OnPageStarted(WebView view, string url, Bitmap favicon)
			{
				base.OnPageStarted(view, url, favicon);

				m_progressBar.Visibility = ViewStates.Visible;
			}

			public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, string url)
			{
				// Matching is on the lowercased ending of the whole URL, so a PDF link followed by
				// a query string loads in the WebView instead.
				if (url.ToLower().EndsWith(".pdf"))
				{
					var intent = new Intent(Intent.ActionView);
					intent.SetDataAndType(Android.Net.Uri.Parse(url), "application/pdf");

					try
					{
						view.Context.StartActivity(intent);
					}
					catch (ActivityNotFoundException)
					{
						// With no app registered for application/pdf, the same URL is opened in
						// the WebView behind an online document-viewer prefix.
						Log.Info(HelpActivity.TAG, "WARNING: User does not have a pdf viewer installed");
						var prefix = "https://docs.google.com/viewer?url=";
						view.LoadUrl(prefix + url);
					}
				}
				else
				{
					// Show all other urls in our webview
					view.LoadUrl(url);
				}

				// Returning true tells the WebView the URL was handled here, since every branch
				// either loads it or hands it off.
				return true;
			}
		}

		ProgressBar m_progressBar;
		WebView m_webView;

        protected override void ConditionalOnCreate(Bundle bundle)
        {
			base.ConditionalOnCreate(bundle);
			SetActionBarTitle(Resource.String.actionbar_help);
			AddHomeAction();

            SetContentView(Resource.Layout.activity_help);
            m_progressBar = FindViewById<ProgressBar>(Resource.Id.progressBar1);
            m_webView = FindViewById<WebView>(Resource.Id.webView);

			m_webView.SetWebViewClient(new MyWebViewClient(m_progressBar));
			m_webView.SetWebChromeClient(new MyWebChromeClient(m_progressBar));
			m_webView.Settings.JavaScriptEnabled = true;

            // On recreation the page comes back through OnRestoreInstanceState, so the URL is
            // loaded only on first creation. A missing or empty URL calls StartMainActivity, which
            // starts LoadingActivity and finishes this screen.
            if (bundle == null)
            {
                string url = Intent.GetStringExtra("url");
                Log.Info(TAG, "Loading url: " + url);

                if (string.IsNullOrEmpty(url))
                {
                    StartMainActivity();
                    return;
                }
                else
                {
                    m_webView.LoadUrl(url);
                }

            }
        }

        public override void OnBackPressed()
        {
            if (m_webView != null && m_webView.CanGoBack())
                m_webView.GoBack();
            else
                base.OnBackPressed();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
				// Handled here before the base class sees the home item: it clears back to
				// MainActivity and finishes this screen.
				var intent = new Intent(this, typeof(MainActivity));
                intent.AddFlags(ActivityFlags.ClearTop);
                StartActivity(intent);
                Finish();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            m_webView.SaveState(outState);
        }

        protected override void OnRestoreInstanceState(Bundle savedInstanceState)
        {
            base.OnRestoreInstanceState(savedInstanceState);

            m_webView.RestoreState(savedInstanceState);
        }
    }
}

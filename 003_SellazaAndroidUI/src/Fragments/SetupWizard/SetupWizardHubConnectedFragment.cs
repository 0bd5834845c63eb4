/*
 * Shows which hub was connected by formatting the EndPoint's HubSn into a label. EndPoint can be
 * set before or after the view exists. OnCreateView formats whatever is stored, or an empty string
 * when nothing is, and a later set updates the label.
 */
using System;

using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

using Common;

using BusinessLogic;

using Android.Support.V4.App;

namespace Sellaza.AndroidUI.Fragments.SetupWizard
{
	class SetupWizardHubConnectedFragment : Fragment
	{
		TextView m_connectedHubLabel;
		EndPoint m_endPoint;

		public EndPoint EndPoint 
		{
			get
			{
				return m_endPoint;
			}

			set
			{
				m_endPoint = value;

				// The label exists only after OnCreateView. The update is posted to the UI thread,
				// so the setter can be called from a background thread.
				if (m_connectedHubLabel != null)
				{
					// update text
					Activity.RunOnUiThread(() => { m_connectedHubLabel.Text = string.Format(Resources.GetString(Resource.String.SetupWizardHubConnectedConnectedToHubLabel), m_endPoint.HubSn.GetFormattedSerialNumber()); });
				}
			}
		}
		/// <summary>
		/// Only stored here; nothing in this class reads it.
		/// </summary>
		public byte[] EncKey { get; set; }

		public static SetupWizardHubConnectedFragment NewInstance()
		{
			SetupWizardHubConnectedFragment f = new SetupWizardHubConnectedFragment();

			Bundle args = new Bundle();
			f.Arguments = args;

			return f;
		}

		public override View OnCreateView(LayoutInflater p0, ViewGroup p1, Bundle p2)
		{
			View v = p0.Inflate(Resource.Layout.SetupWizardHubConnectedLayout, p1, false);

			m_connectedHubLabel = v.FindViewById<TextView>(Resource.Id.setup_wizard_hub_connected_connected_hub_label);
			m_connectedHubLabel.Text = string.Format(Resources.GetString(Resource.String.SetupWizardHubConnectedConnectedToHubLabel), (m_endPoint != null ? m_endPoint.HubSn : string.Empty).GetFormattedSerialNumber());
			
			return Util.ChangeFonts(v);
		}
	}
}

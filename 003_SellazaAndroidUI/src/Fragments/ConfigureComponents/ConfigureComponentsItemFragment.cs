/*
 * Shows one component's setup page: its position out of the total, its icon, its Snr and an
 * editable name, plus zone spinners fed by the host activity's adapter. The host is reached
 * through IConfigureComponentActivity between OnAttach and OnDetach. It supplies both the
 * component, looked up by position, and the zone adapter, so OnCreateView needs it attached. For
 * SellazaSenseBox components the plain zone spinner is hidden, and a global or local control
 * choice with its own spinners and temperature checkboxes is used instead. TrySave validates the
 * name and the zone, writes the name onto the component, and hands the zone, checkbox states and
 * control mode to the current zone logic.
 */
using System;
using System.Linq.Expressions;
using Android.Content;
using Android.Graphics.Drawables.Shapes;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;

using Sellaza.AndroidUI.Adapters;

using Common;
using Common.Enums;

using BusinessLogic;

using Android.Support.V4.App;

namespace Sellaza.AndroidUI.Fragments.ConfigureComponents
{
	class ConfigureComponentsItemFragment : Fragment
	{
		/// <summary>
		/// Host activity, set in OnAttach by a hard cast and cleared in OnDetach, so the host must
		/// implement IConfigureComponentActivity.
		/// </summary>
		IConfigureComponentActivity callback;

		IComponent			m_component;
		RadioButton			m_globalControlRadioBtn, m_localControlRadioBtn;
		LinearLayout		m_globalLayout, m_localLayout;
		EditText			m_nameInput;
		Spinner				m_zoneSpinner, m_globalSwitchZoneSpinner, m_localSwitchZoneSpinner;
		CheckBox			m_globalTempChkBox, m_localTempChkBox;
		/// <summary>
		/// True when the local-control radio button is checked. Only the SenseBox radio handler
		/// sets it, so other products always save with it false.
		/// </summary>
		bool				m_isSwitchLocal;

		public string ComponentName
		{
			get
			{
				// Reads the name view fresh from View, so this works only while the fragment's
				// view exists. The wrapper is the one m_nameInput holds, so it is not disposed.
				EditText editText = View.FindViewById<EditText>(Resource.Id.configure_unit_component_name);
				return editText.Text;
			}
		}

		#region Public methods
		/// <summary>
		/// Arguments live in the fragment's Bundle, so they survive recreation.
		/// initialZoneSpinnerPos is the starting item of every spinner that populateZoneSpinner
		/// fills.
		/// </summary>
		public static ConfigureComponentsItemFragment NewInstance(int position, int max, int initialZoneSpinnerPos)
		{
			ConfigureComponentsItemFragment f = new ConfigureComponentsItemFragment();

			Bundle args = new Bundle();
			args.PutInt("pos", position);
			args.PutInt("max", max);
			args.PutInt("initialZoneSpinnerPos", initialZoneSpinnerPos);
			f.Arguments = args;

			return f;
		}

		/// <summary>
		/// Without initialZoneSpinnerPos, populateZoneSpinner falls back to position 0.
		/// </summary>
		public static ConfigureComponentsItemFragment NewInstance(int position, int max)
		{
			ConfigureComponentsItemFragment f = new ConfigureComponentsItemFragment();
			
			Bundle args = new Bundle();
			args.PutInt("pos", position);
			args.PutInt("max", max);
			f.Arguments = args;
			
			return f;
		}
		#endregion

		#region Fragment life cycle
		public override void OnAttach(Android.App.Activity p0)
		{
			base.OnAttach(p0);

			callback = (IConfigureComponentActivity)p0;
		}

		public override void OnDetach()
		{
			base.OnDetach();

			callback = null;
		}

		public override View OnCreateView(LayoutInflater p0, ViewGroup p1, Bundle p2)
		{
		    // Reset on each new view, so the control mode starts as global until the radio handler
		    // changes it.
		    m_isSwitchLocal = false;
		    
			HasOptionsMenu = true;

			// pos is zero-based and the label shows pos + 1, so pos 0 with max 3 formats as 1 and
			// 3.
			var pos = Arguments.GetInt("pos");
			var max = Arguments.GetInt("max");

			m_component = callback.GetComponent(pos);


            View v = p0.Inflate(Resource.Layout.ConfigureComponentItem, p1, false);
			m_nameInput = v.FindViewById<EditText>(Resource.Id.configure_unit_component_name);
			m_zoneSpinner = v.FindViewById<Spinner>(Resource.Id.configure_unit_global_zone_spinner);
			m_globalSwitchZoneSpinner = v.FindViewById<Spinner>(Resource.Id.configure_unit_global_zone_spinner_clock);
			m_localSwitchZoneSpinner = v.FindViewById<Spinner>(Resource.Id.configure_unit_local_zone_spinner_clock);
			var radioGroupControlBy = v.FindViewById<RadioGroup>(Resource.Id.configure_unit_unit_control_radio_btns);
			m_globalControlRadioBtn = v.FindViewById<RadioButton>(Resource.Id.configure_unit_unit_by_global_control_radio_btn);
			m_localControlRadioBtn = v.FindViewById<RadioButton>(Resource.Id.configure_unit_unit_by_local_control_radio_btn);
			m_globalLayout = v.FindViewById<LinearLayout>(Resource.Id.configure_unit_unit_by_global_control_layout);
			m_localLayout = v.FindViewById<LinearLayout>(Resource.Id.configure_unit_unit_by_local_control_layout);
			m_globalTempChkBox = v.FindViewById<CheckBox>(Resource.Id.configure_unit_common_zone_temp_chk_box);
			m_localTempChkBox = v.FindViewById<CheckBox>(Resource.Id.configure_unit_unit_by_local_control_time_zone_chk_box);

			// configure views
            v.FindViewById<TextView>(Resource.Id.configure_unit_position_label).Text = string.Format(Resources.GetString(Resource.String.ConfigureComponents_Item_PositionLabel), pos + 1, max);
			v.FindViewById<ImageView>(Resource.Id.configure_unit_icon).SetImageResource(m_component.GetImage());
            v.FindViewById<TextView>(Resource.Id.configure_unit_snr_label).Text = string.Format(Resources.GetString(Resource.String.ConfigureComponents_Item_SnrLabel), m_component.Snr);

			// Caps the typed name at 25 characters; ValidateName still checks its content.
			m_nameInput.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(25) });

			populateZoneSpinner(m_zoneSpinner);

			// SenseBox layout: the plain zone label and spinner are hidden and the radio group and
			// global layout are shown. The global spinner is dimmed to 0.3 alpha until its
			// temperature checkbox is ticked.
			if (m_component.ProductName == ComponentProductName.SellazaSenseBox)
			{
				var titleZoneLabel = v.FindViewById<TextView>(Resource.Id.configure_unit_zone_label);

				populateZoneSpinner(m_globalSwitchZoneSpinner);
				populateZoneSpinner(m_localSwitchZoneSpinner);

				if (titleZoneLabel != null) titleZoneLabel.Visibility = ViewStates.Gone;
				m_zoneSpinner.Visibility = ViewStates.Gone;

				m_globalLayout.Visibility = ViewStates.Visible;
				radioGroupControlBy.Visibility = ViewStates.Visible;
				m_globalSwitchZoneSpinner.Alpha = 0.3f;

				// Wired only for SenseBox, so for other products neither m_isSwitchLocal nor the
				// spinner alpha ever changes.
				radioGroupControlBy.CheckedChange += toggleBetweenLocalAndGlobalRadioButton;
				m_globalTempChkBox.CheckedChange += useAsTempInZoneCheckBoxChanged;
			}

			return Util.ChangeFonts(v);
		}

		void populateZoneSpinner(Spinner spinner)
		{
			// All spinners share one adapter, so the same position means the same zone in each;
			// SelectZoneAtPosition relies on this.
			spinner.Adapter = callback.Adapter;
			spinner.SetSelection(Arguments.GetInt("initialZoneSpinnerPos", 0));
			// Every touch also reaches spinnerTouch, which can open the zone chooser dialog.
			spinner.Touch += spinnerTouch;
		}

		void spinnerTouch(object sender, View.TouchEventArgs e)
		{
			// The global switch spinner does nothing while its temperature checkbox is clear,
			// matching its dimmed alpha.
			if (((Spinner) sender).Id == m_globalSwitchZoneSpinner.Id && m_globalTempChkBox.Checked == false)
			{
				return;
			}

			// A tap sends a down and an up event, so reacting only to Up opens one dialog per tap.
			if (e.Event.Action != MotionEventActions.Up)
			{
				return;
			}

			var ft = ChildFragmentManager.BeginTransaction();
			ZoneChooserDialogFragment.NewInstance().Show(ft, "tag_zone_chooser");
		}

		private void useAsTempInZoneCheckBoxChanged(object sender, EventArgs e)
		{
			// Alpha 1 marks the global spinner usable and 0.3 marks it inactive; spinnerTouch
			// ignores it in that state.
			if (((CheckBox) sender).Checked)
			{
				m_globalSwitchZoneSpinner.Alpha = 1;
			}
			else
			{
				m_globalSwitchZoneSpinner.Alpha = 0.3f;
			}
		}

		void toggleBetweenLocalAndGlobalRadioButton(object sender, EventArgs e)
		{
			// When the global button is checked, the global layout is shown and the mode is not
			// local. Any other checked id switches to the local layout and sets the mode local.
			// The local button's label swaps between two strings to match.
			if (((RadioGroup) sender).CheckedRadioButtonId == m_globalControlRadioBtn.Id)
			{
			    m_isSwitchLocal = false;

				m_globalLayout.Visibility = ViewStates.Visible;
				m_localLayout.Visibility = ViewStates.Gone;
			    m_localControlRadioBtn.Text = Resources.GetString(Resource.String.RadioButtonSwitchUnitsLocallyLabel);
			}
			else
			{
			    m_isSwitchLocal = true;

			    m_globalLayout.Visibility = ViewStates.Gone;
				m_localLayout.Visibility = ViewStates.Visible;
			    m_localControlRadioBtn.Text = Resources.GetString(Resource.String.RadioButtonConfigUnitThroughTheAppLabel);
			}
		}
		#endregion

		#region Options menu
		public override void OnCreateOptionsMenu(IMenu p0, MenuInflater p1)
		{
			// The help item is added first, then the host's FrameworkStateHandler sees the same
			// menu; that cast requires a SellazaBaseFragmentActivity host.
			p1.Inflate(Resource.Menu.MenuHelp, p0);

			((SellazaBaseFragmentActivity) Activity).FrameworkStateHandler.OnCreateOptionsMenu(p0);

			base.OnCreateOptionsMenu(p0, p1);
		}

		public override bool OnOptionsItemSelected(IMenuItem p0)
		{
			if (p0.ItemId == Resource.Id.menu_help)
			{
				// Returning true marks the help item handled.
				StartActivity(new Intent(Activity, typeof(HelpActivity))
					.PutExtra("url", SharedUtils.UserGuideUrls.ConfiguringUnits));
				return true;
			}

			return base.OnOptionsItemSelected(p0);
		}
		#endregion

        /// <summary>
        /// Checks stop at the first failure, so an invalid name returns NameInvalid without the
        /// zone toast. The name is written to m_component before the zone logic runs, so it stays
        /// set whatever TryAddComponentToZone returns.
        /// </summary>
        public SaveComponentResult TrySave()
	    {
	        // validate name
            if (!ValidateName()) return SaveComponentResult.NameInvalid;

            // validate zone...
            if (!ValidateZoneSpinner()) return SaveComponentResult.SpinnerItemSelectedInvalid;

            // set name
            m_component.Name = m_nameInput.Text;

            // The zone always comes from m_zoneSpinner, even for SenseBox where it is hidden;
            // SelectZoneAtPosition keeps it on the same position as the switch spinners.
            var zone = callback.Adapter.GetItem(m_zoneSpinner.SelectedItemPosition);

	        return Globals.CurrentZoneLogic.TryAddComponentToZone(zone, m_component, isGlobalTempChkChecked: m_globalTempChkBox.Checked, isLocalTempChkChecked: m_localTempChkBox.Checked, saveComponentAsLocal: m_isSwitchLocal);
        }

        /// <summary>
        /// Moves all three spinners to the same position together.
        /// </summary>
        public void SelectZoneAtPosition(int pos)
        {
		    m_zoneSpinner.SetSelection(pos);
		    m_globalSwitchZoneSpinner.SetSelection(pos);
		    m_localSwitchZoneSpinner.SetSelection(pos);
        }

        private IZone GetSelectedZone()
        {
            return callback.Adapter.GetItem(m_zoneSpinner.SelectedItemPosition);
        }

		private bool ValidateName()
		{
			// IsValidSellazaName decides validity; on failure the error text is shown on the name
			// field itself.
			if (m_nameInput.Text.IsValidSellazaName())
			{
				return true;
			}
			else
			{
				m_nameInput.SetError(Resources.GetString(Resource.String.UnitNameNotSpecified_NotificationLabel), null);
			}			

			return false;
		}

		private bool ValidateZoneSpinner()
		{
			// InvalidPosition means no row is selected, as when the zone adapter is empty.
			if (m_zoneSpinner.SelectedItemPosition == AdapterView.InvalidPosition)
			{
				Toast.MakeText(Activity, Resource.String.ConfigureComponents_Zone_NotSelected, ToastLength.Short).Show();
				return false;
			}

			return true;
		}
	}
}

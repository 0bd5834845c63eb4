/*
 * Lets the user pick a duration as days (0–34) and hours (0–23) in two spinners and stores it as
 * one int of minutes. On OK the selection is converted to minutes and persisted; cancelling
 * persists nothing. When the dialog opens, the spinners are positioned from
 * ActiveHub.DefaultAwayOverrideLength rather than from the stored value in minutes. The stored
 * value is set up in OnSetInitialValue from the persisted int or the XML default.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Preferences;
using Android.Util;
using Android.Views;
using Android.Widget;
using Sellaza.AndroidUI.Adapters;
using static BusinessLogic.Globals;

namespace Sellaza.AndroidUI
{
    /// <summary>
    /// http://stackoverflow.com/a/3554718
    /// </summary>
    public class TimeSpanChooserDialogPreference : SellazaDialogPreference
    {
        private const string TAG = "SellazaEnergy.TimeSpanChooserDialogPreference";

        /// <summary>
        /// Fallback used when no value is persisted and when the XML gives no default.
        /// </summary>
        private const int DEFAULT_VALUE = 48;

        private Spinner daysSpinner;
        private Spinner hoursSpinner;
        /// <summary>
        /// Last value read or computed; updateSpinners does not read it.
        /// </summary>
        private int minutes;

        public TimeSpanChooserDialogPreference (Context context, IAttributeSet attrs) : base (context, attrs)
        {
            this.Initialize();
        }

        public TimeSpanChooserDialogPreference (Context context, IAttributeSet attrs, int defStyle) : base (context, attrs, defStyle)
        {
            this.Initialize();
        }

        public TimeSpanChooserDialogPreference (IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            this.Initialize();
        }

        /// <summary>
        /// Sets the layout resource and dialog labels 
        /// </summary>
        private void Initialize()
        {
            DialogLayoutResource = Resource.Layout.dlg_timespanchooser;
            SetPositiveButtonText(Resource.String.ok);
            SetNegativeButtonText(Resource.String.cancel);
        }

        /// <summary>
        /// Prepares views for dialog
        /// </summary>
        /// <returns></returns>
        protected override View OnCreateDialogView()
        {
            var v = base.OnCreateDialogView();

            this.daysSpinner = (Spinner) v.FindViewById(Resource.Id.days_spinner);
            this.hoursSpinner = (Spinner) v.FindViewById(Resource.Id.hours_spinner);
            // Both ranges start at 0, so a spinner's selected position equals the number it shows.
            this.daysSpinner.Adapter = new SellazaArrayAdapter<int>(this.Context, Android.Resource.Layout.SimpleSpinnerItem, Enumerable.Range(0, 35).ToArray());
            this.hoursSpinner.Adapter = new SellazaArrayAdapter<int>(this.Context, Android.Resource.Layout.SimpleSpinnerItem, Enumerable.Range(0, 24).ToArray());

            return v;
        }

        /// <summary>
        /// Set initial view values based on current setting
        /// </summary>
        protected override void OnBindDialogView(View view)
        {
            base.OnBindDialogView (view);
            this.updateSpinners ();
        }

        /// <summary>
        /// Value has been restored from activity state or is left to the user
        /// </summary>
        protected override void OnSetInitialValue (bool restorePersistedValue, Java.Lang.Object defaultValue)
        {
            if (restorePersistedValue)
            {
                this.minutes = this.GetPersistedInt(DEFAULT_VALUE);
            }
            else
            {
                // The default is persisted at once, so later launches take the restore branch.
                this.minutes = (int)defaultValue;
                this.PersistInt (this.minutes);
            }

            this.updateSpinners ();
        }

        protected override Java.Lang.Object OnGetDefaultValue (TypedArray a, int index)
        {
            // Reads the android:defaultValue attribute, falling back to DEFAULT_VALUE when it is
            // absent.
            return a.GetInt(index, DEFAULT_VALUE);
        }

        /// <summary>
        /// Persist settings if user chooses positive button
        /// </summary>
        protected override void OnDialogClosed(bool positiveResult)
        {
            // A cancelled dialog leaves the persisted value unchanged.
            if (positiveResult)
            {
                this.PersistInt(this.getValue());
            }
        }

        /// <summary>
        /// Compute value based on number pickers.
        /// </summary>
        /// <returns></returns>
        private int getValue()
        {
            var days = this.daysSpinner.SelectedItemPosition;
            var hours = this.hoursSpinner.SelectedItemPosition;

            // For example, 2 days and 5 hours give ((2 * 24) + 5) * 60 = 3180 minutes.
            this.minutes = ((days * 24) + hours) * 60;
            return this.minutes;
        }

        private void updateSpinners()
        {
            // OnSetInitialValue can run before the dialog view exists, while both spinners are
            // still null.
            if (this.daysSpinner == null || this.hoursSpinner == null)
            {
                return;
            }

            // Integer division drops leftover minutes; for example, 3180 gives totalHours 53, days
            // 2 and hours 5.
            var totalHours = ActiveHub.DefaultAwayOverrideLength / 60;
            var days = totalHours / 24;
            var hours = totalHours - (days * 24);

            this.daysSpinner.SetSelection(days);
            this.hoursSpinner.SetSelection(hours);
        }
    }
}

/*
 * Builds a removal menu dialog with four stacked buttons, one each for component, zone, hub and
 * week profile, plus a cancel button. Each button raises MenuItemChosen with its own enum value,
 * and the cancel button sends Cancelled. The subscriber decides what to do with the choice.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using AlertDialogBuilder = Android.App.AlertDialog.Builder;

namespace Sellaza.AndroidUI.Fragments
{
    public class RemoveItemDialogFragment : DialogFragment
    {
        /// <summary>
        /// Cancelled is not a removable item; it only reports that the negative button was pressed.
        /// </summary>
        public enum MenuItem
        {
            Component,
            Zone,
            Hub,
            WeekProfile,
            Cancelled
        }

        public delegate void MenuItemChosenEventHandler(object sender, MenuItem which);
        public event MenuItemChosenEventHandler MenuItemChosen;

        public override Android.App.Dialog OnCreateDialog(Bundle p0)
        {
            var layout = new LinearLayout(Activity){ Orientation = Orientation.Vertical, LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent)};
            // The 48 dp height and the 10 dp spacing are converted to pixels for this device,
            // because layout params take pixels.
            int buttonHeight = Util.DpToPx(Activity, 48);
            int buttonMargin = Util.DpToPx(Activity, 10);

            // The first button's params have no top margin. A second params object with a 10 dp
            // top margin is then shared by the zone, hub and week profile buttons.
            LinearLayout.LayoutParams buttonParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, buttonHeight);

            var componentButton = new Button(Activity) {LayoutParameters = buttonParams };
            componentButton.SetPadding(buttonMargin, buttonMargin, buttonMargin, buttonMargin);
            componentButton.SetText(Resource.String.admin_remove_component);
            componentButton.SetCompoundDrawablesWithIntrinsicBounds(Resources.GetDrawable(Resource.Drawable.comp_knapp), null, null, null);
            // MenuItemChosen is invoked directly, so a subscriber has to be attached before any
            // button is tapped.
            componentButton.Click += (a, c) => { MenuItemChosen(this, MenuItem.Component); };
            layout.AddView(componentButton);

            buttonParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, buttonHeight);
            buttonParams.TopMargin = buttonMargin;

            var zoneButton = new Button(Activity) { LayoutParameters = buttonParams };
            zoneButton.SetPadding(buttonMargin, buttonMargin, buttonMargin, buttonMargin);
            zoneButton.SetText(Resource.String.admin_remove_zone);
            zoneButton.SetCompoundDrawablesWithIntrinsicBounds(Resources.GetDrawable(Resource.Drawable.rom_knapp), null, null, null);
            zoneButton.Click += (a, c) => { MenuItemChosen(this, MenuItem.Zone); };
            layout.AddView(zoneButton);

            var hubButton = new Button(Activity){LayoutParameters = buttonParams };
            hubButton.SetPadding(buttonMargin, buttonMargin, buttonMargin, buttonMargin);
            hubButton.SetText(Resource.String.admin_remove_hub);
            hubButton.SetCompoundDrawablesWithIntrinsicBounds(Resources.GetDrawable(Resource.Drawable.hub_knapp), null, null, null);
            hubButton.Click += (a, c) => { MenuItemChosen(this, MenuItem.Hub); };
            layout.AddView(hubButton);

            var wpButton = new Button(Activity) { LayoutParameters = buttonParams };
            wpButton.SetPadding(buttonMargin, buttonMargin, buttonMargin, buttonMargin); 
            wpButton.SetText(Resource.String.admin_remove_weekProfile);
            wpButton.SetCompoundDrawablesWithIntrinsicBounds(Resources.GetDrawable(Resource.Drawable.sett_knapp), null, null, null);
            wpButton.Click += (a, c) => { MenuItemChosen(this, MenuItem.WeekProfile); };
            layout.AddView(wpButton);

            // The button layout becomes the dialog body, and cancel is set as the negative button.
            return new SellazaAlertDialogBuilder(Activity)
                .SetView(layout)
                .SetTitle(Resource.String.removeItemDialog_Title)
                .SetNegativeButton(Resource.String.dialogButton_cancel, (a, c) => { MenuItemChosen(this, MenuItem.Cancelled); })
                .Create();
        }
    }
}

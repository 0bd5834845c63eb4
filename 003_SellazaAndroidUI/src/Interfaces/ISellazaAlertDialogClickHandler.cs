using Sellaza.AndroidUI.Fragments;

namespace Sellaza.AndroidUI.Interfaces
{
    /// <summary>
    /// This interface adds OnXXXClick() functionality for SellazaAlertDialogFragment.
    /// The sender is a reference to this instance.
    /// No events are called if a user presses the back button.
    /// </summary>
    public interface ISellazaAlertDialogClickHandler
    {
        /// <summary>
        /// The tag is the fragment tag the dialog was shown with, letting one handler tell several
        /// dialogs apart.
        /// </summary>
        void OnPositiveClick(SellazaAlertDialogFragment sender, string tag);
        void OnNegativeClick(SellazaAlertDialogFragment sender, string tag);
        void OnNeutralClick(SellazaAlertDialogFragment sender, string tag);
    }
}

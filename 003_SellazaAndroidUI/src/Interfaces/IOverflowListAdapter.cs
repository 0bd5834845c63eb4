using Android.Views;
using Android.Widget;

namespace Sellaza.AndroidUI.Interfaces
{
    /// <summary>
    /// This interface is to be implemented by list adapters whose list offers an overflow menu
    /// through a three-dot button in the list header.
    /// </summary>
    public interface IOverflowListAdapter : IListAdapter
    {
        /// <summary>
        /// Returns the header view holding the three-dot overflow button shown above the list.
        /// </summary>
        View GetOverflowView();
    }
}

using Android.Views;
using Android.Widget;

namespace Sellaza.AndroidUI.Interfaces
{
    /// <summary>
    /// This interface is to be implemented by all the list adapters used in any SellazaOverflowFragment, to ensure the Overflow 
    /// menu functionality using the "ThreeDotImageButton" with the Listview header.
    /// </summary>
    public interface IOverflowListAdapter : IListAdapter
    {
        /// <summary>
        /// Returns the header view holding the three-dot overflow button shown above the list.
        /// </summary>
        View GetOverflowView();
    }
}

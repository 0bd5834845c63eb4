using System;

namespace Sellaza.AndroidUI.Interfaces
{
    /// <summary>
    /// This interface extends the capability of Activities that can implement INameChangeDialogHandler.
    /// </summary>
    public interface INewProfileCreator
    {
        /// <summary>
        /// This method is called when the dialog has received a name for a new profile.
        /// </summary>
        /// <param name="name">Name for the new profile.</param>
        /// <param name="basedOnId">Guid of the profile that the new profile will be based on.</param>
        void CreateNewProfile(String name, Guid basedOnId);
    }
}

/*
 * Receives a name once one has been entered.
 */
using System;

namespace Sellaza.AndroidUI.Interfaces
{
    public interface INameChangeDialogHandler
    {
        void OnNameEntered(String name);
    }
}

/*
 * Contract for a program settings activity: starting selection, selection changes, the week
 * profile and a read-only notice.
 */
using Common;

namespace Sellaza.AndroidUI.Interfaces
{
    public interface IProgramSettingsActivity
    {
        void BeginSelecting();

        void OnSelectionChanged();

        IWeekProfile GetWeekProfile();

        void ShowIsReadOnlyNotice();
    }
}

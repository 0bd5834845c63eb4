using System;

namespace BusinessLogic
{
    /// <summary>
    /// Component scanner may scan for new components or orphan components.
    /// </summary>
    public interface IComponentScanner
    {
        /// <summary>
        /// Raised around a component search. The class that implements this interface decides when
        /// and on which thread.
        /// </summary>
        event EventHandler ComponentSearchStarted;
        event EventHandler ComponentSearchCompleted;
    }
}

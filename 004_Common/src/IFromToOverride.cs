/*
 * Override limited to the window between From and To.
 */
using System;

namespace Common
{
    public interface IFromToOverride : IOverride
    {
        DateTime From { get; }
        DateTime To { get; }
    }
}

/*
 * Override that lasts until EndTime.
 */
using System;

namespace Common
{
    public interface ITimerOverride : IOverride
    {
        DateTime EndTime { get; }
    }
}

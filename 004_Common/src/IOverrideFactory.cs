/*
 * Creates each override type from a mode and a target. Timer overrides also take an end time and
 * from-to overrides a start and an end, while now and constant overrides need nothing more.
 */
using System;

namespace Common
{
    public interface IOverrideFactory
    {
        INowOverride    CreateNowOverride(OverrideMode mode, OverrideTarget target, Guid targetId);
        IConstantOverride CreateConstantOverride(OverrideMode mode, OverrideTarget target, Guid targetId);
        ITimerOverride  CreateTimerOverride(OverrideMode mode, OverrideTarget target, Guid targetId, DateTime endTime);
        IFromToOverride CreateFromToOverride(OverrideMode mode, OverrideTarget target, Guid targetId, DateTime from, DateTime to);
    }
}

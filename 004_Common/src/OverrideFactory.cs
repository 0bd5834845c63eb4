/*
 * Creates each of the four override kinds and returns it as its interface type, so callers never
 * name the internal classes.
 */
namespace Common
{
    using System;

    using Common.Mapping;

    public class OverrideFactory : IOverrideFactory
    {
        public INowOverride CreateNowOverride(OverrideMode mode, OverrideTarget target, Guid targetId)
        {
            return new NowOverride(mode, target, targetId);
        }

        public IConstantOverride CreateConstantOverride(OverrideMode mode, OverrideTarget target, Guid targetId)
        {
            return new ConstantOverride(mode, target, targetId);
        }

        public ITimerOverride CreateTimerOverride(OverrideMode mode, OverrideTarget target, Guid targetId, DateTime endTime)
        {
            // TimerOverride and FromToOverride take their times before the target and target id,
            // so the arguments are reordered here.
            return new TimerOverride(mode, endTime, target, targetId);
        }

        public IFromToOverride CreateFromToOverride(OverrideMode mode, OverrideTarget target, Guid targetId, DateTime from, DateTime to)
        {
            return new FromToOverride(mode, from, to, target, targetId);
        }
    }
}

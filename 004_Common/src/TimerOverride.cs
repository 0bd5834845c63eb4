/*
 * Represents an override of type Timer that lasts until EndTime, on top of OverrideBase. EndTime
 * is cut to the whole minute when assigned. The command line keeps the seven-field layout of
 * FromToOverride, with -1 in the time slot this type does not use.
 */
namespace Common
{
    using System;
    using System.Globalization;

    using Common.Mapping;

    [Serializable]
    internal class TimerOverride : OverrideBase, ITimerOverride
    {
        private DateTime m_endTime;

        public TimerOverride(OverrideMode mode, DateTime endTime, OverrideTarget target, Guid targetId)
            : base(mode, OverrideType.Timer, target, targetId)
        {
            EndTime = endTime;
        }

        public DateTime EndTime
        {
            get
            {
                return this.m_endTime;
            }

            set
            {
                if (m_endTime == value)
                {
                    return;
                }

                // Seconds and smaller units are dropped, so 18:30:59 becomes 18:30:00, matching
                // the minute precision of the command format.
                this.m_endTime = new DateTime(value.Year, value.Month, value.Day, value.Hour, value.Minute, 0);
            }
        }

        /// <summary>
        /// Writes the fields in this order: override id (-1 if unmapped), mode, type, EndTime as
        /// yyyyMMddHHmm, a literal -1 where FromToOverride writes From, the target, and the mapped
        /// target id or -1.
        /// </summary>
        public override string GetCommandStructure(IIdMapper<EntityType> mapper)
        {
            return string.Format(
                CultureInfo.InvariantCulture,
                "{0} {1} {2} {3} -1 {4} {5}",
                mapper.GuidToInt(Id, EntityType.Override) ?? -1,
                (int)Mode,
                (int)base.Type,
                this.EndTime.ToString("yyyyMMddHHmm", CultureInfo.InvariantCulture),
                (int)Target,
                mapper.GuidToInt(this.TargetId, this.Target.ToEntityType()) ?? -1);
        }

        public override ISellazaSerializable Copy()
        {
            // Sets Id after construction so the copy keeps this override's Guid.
            return new TimerOverride(this.Mode, this.EndTime, this.Target, this.TargetId) { Id = this.Id };
        }

        public override bool IsCreatedFromEntity(IIdMapper<EntityType> mapper, ISellazaSerializable obj, bool isADeleteCommand)
        {
            var other = obj as TimerOverride;

            if (other == null)
            {
                return false;
            }

            // For a delete command only the base delete check counts. Otherwise a match needs an
            // unmapped or equal Id, plus equal mode, type, EndTime, target and target id.
            var isSame = isADeleteCommand ? this.IsCreatedFromEntityWhenADeleteCommand(other) : (!mapper.GuidToInt(other.Id, EntityType.Override).HasValue || this.Id == other.Id)
                   && this.Mode == other.Mode
                   && this.Type == other.Type
                   && this.EndTime == other.EndTime
                   && this.Target == other.Target
                   && this.TargetId == other.TargetId;

            return isSame;
        }

        public override bool RemapToMatch(IIdMapper<EntityType> mapper, ISellazaSerializable obj)
        {
            var other = obj as TimerOverride;
            if (other == null)
            {
                return false;
            }

            var existing = mapper.GuidToInt(other.Id, EntityType.Override);
            if (!existing.HasValue)
            {
                return false;
            }

            mapper.UpdateMapping(existing ?? -1, Id, EntityType.Override);

            return true;
        }

        public override string ToString()
        {
            return string.Format("{0}: {1}", base.ToString(), this.Id);
        }

        public override bool Equals(ISellazaSerializable obj)
        {
            return Equals(obj as ITimerOverride);
        }
    }
}

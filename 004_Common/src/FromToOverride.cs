/*
 * Represents an override of type FromTo that holds a start and an end time on top of OverrideBase.
 * Both times are cut to whole minutes when assigned, so they match the twelve-digit minute format
 * of GetCommandStructure and still compare equal after a round trip through it.
 * IsCreatedFromEntity lets callers recognise an equivalent override. RemapToMatch then points the
 * integer id that the mapper already holds for that override at this object's Guid.
 */
namespace Common
{
    using System;
    using System.Globalization;

    using Common.Mapping;

    [Serializable]
    internal class FromToOverride : OverrideBase, IFromToOverride
    {
        private DateTime m_from;
        private DateTime m_to;

        public FromToOverride(OverrideMode mode, DateTime from, DateTime to, OverrideTarget target, Guid targetId) 
                : base(mode, OverrideType.FromTo, target, targetId)
        {
            this.From = from;
            this.To = to;
        }

        public DateTime To 
        {
            get
            {
                return this.m_to;
            }

            set
            {
                if (m_to == value)
                {
                    return;
                }

                // Seconds and smaller units are dropped, so 10:45:37.5 is stored as 10:45:00. The
                // new DateTime has Kind Unspecified whatever the Kind of the input was.
                this.m_to = new DateTime(value.Year, value.Month, value.Day, value.Hour, value.Minute, 0);
            }
        }

        public DateTime From 
        {
            get
            {
                return this.m_from;
            }

            set
            {
                if (m_from == value)
                {
                    return;
                }

                this.m_from = new DateTime(value.Year, value.Month, value.Day, value.Hour, value.Minute, 0);
            }
        }

        /// <summary>
        /// Writes seven space-separated fields: the own override id (-1 if unmapped), mode and type
        /// as integers, To and then From as yyyyMMddHHmm, the target as an integer, and the
        /// target's id mapped under the entity type that Target converts to (-1 if unmapped). To
        /// comes before From.
        /// </summary>
        public override string GetCommandStructure(IIdMapper<EntityType> mapper)
        {
            return string.Format(
                CultureInfo.InvariantCulture,
                "{0} {1} {2} {3} {4} {5} {6}",
                mapper.GuidToInt(Id, EntityType.Override) ?? -1,
                (int)Mode,
                (int)base.Type,
                   this.To.ToString("yyyyMMddHHmm", CultureInfo.InvariantCulture),
                   this.From.ToString("yyyyMMddHHmm", CultureInfo.InvariantCulture), 
                   (int)Target,
                mapper.GuidToInt(this.TargetId, this.Target.ToEntityType()) ?? -1);
        }

        public override ISellazaSerializable Copy()
        {
            return new FromToOverride(this.Mode, this.From, To, this.Target, this.TargetId) { Id = this.Id };
        }

        public override bool IsCreatedFromEntity(IIdMapper<EntityType> mapper, ISellazaSerializable obj, bool isADeleteCommand)
        {
            var other = obj as FromToOverride;

            if (other == null)
            {
                return false;
            }

            // For a delete command only the base delete check decides. Otherwise the ternary's
            // else branch takes the whole && chain: the other must be unmapped or share this Id,
            // and mode, type, both times, target and target id must all match.
            var isSame = isADeleteCommand ? this.IsCreatedFromEntityWhenADeleteCommand(other) : (!mapper.GuidToInt(other.Id, EntityType.Override).HasValue || this.Id == other.Id)
                   && this.Mode == other.Mode
                   && this.Type == other.Type
                                 && this.To == other.To
                                 && this.From == other.From
                   && this.Target == other.Target
                   && this.TargetId == other.TargetId;

            return isSame;
        }

        public override bool RemapToMatch(IIdMapper<EntityType> mapper, ISellazaSerializable obj)
        {
            var other = obj as FromToOverride;
            if (other == null)
            {
                return false;
            }

            // Looks up the integer mapped to the other override's Guid and rebinds it to this
            // Guid. If there is no such integer there is nothing to take over, and the method
            // returns false.
            var existing = mapper.GuidToInt(other.Id, EntityType.Override);
            if (!existing.HasValue)
            {
                return false;
            }

            mapper.UpdateMapping(existing ?? -1, Id, EntityType.Override);

            return true;
        }

        public override bool Equals(ISellazaSerializable obj)
        {
            return Equals(obj as IFromToOverride);
        }

        public override string ToString()
        {
            return string.Format("{0}: {1}", base.ToString(), this.Id);
        }
    }
}

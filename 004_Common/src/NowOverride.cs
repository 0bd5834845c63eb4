/*
 * Represents an override of type Now that has no time fields, so it holds only the mode, target
 * and target id kept by OverrideBase. Matching and remapping follow the same pattern as the timed
 * overrides, just without comparing any times.
 */
namespace Common
{
    using System;

    using Common.Mapping;

    [Serializable]
    class NowOverride : OverrideBase, INowOverride
    {
        public NowOverride(OverrideMode mode, OverrideTarget target, Guid targetId) 
                : base(mode, OverrideType.Now, target, targetId)
        {
        }

        public override ISellazaSerializable Copy()
        {
            // Sets Id after construction so the copy keeps this override's Guid and so maps to the
            // same integer id.
            return new NowOverride(this.Mode, this.Target, this.TargetId) { Id = this.Id };
        }

        public override bool IsCreatedFromEntity(IIdMapper<EntityType> mapper, ISellazaSerializable obj, bool isADeleteCommand)
        {
            var other = obj as NowOverride;

            if (other == null)
            {
                return false;
            }

            // A delete command uses only the base delete check. Otherwise the other must be
            // unmapped or share this Id, with equal mode, type, target and target id.
            var isSame = isADeleteCommand ? this.IsCreatedFromEntityWhenADeleteCommand(other) : (!mapper.GuidToInt(other.Id, EntityType.Override).HasValue || this.Id == other.Id)
                   && this.Mode == other.Mode
                   && this.Type == other.Type
                   && this.Target == other.Target
                   && this.TargetId == other.TargetId;

            return isSame;
        }

        public override bool RemapToMatch(IIdMapper<EntityType> mapper, ISellazaSerializable obj)
        {
            var other = obj as NowOverride;
            if (other == null)
            {
                return false;
            }

            // Rebinds the integer already mapped to the other override's Guid to this Guid, and
            // returns false if no such integer exists.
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
            return Equals(obj as INowOverride);
        }

        public override string ToString()
        {
            return string.Format("{0}: {1}", base.ToString(), this.Id);
        }
    }
}

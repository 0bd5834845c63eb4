/*
 * An override of fixed Constant type whose matching tolerates ids the mapper has not yet resolved.
 * RemapToMatch lets a local override take over the integer id the mapper already holds for a
 * matching one.
 */
using System;
using Common.Interfaces;

namespace Common
{
    [Serializable]
    class ConstantOverride : OverrideBase, IConstantOverride
    {
        public ConstantOverride(OverrideMode mode, OverrideTarget target, Guid targetId)
            : base(mode,  OverrideType.Constant, target, targetId)
        { }
        
        public override ISellazaSerializable Copy()
        {
            // The base class gives every new instance a fresh Guid, so Id is set in the
            // initializer to keep the copy's identity.
            return new ConstantOverride(Mode, Target, TargetId){Id = Id};
        }

        public override bool IsCreatedFromEntity(IIdMapper<EntityType> mapper, ISellazaSerializable obj, bool isADeleteCommand)
        {
            var that = obj as ConstantOverride;
            if (that == null) return false;
            // Outside deletes, a different Id still matches when the mapper has no integer for the
            // other Id; the remaining fields must match exactly.
            return isADeleteCommand
                       ? IsCreatedFromEntityWhenADeleteCommand(that)
                       : (!mapper.GuidToInt(that.Id, EntityType.Override).HasValue || Id == that.Id) && Mode == that.Mode &&
                         Type == that.Type &&
                         Target == that.Target && TargetId == that.TargetId;
        }

        public override bool RemapToMatch(IIdMapper<EntityType> mapper, ISellazaSerializable obj)
        {
            var that = obj as ConstantOverride;
            if (that == null) return false;
            var idInt = mapper.GuidToInt(that.Id, EntityType.Override);
            if (!idInt.HasValue) return false;
            // idInt has a value here, so the -1 fallback never applies; that integer is rebound to
            // this instance's Id.
            mapper.UpdateMapping(idInt ?? -1, Id, EntityType.Override);
            return true;
        }

        public override bool Equals(ISellazaSerializable obj)
        {
            return Equals(obj as IConstantOverride);
        }

        public override string ToString()
        {
            return string.Format("{0}: {1}", base.ToString(), Id);
        }
    }
}

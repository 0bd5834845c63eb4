/*
 * Shared base for overrides: it holds the id, mode, type, target and target id and writes them as
 * one command line. Subclasses supply the copying, equality and matching that link local overrides
 * with hub data.
 */
using System;
using System.Globalization;
using Common.Interfaces;

namespace Common
{
    [Serializable]
    abstract class OverrideBase : IOverride
    {
        /// <summary>
        /// The initializer gives each new override its own Guid before the constructor runs;
        /// subclasses that copy must overwrite Id to keep identity.
        /// </summary>
        private Guid m_id = Guid.NewGuid();
        private OverrideMode m_mode;
        private OverrideType m_overrideType;
        private OverrideTarget m_target;
        private Guid m_targetId;

        protected OverrideBase(OverrideMode mode, OverrideType type, OverrideTarget target, Guid targetId)
        {
            Type = type;
            Mode = mode;
            Target = target;
            TargetId = targetId;
        }

        public abstract ISellazaSerializable Copy();

        #region IOverride Members

        public virtual string GetCommandStructure(IIdMapper<EntityType> mapper)
        {
            // Fields are override id, mode, type, two fixed -1 fields, target and target id; any
            // Guid the mapper cannot resolve is written as -1. Target must be Hub or Zone, or
            // ToEntityType throws.
            return string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3} {4} {5} {6}", mapper.GuidToInt(Id, EntityType.Override) ?? -1, (int)Mode,
                    (int)Type, -1, -1,
                    (int)Target, mapper.GuidToInt(TargetId, Target.ToEntityType()) ?? -1);
        }

        public OverrideType Type { get { return m_overrideType; } set { if (m_overrideType == value) return; m_overrideType = value; } }
        public OverrideMode Mode { get { return m_mode; } set { if (m_mode == value) return; m_mode = value; } }
        public Guid Id { get { return m_id; } set { if (m_id == value) return; m_id = value; } }
        public OverrideTarget Target { get { return m_target; } set { if (m_target == value) return; m_target = value; } }
        public Guid TargetId { get { return m_targetId; } set { if (m_targetId == value) return; m_targetId = value; } }

        #endregion

        #region IEquatable<IOverride> Members

        public virtual bool Equals(IOverride other)
        {
            // Identity is the Id alone; mode, target and the other fields are not compared.
            return other != null && (Id == other.Id);
        }
        #endregion

        public void Dispose() { }

        public abstract bool IsCreatedFromEntity(IIdMapper<EntityType> mapper, ISellazaSerializable obj, bool isADeleteCommand);
        public abstract bool RemapToMatch(IIdMapper<EntityType> mapper, ISellazaSerializable obj);

        public abstract bool Equals(ISellazaSerializable obj);

        protected bool IsCreatedFromEntityWhenADeleteCommand(OverrideBase that)
        {
            if (that == null) return false;
            // Deletes match by Id only.
            return Id == that.Id;
        }

    }
}

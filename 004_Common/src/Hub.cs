/*
 * Holds a hub's identity and settings and renders them as one space-separated command line, using
 * an id mapper for the active override. Each property is a plain stored value, and its setter
 * skips assignments of an equal value. Equals compares only Snr, ignoring case, while
 * IsCreatedFromEntity compares all seven fields exactly. RemapToMatch never changes a mapping, so
 * hubs are matched by their values and never through a mapped integer id.
 */
namespace Common
{
    using System;
    using System.Globalization;

    using Common.Interfaces;
    using Common.Mapping;

    [Serializable]
    public class Hub : IHub
    {
        /// <summary>
        /// Guid of the override that is currently active; GetCommandStructure writes it as a mapped
        /// override id, or -1 when the mapper does not know it.
        /// </summary>
        private Guid m_activeOverrideId;

        private int m_defaultAwayOverrideLength;

        private string m_hardwareVersion;

        private string m_name;

        private DateTime m_productionDate;

        private string m_snr;

        private string m_softwareVersion;

        public Hub()
        {
        }

        /// <summary>
        /// Holds no resources, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }

        public string Snr
        {
            get
            {
                return this.m_snr;
            }

            set
            {
                if (m_snr == value)
                {
                    return;
                }

                this.m_snr = value;
            }
        }

        public string Name
        {
            get
            {
                return this.m_name;
            }

            set
            {
                if (m_name == value)
                {
                    return;
                }

                this.m_name = value;
            }
        }

        public int DefaultAwayOverrideLength
        {
            get
            {
                return this.m_defaultAwayOverrideLength;
            }

            set
            {
                if (m_defaultAwayOverrideLength == value)
                {
                    return;
                }

                this.m_defaultAwayOverrideLength = value;
            }
        }

        public Guid ActiveOverrideId
        {
            get
            {
                return this.m_activeOverrideId;
            }

            set
            {
                if (m_activeOverrideId == value)
                {
                    return;
                }

                this.m_activeOverrideId = value;
            }
        }

        public string SoftwareVersion
        {
            get
            {
                return this.m_softwareVersion;
            }

            set
            {
                if (this.m_softwareVersion == value)
                {
                    return;
                }

                this.m_softwareVersion = value;
            }
        }

        public string HardwareVersion
        {
            get
            {
                return this.m_hardwareVersion;
            }

            set
            {
                if (this.m_hardwareVersion == value)
                {
                    return;
                }

                this.m_hardwareVersion = value;
            }
        }

        public DateTime ProductionDate
        {
            get
            {
                return this.m_productionDate;
            }

            set
            {
                if (m_productionDate == value)
                {
                    return;
                }

                this.m_productionDate = value;
            }
        }

        public string GetCommandStructure(IIdMapper<EntityType> mapper)
        {
            return string.Format(
                CultureInfo.InvariantCulture,
                "{0} {1} {2} {3} {4} {5} {6}",
                this.Snr,
                this.Name.Replace(' ', '\u00A0'),
                this.DefaultAwayOverrideLength,
                mapper.GuidToInt(this.ActiveOverrideId, EntityType.Override) ?? -1,
                this.SoftwareVersion,
                this.HardwareVersion,
                this.ProductionDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Matches on Snr alone and ignores case, so "ab12" equals "AB12" even when every other
        /// field differs.
        /// </summary>
        public bool Equals(IHub other)
        {
            return other != null && other.Snr.ToLowerInvariant() == this.Snr.ToLowerInvariant();
        }

        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Builds a new hub field by field; all fields are strings, value types or a Guid, so the
        /// copy shares nothing mutable with the source.
        /// </summary>
        public ISellazaSerializable Copy()
        {
            return new Hub
            {
                Snr = this.Snr,
                Name = this.Name,
                DefaultAwayOverrideLength = this.DefaultAwayOverrideLength,
                ActiveOverrideId = this.ActiveOverrideId,
                SoftwareVersion = this.SoftwareVersion,
                HardwareVersion = this.HardwareVersion,
                ProductionDate = this.ProductionDate
            };
        }

        /// <summary>
        /// Unlike Equals, compares every field exactly, and Snr is compared case-sensitively here;
        /// neither the mapper nor isADeleteCommand is used.
        /// </summary>
        public bool IsCreatedFromEntity(IIdMapper<EntityType> mapper, ISellazaSerializable obj, bool isADeleteCommand)
        {
            var other = obj as Hub;

            if (other == null)
            {
                return false;
            }

            var isSame = this.Snr == other.Snr
                         && this.Name == other.Name
                         && this.DefaultAwayOverrideLength == other.DefaultAwayOverrideLength
                         && this.ActiveOverrideId == other.ActiveOverrideId
                         && this.SoftwareVersion == other.SoftwareVersion
                         && this.HardwareVersion == other.HardwareVersion
                         && this.ProductionDate == other.ProductionDate;
            return isSame;
        }

        /// <summary>
        /// A hub is identified by Snr and not by a mapped id, so there is no mapping to rebind and
        /// the result is always false.
        /// </summary>
        public bool RemapToMatch(IIdMapper<EntityType> mapper, ISellazaSerializable obj)
        {
            return false;
        }

        /// <summary>
        /// Delegates to the IHub overload; an argument that is not an IHub becomes null there and
        /// yields false.
        /// </summary>
        public bool Equals(ISellazaSerializable obj)
        {
            return Equals(obj as IHub);
        }
    }
}

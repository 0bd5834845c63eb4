/*
 * Represents a named zone with comfort and eco temperatures, an override permission, and Guid
 * references to its week profile and active override. GetCommandStructure turns those Guids into
 * integer ids through the mapper. Equals compares Id only. IsCreatedFromEntity can also accept an
 * unmapped zone by name alone, and RemapToMatch then hands that zone's integer id to this one.
 * Status cannot be set, and ActiveWeekProfileId prefers the attached profile object's Id when
 * there is one.
 */
namespace Common
{
    using System;
    using System.Globalization;

    using Common.Mapping;

    [Serializable]
    public class Zone : IZone
    {
        private Guid m_id;

        private string m_name;

        private IWeekProfile m_activeWeekProfile;

        private bool m_allowOverride;

        private int m_comfortTemperature;

        private int m_ecoTemperature;

        private Guid m_activeOverrideId;

        private Guid m_activeWeekProfileId;

        public Zone(Guid activeWeekProfileId)
        {
            // A new zone gets a fresh Guid, allows overrides, and has Guid.Empty as its active
            // override.
            this.m_id = Guid.NewGuid();
            this.m_allowOverride = true;
            this.m_activeOverrideId = Guid.Empty;
            this.m_activeWeekProfileId = activeWeekProfileId;
        }

        public Guid Id
        {
            get
            {
                return this.m_id;
            }

            set
            {
                if (m_id == value)
                {
                    return;
                }

                this.m_id = value;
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

        public IWeekProfile ActiveWeekProfile
        {
            get
            {
                return this.m_activeWeekProfile;
            }
        }

        public bool AllowOverride
        {
            get
            {
                return this.m_allowOverride;
            }

            set
            {
                if (m_allowOverride == value)
                {
                    return;
                }

                this.m_allowOverride = value;
            }
        }

        public int ComfortTemperature
        {
            get
            {
                return this.m_comfortTemperature;
            }

            set
            {
                if (m_comfortTemperature == value)
                {
                    return;
                }

                this.m_comfortTemperature = value;
            }
        }

        public int EcoTemperature
        {
            get
            {
                return this.m_ecoTemperature;
            }

            set
            {
                if (m_ecoTemperature == value)
                {
                    return;
                }

                this.m_ecoTemperature = value;
            }
        }

        public Status Status
        {
            set
            {
                // Status is write-only, and this setter always throws NotSupportedException, so
                // any assignment to Status on a zone fails.
                throw new NotSupportedException("Setting status for zone is invalid use as property is used for lookup.");
            }
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Writes seven space-separated fields: zone id, name with spaces as U+00A0, week program
        /// id, comfort and eco temperatures, 1 or 0 for AllowOverride, and active override id. Each
        /// Guid the mapper does not know is written as -1.
        /// </summary>
        public string GetCommandStructure(IIdMapper<EntityType> mapper)
        {
            return string.Format(
                CultureInfo.InvariantCulture,
                "{0} {1} {2} {3} {4} {5} {6}",
                mapper.GuidToInt(Id, EntityType.Zone) ?? -1,
                this.Name.Replace(' ', '\u00A0'),
                mapper.GuidToInt(this.ActiveWeekProfileId, EntityType.WeekProgram) ?? -1,
                this.ComfortTemperature,
                this.EcoTemperature,
                this.AllowOverride ? "1" : "0",
                mapper.GuidToInt(this.ActiveOverrideId, EntityType.Override) ?? -1);
        }

        public Guid ActiveWeekProfileId
        {
            get
            {
                // When a week profile object is attached, its Id takes priority over the stored
                // Guid; the setter then changes only the stored Guid and leaves the getter's
                // result unchanged.
                return this.ActiveWeekProfile != null ? this.ActiveWeekProfile.Id : this.m_activeWeekProfileId;
            }

            set
            {
                if (this.m_activeWeekProfileId == value)
                {
                    return;
                }

                this.m_activeWeekProfileId = value;
            }
        }

        public bool Equals(IZone other)
        {
            return other != null && other.Id == this.Id;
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

        public override string ToString()
        {
            return this.Name;
        }

        public ISellazaSerializable Copy()
        {
            // Passes the effective ActiveWeekProfileId to the constructor, so an attached
            // profile's Id is captured as a plain Guid while the profile object itself is not
            // carried over. Id then replaces the fresh Guid that the constructor assigned.
            return new Zone(this.ActiveWeekProfileId)
                           {
                                   Id = this.Id,
                                   Name = this.Name,
                                   ComfortTemperature = this.ComfortTemperature,
                                   EcoTemperature = this.EcoTemperature,
                                   AllowOverride = this.AllowOverride,
                                   ActiveOverrideId = this.ActiveOverrideId
                           };
        }

        public bool IsCreatedFromEntity(IIdMapper<EntityType> mapper, ISellazaSerializable obj, bool isADeleteCommand)
        {
            var other = obj as Zone;

            if (other == null)
            {
                return false;
            }

            if (isADeleteCommand)
            {
                return this.Id == other.Id;
            }

            // Outside delete commands there are two ways to match: the other zone has no mapped id
            // yet and has the same name, or it has this Id and every other field is equal. For
            // example, an unmapped zone named Kitchen matches this Kitchen even if its
            // temperatures differ.
            var isSame = (!mapper.GuidToInt(other.Id, EntityType.Zone).HasValue && this.Name == other.Name)
                         || (this.Id == other.Id
                             && this.Name == other.Name
                             && this.ActiveWeekProfileId == other.ActiveWeekProfileId
                             && this.ComfortTemperature == other.ComfortTemperature
                             && this.EcoTemperature == other.EcoTemperature
                             && this.AllowOverride == other.AllowOverride
                             && this.ActiveOverrideId == other.ActiveOverrideId);

            return isSame;
        }

        public bool RemapToMatch(IIdMapper<EntityType> mapper, ISellazaSerializable obj)
        {
            var other = obj as Zone;
            if (other == null)
            {
                return false;
            }

            // Rebinds the integer already mapped to the other zone's Guid to this zone's Guid;
            // returns false when there is no mapping.
            var existing = mapper.GuidToInt(other.Id, EntityType.Zone);
            if (!existing.HasValue)
            {
                return false;
            }

            mapper.UpdateMapping(existing ?? -1, Id, EntityType.Zone);

            return true;
        }

        public bool Equals(ISellazaSerializable obj)
        {
            // An argument that is not an IZone becomes null and so yields false.
            return Equals(obj as IZone);
        }
    }
}

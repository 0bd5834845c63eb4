/*
 * Represents a weekly schedule in which each WeekDay maps to 96 integer slots, one per quarter
 * hour, holding Status values. The named constructor fills every slot with Comfort and gives each
 * day its own array. Clone, Copy and CreateCopyWithName also duplicate the arrays, so a copy never
 * shares slots with its source. GetProfileCommandStructure compresses each day into its change
 * points; that string is part of GetCommandStructure and is also what IsCreatedFromEntity
 * compares. GetCurrentStatus reads the local clock to pick a slot.
 */
namespace Common
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text;

    using Common.Mapping;

    [Serializable]
    internal sealed class WeekProfile : IWeekProfile
    {
        private Guid m_id;

        private string m_name;

        /// <summary>
        /// Leaves Profile and Name null and Id empty; a caller must set them before other members
        /// that read them are used.
        /// </summary>
        public WeekProfile()
        {
        }

        public WeekProfile(string name)
        {
            this.Name = name;
            // 96 slots are 24 hours times 4 quarter hours; slot i covers hour i / 4 and minute (i
            // % 4) * 15.
            var comfortTempArray = new int[96];
            for (var i = 0; i < comfortTempArray.Length; i++)
            {
                comfortTempArray[i] = (int)Status.Comfort;
            }

            // Each day gets its own copy, so writing a slot on one day changes that day alone.
            this.Profile = new Dictionary<WeekDay, int[]>
                               {
                                       { WeekDay.Monday, comfortTempArray },
                                       { WeekDay.Tuesday, (int[])comfortTempArray.Clone() },
                                       { WeekDay.Wednesday, (int[])comfortTempArray.Clone() },
                                       { WeekDay.Thursday, (int[])comfortTempArray.Clone() },
                                       { WeekDay.Friday, (int[])comfortTempArray.Clone() },
                                       { WeekDay.Saturday, (int[])comfortTempArray.Clone() },
                                       { WeekDay.Sunday, (int[])comfortTempArray.Clone() }
                               };
            this.m_id = Guid.NewGuid();
            this.IsReadOnly = false;
            this.IsDefault = false;
        }

        /// <summary>
        /// The internal setter limits replacing the whole dictionary to this assembly, but any
        /// holder of the object can still change individual slots through the arrays.
        /// </summary>
        public Dictionary<WeekDay, int[]> Profile { get; internal set; }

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

        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Empties the dictionary and then drops it, so any later member that reads Profile fails.
        /// </summary>
        public void Dispose()
        {
            this.Profile.Clear();
            this.Profile = null;
        }

        /// <summary>
        /// Writes three space-separated fields: the mapped week program id or -1, the name with
        /// spaces turned into U+00A0 so it stays one field, and the comma-separated profile string,
        /// which holds no spaces.
        /// </summary>
        public string GetCommandStructure(IIdMapper<EntityType> mapper)
        {
            return string.Format(
                CultureInfo.InvariantCulture,
                "{0} {1} {2}",
                mapper.GuidToInt(Id, EntityType.WeekProgram) ?? -1,
                this.Name.Replace(' ', '\u00A0'),
                this.GetProfileCommandStructure());
        }

        /// <summary>
        /// For each day, slot 0 is always written as 0000 followed by its value; after that, only
        /// slots whose value differs from the previous slot are written, as HHmm followed by the
        /// value. A day that is Comfort except for slots 28 to 71 set to v yields
        /// 0000c,0700v,1800c, where c is the Comfort value. Days follow the dictionary's key order,
        /// and every entry ends in a comma.
        /// </summary>
        public string GetProfileCommandStructure()
        {
            var sb = new StringBuilder();
            foreach (var weekday in this.Profile.Keys)
            {
                for (var i = 0; i < this.Profile[weekday].Length; i++)
                {
                    if (i == 0)
                    {
                        sb.Append(
                               string.Format(CultureInfo.InvariantCulture, "0000{0},", this.Profile[weekday][i]));
                        continue;
                    }

                    if (this.Profile[weekday][i] == this.Profile[weekday][i - 1])
                    {
                        continue;
                    }

                    // Example: i = 29 gives hour 7 and minute (29 - 28) * 15 = 15, so the entry is
                    // written as 0715.
                    var hour = i / 4;
                    var minute = (i - (hour * 4)) * 15;
                    sb.Append(
                           string.Format(CultureInfo.InvariantCulture, "{0:d2}{1:d2}{2},", hour, minute, this.Profile[weekday][i]));
                }
            }

            // Drops the final comma. This needs at least one entry; with an empty dictionary
            // Remove gets -1 and throws.
            return sb.ToString().Remove(sb.ToString().Length - 1);
        }

        /// <summary>
        /// Starts from a factory-made profile with the same name, then overwrites Id and both
        /// flags. Each day is then replaced with a cloned array, so edits to the result never reach
        /// this profile.
        /// </summary>
        public object Clone()
        {
            var weekProfile = CommandFactory.WeekProfile.Create(this.Name);

            weekProfile.Id = this.Id;
            weekProfile.IsDefault = this.IsDefault;
            weekProfile.IsReadOnly = this.IsReadOnly;

            foreach (var weekday in this.Profile.Keys)
            {
                weekProfile.Profile[weekday] = (int[])this.Profile[weekday].Clone();
            }

            return weekProfile;
        }

        public Status GetCurrentStatus()
        {
            int curHour = int.Parse(DateTime.Now.ToString("HH"), CultureInfo.InvariantCulture);
            int curMin = int.Parse(DateTime.Now.ToString("mm"), CultureInfo.InvariantCulture);
            // The quarter of the hour comes from the minute: 0–14 gives 0, 15–29 gives 1, 30–44
            // gives 2, and 45–59 gives 3. At 14:37 the slot index is 14 * 4 + 2 = 58.
            int offset = 0;
            if (curMin >= 15 && curMin < 30)
            {
                offset = 1;
            }

            if (curMin >= 30 && curMin < 45)
            {
                offset = 2;
            }

            if (curMin >= 45)
            {
                offset = 3;
            }

            // Maps System.DayOfWeek, where Sunday is 0, to 0 for Monday through 6 for Sunday
            // before the cast to WeekDay; Monday keeps the default 0.
            int dayOfWeek = 0;
            switch (DateTime.Now.DayOfWeek)
            {
                case DayOfWeek.Tuesday:
                        dayOfWeek = 1;
                        break;
                case DayOfWeek.Wednesday:
                        dayOfWeek = 2;
                        break;
                case DayOfWeek.Thursday:
                        dayOfWeek = 3;
                        break;
                case DayOfWeek.Friday:
                        dayOfWeek = 4;
                        break;
                case DayOfWeek.Saturday:
                        dayOfWeek = 5;
                        break;
                case DayOfWeek.Sunday:
                        dayOfWeek = 6;
                        break;
            }

            var index = curHour * 4 + offset;
            return (Status)this.Profile[(WeekDay)dayOfWeek][index];
        }

        public bool Equals(IWeekProfile other)
        {
            return other != null && other.Id == this.Id;
        }

        public override string ToString()
        {
            return this.Name;
        }

        public ISellazaSerializable Copy()
        {
            // As in Clone, IsReadOnly and IsDefault are copied.
            var copy = new WeekProfile(Name) { Id = Id, IsReadOnly = IsReadOnly, IsDefault = IsDefault };
            foreach (var pair in this.Profile)
            {
                var daySlots = new int[pair.Value.Length];
                Array.Copy(pair.Value, daySlots, daySlots.Length);
                copy.Profile[pair.Key] = daySlots;
            }

            return copy;
        }

        public bool IsCreatedFromEntity(IIdMapper<EntityType> mapper, ISellazaSerializable obj, bool isADeleteCommand)
        {
            var other = obj as WeekProfile;

            if (other == null)
            {
                return false;
            }

            // For a delete command, a match depends on Id alone.
            if (isADeleteCommand)
            {
                return this.Id == other.Id;
            }
            
            // Otherwise the other must be unmapped or share this Id, and the name, both flags and
            // the compressed profile strings must agree, so two schedules with the same change
            // points count as equal.
            var isSame = (!mapper.GuidToInt(other.Id, EntityType.WeekProgram).HasValue || this.Id == other.Id)
                   && this.Name == other.Name
                   && this.IsDefault == other.IsDefault
                   && this.IsReadOnly == other.IsReadOnly
                   && GetProfileCommandStructure() == other.GetProfileCommandStructure();

            return isSame;
        }

        public bool RemapToMatch(IIdMapper<EntityType> mapper, ISellazaSerializable obj)
        {
            var other = obj as WeekProfile;
            if (other == null)
            {
                return false;
            }

            // Takes the integer already mapped to the other profile's Guid and points it at this
            // Guid; returns false when the other profile has no mapping yet.
            var existing = mapper.GuidToInt(other.Id, EntityType.WeekProgram);
            if (!existing.HasValue)
            {
                return false;
            }

            mapper.UpdateMapping(existing ?? -1, Id, EntityType.WeekProgram);

            return true;
        }

        public bool Equals(ISellazaSerializable obj)
        {
            return Equals(obj as IWeekProfile);
        }

        public bool IsDefault { get; set; }

        /// <summary>
        /// Gets a fresh Id and a copy of each day's array, so later slot edits affect one of the two.
        /// </summary>
        public IWeekProfile CreateCopyWithName(string name)
        {
            // The new instance gets its own fresh Id, and IsReadOnly and IsDefault start as false;
            // only the slots are taken from this profile.
            var copy = new WeekProfile(name);
            foreach (var pair in this.Profile)
            {
                copy.Profile[pair.Key] = (int[])pair.Value.Clone();
            }

            return copy;
        }
    }
}

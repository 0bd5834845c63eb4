/*
 * Models one paired device whose kind and product are derived from the first digits of its serial
 * number at construction. Links to a zone, an active override and a zone it senses temperature for
 * are held as Guids, with Guid.Empty meaning none. GetCommandStructure turns the component into
 * one space-separated line, using an IIdMapper to replace each Guid with an integer id.
 * IsCreatedFromEntity and Copy let callers compare and duplicate components.
 */
using System;
using System.Globalization;
using Common.Enums;
using Common.Interfaces;
using Common.Interfaces.CommunicationEntities;

namespace Common
{
    [Serializable]
    class Component : IComponent
    {
        /// <summary>
        /// Fixed once by the serial-number constructor; the parameterless constructor leaves both
        /// at their default enum value.
        /// </summary>
        private readonly ComponentProductName m_productName;
        private readonly ComponentType m_type;
        private Guid m_activeOverrideId;
        private string m_name;
        private bool m_reverseOnOff;
        private string m_snr;
        private Status m_status;
        private string m_temperature;
        private Guid m_temperatureSensorForZoneId;
        private Guid m_zoneId;

        /// <summary>
        /// Starts every link at Guid.Empty, which the serial constructor keeps because it chains
        /// here first.
        /// </summary>
        public Component()
        {
            m_zoneId = Guid.Empty;
            m_activeOverrideId = Guid.Empty;
            m_temperatureSensorForZoneId = Guid.Empty;
            ReverseOnOff = false;
        }

        public Component(string snr)
            : this()
        {
            // Only emptiness is checked here; the first three characters must still parse as an
            // integer or int.Parse below throws FormatException, and a serial shorter than three
            // characters makes Substring throw ArgumentOutOfRangeException.
            if (string.IsNullOrEmpty(snr))
            {
                throw new ArgumentNullException("snr", "Parameter cannot be null or empty");
            }
            Snr = snr;
            m_type = GetTypeFromSerialNumber(snr);
            m_productName = GetProductNameFromSerialNumber(snr);
        }

        public Guid ZoneId
        {
            get { return m_zoneId; }
            set
            {
                // Like the other setters, an equal value only skips the store; no event or other
                // side effect follows either way.
                if (m_zoneId == value)
                    return;

                m_zoneId = value;
            }
        }

        public bool ReverseOnOff
        {
            get { return m_reverseOnOff; }
            set
            {
                if (m_reverseOnOff == value)
                    return;

                m_reverseOnOff = value;
            }
        }

        public Status Status
        {
            get { return m_status; }
            set
            {
                if (m_status == value)
                    return;

                m_status = value;
            }
        }

        public string Name
        {
            get { return m_name; }
            set
            {
                if (m_name == value)
                    return;

                m_name = value;
            }
        }

        public ComponentType Type { get { return m_type; } }
        public ComponentProductName ProductName { get { return m_productName; } }

        public string Snr
        {
            get { return m_snr; }
            set
            {
                if (m_snr == value)
                    return;

                m_snr = value;
            }
        }

        #region IComponent Members

        public void Dispose()
        {
        }

        /// <summary>
        /// Fields are Snr, status as an integer, name, reverse flag as 1 or 0, then zone, override
        /// and sensor-zone ids. Spaces in Name become no-break spaces so the name stays one token,
        /// and any Guid the mapper cannot resolve is written as -1. Name must be set, since Replace
        /// is called on it. For example "120000000001" named "Hall lamp" with no links gives
        /// "120000000001 &lt;status&gt; Hall\xA0lamp 0 -1 -1 -1" when the mapper returns null for
        /// each.
        /// </summary>
        public string GetCommandStructure(IIdMapper<EntityType> mapper)
        {
            return string.Format(CultureInfo.InvariantCulture,
                                 "{0} {1} {2} {3} {4} {5} {6}", Snr, (int) Status,
                                 Name.Replace(' ', '\xA0'), ReverseOnOff ? "1" : "0", mapper.GuidToInt(ZoneId, EntityType.Zone) ?? -1, mapper.GuidToInt(ActiveOverrideId, EntityType.Override) ?? -1,
                                 mapper.GuidToInt(TemperatureSensorForZoneId, EntityType.Zone) ?? -1);
        }

        /// <summary>
        /// Any non-empty temperature string marks the component as a reader; the value is kept as
        /// text and never parsed here.
        /// </summary>
        public bool IsTemperatureReader { get { return !string.IsNullOrEmpty(m_temperature); } }
        public string Temperature
        {
            get { return m_temperature; }
            set { m_temperature = value; }
        }

        #endregion

        #region IEquatable<IComponent> Members

        public bool Equals(IComponent other)
        {
            // Matches on serial number alone, ignoring case, so "ABC" and "abc" are equal; both
            // Snr values must be non-null.
            return other != null && other.Snr.ToLowerInvariant() == Snr.ToLowerInvariant();
        }

        #endregion

        #region ISellazaSerializable Members

        public bool Equals(ISellazaSerializable other)
        {
            // A non-component argument becomes null through the cast and so compares unequal.
            return Equals(other as IComponent);
        }

        #endregion

        public Guid ActiveOverrideId { get { return m_activeOverrideId; } set { if (m_activeOverrideId == value) return; m_activeOverrideId = value; } }
        public Guid TemperatureSensorForZoneId { get { return m_temperatureSensorForZoneId; } set { if (m_temperatureSensorForZoneId == value) return; m_temperatureSensorForZoneId = value; } }

        /// <summary>
        /// Maps the three-digit prefix to a device family through ranges tested in order. 168, 169
        /// and 210 are checked before the 160 to 179 and 200 to 219 ranges, so 168 gives
        /// ThermostatHeater3 rather than ThermostatHeater1, and 210 gives ThermostatHeater3 rather
        /// than ThermostatWall1. Prefixes below 100, from 140 to 159, from 240 to 249 and above 254
        /// give Unknown.
        /// </summary>
        private static ComponentType GetTypeFromSerialNumber(string serialNumber)
        {
            if (string.IsNullOrEmpty(serialNumber))
                return ComponentType.Unknown;

            int eui8 = int.Parse(serialNumber.Substring(0, 3), CultureInfo.InvariantCulture);

            if (100 <= eui8 && eui8 <= 119)
                return ComponentType.Sender;
            if (120 <= eui8 && eui8 <= 129)
                return ComponentType.OnOff1;
            if (130 <= eui8 && eui8 <= 139)
                return ComponentType.OnOff2;
            if (168 == eui8 || 169 == eui8 || 210 == eui8)
                return ComponentType.ThermostatHeater3;
            if (160 <= eui8 && eui8 <= 179)
                return ComponentType.ThermostatHeater1;
            if (180 <= eui8 && eui8 <= 189)
                return ComponentType.ThermostatHeater2;
            if (190 <= eui8 && eui8 <= 199)
                return ComponentType.ThermostatHeater3;
            if (200 <= eui8 && eui8 <= 219)
                return ComponentType.ThermostatWall1;
            if (220 <= eui8 && eui8 <= 224)
                return ComponentType.ThermostatWall2;
            if (225 <= eui8 && eui8 <= 229)
                return ComponentType.ThermostatWall3;
            if (230 <= eui8 && eui8 <= 239)
                return ComponentType.Giver;
            if (250 <= eui8 && eui8 <= 254)
                return ComponentType.Security;
            return ComponentType.Unknown;
        }

        /// <summary>
        /// Matches the exact prefix, so 101 lies in the Sender range above yet gets Unknown as its
        /// product name.
        /// </summary>
        private static ComponentProductName GetProductNameFromSerialNumber(string serialNumber)
        {
            if (string.IsNullOrEmpty(serialNumber))
                return ComponentProductName.Unknown;

            int eui8 = int.Parse(serialNumber.Substring(0, 3), CultureInfo.InvariantCulture);

            switch (eui8)
            {
                case 100:
                    return ComponentProductName.EC700;
                case 102:
                    return ComponentProductName.EC800EH;
                case 103:
                    return ComponentProductName.EC800Q868;
                case 105:
                    return ComponentProductName.EWTPLUS;
                case 120:
                    return ComponentProductName.RS700;
                case 121:
                    return ComponentProductName.RSX700;
                case 130:
                    return ComponentProductName.RCE700;
                case 160:
                    return ComponentProductName.R80RDC700;
                case 165:
                    return ComponentProductName.R80RDC700LST;
                case 168:
                    return ComponentProductName.NCU2R;
                case 169:
                    return ComponentProductName.DCU2R;
                case 170:
                    return ComponentProductName.Serie18;
                case 180:
                    return ComponentProductName.TWONC9;
                case 182:
                case 183:
                    return ComponentProductName.R80RSC700;
                case 184:
                    return ComponentProductName.NCU1R;
                case 186:
                    return ComponentProductName.DCU1R;
                case 190:
                    return ComponentProductName.RegS16700;
                case 192:
                    return ComponentProductName.R80TXF700;
                case 194:
                    return ComponentProductName.R80RXC700;
                case 198:
                    return ComponentProductName.NCUER;
                case 199:
                    return ComponentProductName.DCUER;
                case 200:
                    return ComponentProductName.TRB36700;
                case 210:
                    return ComponentProductName.NTB2R;
                case 220:
                    return ComponentProductName.TR36700;
                case 230:
                    {
                        // Only prefix 230 needs the next three digits; any other value falls out
                        // through break to Unknown, and the serial must be at least six characters
                        // long here.
                        string fourthToSixthNumber = serialNumber.Substring(3, 3);
                        switch (fourthToSixthNumber)
                        {
                            case "000":
                                return ComponentProductName.TCU700BTT;
                            case "001":
                                return ComponentProductName.TCU700PWR;
                            case "002":
                                return ComponentProductName.TCU700DGH;
                            case "003":
                                return ComponentProductName.TCU700EXT;
                        }
                    }
                    break;
                case 231:
                    return ComponentProductName.THB700;
                case 232:
                    return ComponentProductName.TXB700;
                case 233:
                    return ComponentProductName.MSW;
                case 234:
                    return ComponentProductName.SW4;
            }
            return ComponentProductName.Unknown;
        }

        public override string ToString()
        {
            // Unnamed components print a fixed placeholder instead of null.
            return Name ?? "NonameComponent";
        }

        #region ISellazaSerializable Members

        public ISellazaSerializable Copy()
        {
            // Rebuilding through the serial constructor derives type and product name again;
            // Temperature is not carried over, so the copy reports IsTemperatureReader as false.
            return new Component(Snr)
            {
                ZoneId = ZoneId,
                Status = Status,
                Name = Name,
                ReverseOnOff = ReverseOnOff,
                ActiveOverrideId = ActiveOverrideId,
                TemperatureSensorForZoneId = TemperatureSensorForZoneId
            };
        }

        public bool IsCreatedFromEntity(IIdMapper<EntityType> mapper, ISellazaSerializable obj, bool isADeleteCommand)
        {
            var that = obj as Component;
            if (that == null) return false;
            // A delete matches on Snr alone, compared case-sensitively unlike Equals; otherwise
            // status, name, flag and every link must match exactly. The mapper is not consulted.
            return isADeleteCommand ? Snr == that.Snr : (Snr == that.Snr && ZoneId == that.ZoneId && Status == that.Status && Name == that.Name && ReverseOnOff == that.ReverseOnOff && ActiveOverrideId == that.ActiveOverrideId && TemperatureSensorForZoneId == that.TemperatureSensorForZoneId);
        }

        public bool RemapToMatch(IIdMapper<EntityType> mapper, ISellazaSerializable obj)
        {
            // Always reports that nothing was remapped and leaves the mapper untouched.
            return false;
        }

        #endregion
    }
}

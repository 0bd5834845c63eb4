/*
 * Helpers shared across the program: name and serial-number validation, capability checks over
 * component lists, serial formatting, a task timeout wrapper and BinaryFormatter round-trips
 * through Base64. The comfort and eco helpers each use one set of component types, so the counting
 * and filtering versions stay complements of each other.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;
using Common.Enums;
using Common.Interfaces;

namespace Common
{
    public static class Extensions
    {
        public static bool IsValidSellazaName(this string str)
        {
            // A valid name is non-blank, has no carriage return and is at most 25 characters, so a
            // 26-character name is rejected.
            if (string.IsNullOrEmpty(str) || string.IsNullOrWhiteSpace(str) || str.Contains('\r') || str.Length > 25)
                return false;
            return true;
        }

        /// <summary>
        /// Accepts exactly twelve characters read as four three-digit groups, each parsed as an
        /// integer from 0 to 255; "100000000001" passes, while "256000000001" fails on its first
        /// group.
        /// </summary>
        public static bool IsValidSerialNumber(this string snr)
        {
            if (string.IsNullOrWhiteSpace(snr))
                return false;
            if (snr.Length != 12)
                return false;
            var segments = new int[4];
                for (int i = 0; i < segments.Length; ++i)
                {
                    var segment = 0;
                    if (!(int.TryParse(snr.Substring(i * 3, 3), out segment)))
                        return false;
                    if (segment < 0 || 255 < segment)
                        return false;
                }
            return true;
        }

        public static TemperatureSettingCapabilities GetComfortTemperatureCapabilities(this IList<IComponent> components)
        {
            // An empty list counts as settable for none. Only ThermostatHeater3 and
            // ThermostatWall3 can set comfort, so three components of which one qualifies give
            // CanSetForSomeComponents.
            if (components.Count == 0)
                return TemperatureSettingCapabilities.CanSetForNoComponents;

            var canSetComfortCount = components.Count(c => c.Type == ComponentType.ThermostatHeater3 || c.Type == ComponentType.ThermostatWall3);

            if (canSetComfortCount == components.Count)
                return TemperatureSettingCapabilities.CanSetForAllComponents;
            if (canSetComfortCount == 0)
                return TemperatureSettingCapabilities.CanSetForNoComponents;
            return TemperatureSettingCapabilities.CanSetForSomeComponents;
            
        }

        public static TemperatureSettingCapabilities GetEcoTemperatureCapabilities(this IList<IComponent> components)
        {
            if (components.Count == 0)
                return TemperatureSettingCapabilities.CanSetForNoComponents;

            // Eco adds ThermostatHeater2 and ThermostatWall2 to the comfort types.
            var canSetEcoCount = components.Count(c => c.Type == ComponentType.ThermostatHeater2 || c.Type == ComponentType.ThermostatHeater3 || c.Type == ComponentType.ThermostatWall2 || c.Type == ComponentType.ThermostatWall3);
            if (canSetEcoCount == components.Count)
                return TemperatureSettingCapabilities.CanSetForAllComponents;
            if (canSetEcoCount == 0)
                return TemperatureSettingCapabilities.CanSetForNoComponents;
            return TemperatureSettingCapabilities.CanSetForSomeComponents;
        }

        public static IList<IComponent> GetComponentsThatCannotSetComfort(this IList<IComponent> components)
        {
            // Returns the complement of the types counted above, so it is empty exactly when the
            // list is empty or every component can set the value.
            return components.Where(c => c.Type != ComponentType.ThermostatHeater3 && c.Type != ComponentType.ThermostatWall3).ToList();
        }

        public static IList<IComponent> GetComponentsThatCannotSetEco(this IList<IComponent> components)
        {
            return components.Where(c => c.Type != ComponentType.ThermostatHeater2 && c.Type != ComponentType.ThermostatHeater3 && c.Type != ComponentType.ThermostatWall2 && c.Type != ComponentType.ThermostatWall3).ToList();
        }

        /// <summary>
        /// Clamps instead of throwing when the range runs past the end: "abcdefg".SafeSubstring(5,
        /// 3) gives "fg", and a start at or past the end gives an empty string. A negative start
        /// still throws.
        /// </summary>
        public static string SafeSubstring(this string str, int startIndex, int length)
        {
            if (str.Length >= startIndex + length)
                return str.Substring(startIndex, length);
            if (str.Length > startIndex)
                return str.Substring(startIndex);
            return String.Empty;
        }

        public static string GetFormattedSerialNumber(this string serialNumber)
        {
            // "100000000001" becomes "100 000 000 001"; a short input leaves trailing groups
            // empty, so "1000" becomes "100 0  ".
            return string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3}",
                                 serialNumber.SafeSubstring(0, 3), serialNumber.SafeSubstring(3, 3),
                                 serialNumber.SafeSubstring(6, 3), serialNumber.SafeSubstring(9, 3));
        }

        public static string GetFormattedSerialNumber(this IComponent component)
        {
            return GetFormattedSerialNumber(component.Snr);
        }

        /// <summary>
        /// -1 waits for the task without limit, and 0 fails at once unless the task has already
        /// completed. Otherwise the task races a delay; on timeout a TimeoutException is thrown
        /// while the original task keeps running, since nothing cancels it. A faulted task rethrows
        /// its exception through await.
        /// </summary>
        public static async Task<T> WithTimeout<T>(this Task<T> task, int millisecondsTimeout)
        {
            if (task.IsCompleted || (millisecondsTimeout == -1))
                return await task;
            if (millisecondsTimeout == 0)
                throw new TimeoutException();

            var timeoutTask = Task.WhenAny(task, Task.Delay(millisecondsTimeout));
            if (task == await timeoutTask)
                return await task;

            throw new TimeoutException();
        }

        public static EntityType ToEntityType(this OverrideTarget target)
        {
            // Only Hub and Zone targets have an entity type; any other value throws
            // SellazaUnexpectedException, which then also escapes
            // OverrideBase.GetCommandStructure.
            switch(target)
            {
                case OverrideTarget.Hub:
                    return EntityType.Hub;
                case OverrideTarget.Zone:
                    return EntityType.Zone;
                default:
                    throw new SellazaUnexpectedException();
            }
        }

       

        public static string SerializeObjectToBase64String(object value)
        {
            byte[] array;
            // The object graph must be serializable by BinaryFormatter, as the [Serializable]
            // entity classes are; the bytes are returned as Base64 text.
            IFormatter formatter = new BinaryFormatter();
            using (var memoryStream = new MemoryStream())
            {
                formatter.Serialize(memoryStream, value);
                array = memoryStream.ToArray();
                memoryStream.Close();
            }
            return Convert.ToBase64String(array);
        }

        public static object DeserializeObjectFromBase64String(string base64String)
        {
            // Reverses SerializeObjectToBase64String; invalid Base64 makes
            // Convert.FromBase64String throw FormatException before any deserialization.
            var array = Convert.FromBase64String(base64String);
            object obj;
            IFormatter formatter = new BinaryFormatter();
            using (var memoryStream = new MemoryStream(array))
            {
                memoryStream.Seek(0, SeekOrigin.Begin);
                obj = formatter.Deserialize(memoryStream);
                memoryStream.Close();
            }
            return obj;
        }
    }
}

/*
 * Records whether pairing a device with a given serial number succeeded, in the
 * ISellazaSerializable shape used by the other entities. Copy duplicates both fields, and equality
 * needs an exact, case-sensitive serial match plus the same outcome.
 */
using System;
using Common.Interfaces;

namespace Common
{
    class ComponentPairing : IComponentPairing
    {
        public string Snr { get; set; }
        public bool PairingSuccessful { get; set; }

        public ComponentPairing(string snr, bool pairingSuccessful)
        {
            Snr = snr;
            PairingSuccessful = pairingSuccessful;
        }

        public ISellazaSerializable Copy()
        {
            return new ComponentPairing(Snr, PairingSuccessful);
        }

        public string GetCommandStructure(IIdMapper<EntityType> mapper)
        {
            throw new NotImplementedException();
        }

        public bool IsCreatedFromEntity(IIdMapper<EntityType> mapper, ISellazaSerializable obj, bool isADeleteCommand)
        {
            throw new NotImplementedException();
        }

        public bool RemapToMatch(IIdMapper<EntityType> mapper, ISellazaSerializable obj)
        {
            // Never changes the mapper and always reports no remap.
            return false;
        }

        public bool Equals(ISellazaSerializable obj)
        {
            var other = obj as IComponentPairing;
            // Any object that is not an IComponentPairing arrives as null through the cast and
            // compares unequal.
            return other != null && other.Snr == Snr && other.PairingSuccessful == PairingSuccessful;
        }
    }
}

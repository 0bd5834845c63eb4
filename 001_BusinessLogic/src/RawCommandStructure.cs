using System;
using Common;

namespace BusinessLogic
{
    /// <summary>
    /// Provides a command based on a raw string structure.
    /// Instances of this class are able to replace an entity id
    /// within the raw structure to match a new id. This enables
    /// mirroring of an entity while knowing the exact details 
    /// of the commands needed to generate it.
    /// </summary>
    [Serializable]
    public class RawCommandStructure : ISellazaSerializable
    {
        #region Private fields

        private string commandStructure;

        #endregion

        #region Constructors

        /// <summary>
        /// Takes a command structure string that represents
        /// one or more commands
        /// </summary>
        /// <param name="commandStructure">Command string structure.</param>
        public RawCommandStructure(string commandStructure)
        {
            this.commandStructure = commandStructure;
        }

        #endregion

        #region ISellazaSerializable implementation

        /// <summary>
        /// Returns a deep copy of this object.
        /// </summary>
        /// <returns>Returns a deep copy of this object</returns>
        public ISellazaSerializable Copy()
        {
            // Strings are immutable, so passing the same string reference gives an independent
            // copy.
            return new RawCommandStructure(commandStructure);
        }

        /// <summary>
        /// Returns the command string structure.
        /// </summary>
        /// <returns>Command string structure.</returns>
        public string GetCommandStructure(IIdMapper<EntityType> mapper)
        {
            return commandStructure;
        }

        public override int GetHashCode()
        {
            // Throws NullReferenceException if the instance was built with a null string.
            return commandStructure.GetHashCode();
        }

        /// <summary>
        /// Always returns true. 
        /// </summary>
        /// <param name="mapper">An <see cref="IIdMapper{EntityType}"/> mapper
        /// that can be used to determine the type of an id and therefore can
        /// be used to determine if this object was created from an entity</param>
        /// <param name="obj">The object that this object might have been generated from</param>
        /// <param name="isADeleteCommand">If true, the object in the <paramref name="obj"/>
        /// parameter will not be contained by the entity on which this object supposedly was created from</param>
        /// <returns>True if this object has the type of id that is generated from the 
        /// type of <paramref name="obj"/>. False otherwise. Always returns true</returns>
        public bool IsCreatedFromEntity(IIdMapper<EntityType> mapper, ISellazaSerializable obj, bool isADeleteCommand)
        {
            // Reports a match for every entity, whatever the mapper and the delete flag.
            return true;
        }

        public bool RemapToMatch(IIdMapper<EntityType> mapper, ISellazaSerializable obj)
        {
            return false;
        }

        public bool Equals(ISellazaSerializable obj)
        {
            RawCommandStructure raw = obj as RawCommandStructure;

            if (raw == null)
            {
                return false;
            }

            // Equality is ordinal string equality of the raw structure. This is consistent with
            // GetHashCode.
            return this.commandStructure == raw.commandStructure;
        }

        #endregion
    }
}

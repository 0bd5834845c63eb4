/*
 * Assigns a Guid to each integer id within each EntityType category and keeps the pairing in both
 * directions so it can be looked up either way. Each category has its own two-way map, which is
 * created the first time GetOrAddMapping sees that category. Every public lookup and change runs
 * under a lock on the dictionary of categories.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Common;

namespace Communication
{
    /// <summary>
    /// The two dictionaries are kept as mirrors of each other, so each key appears at most once on
    /// each side.
    /// </summary>
    [Serializable]
    class OneToOneMap<T1, T2>
    {
        Dictionary<T1, T2> t1t2 = new Dictionary<T1, T2>();

        Dictionary<T2, T1> t2t1 = new Dictionary<T2, T1>();

        public bool Contains(T1 t1)
        {
            return t1t2.ContainsKey(t1);
        }

        public bool Contains(T2 t2)
        {
            return t2t1.ContainsKey(t2);
        }

        /// <summary>
        /// Get throws KeyNotFoundException when the key is absent, so callers check Contains first.
        /// </summary>
        public T1 Get(T2 t2)
        {
            return t2t1[t2];
        }

        public T2 Get(T1 t1)
        {
            return t1t2[t1];
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException when either key is already present.
        /// </summary>
        public void Add(T1 t1, T2 t2)
        {
            t1t2.Add(t1, t2);
            t2t1.Add(t2, t1);
        }

        /// <summary>
        /// Both entries of the pair are removed. An absent key is ignored.
        /// </summary>
        public void Remove(T1 t1)
        {
            if (Contains(t1))
            {
                T2 t2 = Get(t1);
                t1t2.Remove(t1);
                t2t1.Remove(t2);
            }
        }

        public void Remove(T2 t2)
        {
            if (Contains(t2))
            {
                T1 t1 = Get(t2);
                t1t2.Remove(t1);
                t2t1.Remove(t2);
            }
        }

        internal int Count()
        {
            return t1t2.Count;
        }
    }


    /// <summary>
    /// Maintains a map of one or more integer IDs to Guids.
    /// </summary>
    [Serializable]
    public class IdMapper : IIdMapper<EntityType>
    {
        private Dictionary<EntityType, OneToOneMap<Guid, int>> maps;

        public IdMapper()
        {
            maps = new Dictionary<EntityType, OneToOneMap<Guid, int>>();
        }

        /// <summary>
        /// Returns null when the category has no map yet or when the guid is not mapped.
        /// </summary>
        public int? GuidToInt(Guid guid, EntityType category)
        {
            lock (maps)
            {
                OneToOneMap<Guid, int> idmap;
                if (maps.TryGetValue(category, out idmap))
                {
                    if (idmap.Contains(guid))
                    {
                        return idmap.Get(guid);
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// The same id always returns the same Guid, and an id seen for the first time gets a new
        /// random Guid.
        /// </summary>
        public Guid GetOrAddMapping(int id, EntityType category)
        {
            lock (maps)
            {
                Guid guid;
                OneToOneMap<Guid, int> idmap;
                if (!maps.TryGetValue(category, out idmap))
                {
                    idmap = new OneToOneMap<Guid, int>();
                    maps.Add(category, idmap);
                }
                if (idmap.Contains(id))
                {
                    // if it contains the id, get the guid
                    guid = idmap.Get(id);
                }
                else
                {
                    // no id, so create new guid
                    guid = Guid.NewGuid();
                    //
                    // *** GUID IS NOT PERSISTED HERE
                    //
                    idmap.Add(guid, id);
                }
                return guid;
            }
        }

        /// <summary>
        /// Update the mapping after synchronisation.
        /// </summary>
        public void UpdateMapping(int id, Guid guid, EntityType category)
        {
            lock (maps)
            {
                OneToOneMap<Guid, int> idmap;
                if (maps.TryGetValue(category, out idmap))
                {
                    idmap.Remove(guid);
                    idmap.Remove(id);
                    idmap.Add(guid, id);
                }
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("IdMapper: ");
            foreach (KeyValuePair<EntityType, OneToOneMap<Guid, int>> kvp in maps)
            {
                // Count is the number of pairs in that category.
                sb.Append(kvp.Key + ": " + kvp.Value.Count() + " item(s). ");
            }
            return sb.ToString();
        }
    }
}

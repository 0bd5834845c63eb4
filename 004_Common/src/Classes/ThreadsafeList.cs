/*
 * Wraps a List so that every operation runs under one private lock, letting several threads share
 * it. Where and FindAll hand back new lists built inside the lock, so callers can iterate them
 * without holding it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Common.Classes
{
    public class ThreadsafeList<T>
    {
        private List<T> _list = new List<T>();
        private Object _sync = new Object();

        public void Add(T value)
        {
            lock(_sync)
            {
                // Re-adding an equal value moves it to the end, so each value appears at most
                // once.
                if (_list.Contains(value))
                {
                    _list.Remove(value);
                }

                _list.Add(value);   
            }
        }

        public List<T> Where(Func<T, bool> func)
        {
            lock (_sync)
            {
                return _list.Where(func).ToList();    
            }
        }

        public IEnumerable<T> FindAll(Predicate<T> filter)
        {
            lock (_sync)
            {
                return _list.FindAll(filter);
            }
        }

        public void Remove(T item)
        {
            lock (_sync)
            {
                _list.Remove(item);   
            }
        }

        public void Clear()
        {
            lock (_sync)
            {
                _list.Clear();
            }
        }
    }
}

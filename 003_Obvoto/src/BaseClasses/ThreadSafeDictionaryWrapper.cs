/*
 * Wraps a dictionary so that every read and write passes through one private lock, letting several
 * threads share it. The constructor mode chooses a hash-based or a key-ordered store. Members that
 * return collections copy them into new lists while the lock is held, so callers can iterate the
 * copies without holding the lock.
 */
using System.Collections.Generic;
using System.Linq;

namespace BaseClasses
{
    public class ThreadSafeDictionaryWrapper<TKey, TValue>
    {
        private readonly IDictionary<TKey, TValue> _dictionary;
        private readonly object _lock = new object();

        public ThreadSafeDictionaryWrapper(ThreadSafeDictionaryWrapperMode mode = ThreadSafeDictionaryWrapperMode.Standard)
        {
            // Standard gives a plain Dictionary; Sorted gives a SortedDictionary, so Keys, Values
            // and ToList come back ordered by the key type's default comparer.
            switch (mode)
            {
                case ThreadSafeDictionaryWrapperMode.Standard:
                    _dictionary = new Dictionary<TKey, TValue>();
                    break;
                case ThreadSafeDictionaryWrapperMode.Sorted:
                    _dictionary = new SortedDictionary<TKey, TValue>();
                    break;
            }
        }

        public TValue this[TKey key]
        {
            get
            {
                lock (_lock)
                {
                    // A missing key throws KeyNotFoundException; use TryGetValue to probe without
                    // an exception.
                    return _dictionary[key];
                }
            }
            set
            {
                lock (_lock)
                {
                    _dictionary[key] = value;
                }
            }
        }

        public List<TKey> Keys
        {
            get
            {
                lock (_lock)
                {
                    // The copy is a snapshot: later writes to the dictionary do not show up in the
                    // returned list.
                    return _dictionary.Keys.ToList();
                }
            }
        }

        public List<TValue> Values
        {
            get
            {
                lock (_lock)
                {
                    return _dictionary.Values.ToList();
                }
            }
        }

        public void Add(TKey key, TValue value)
        {
            lock (_lock)
            {
                // Unlike the indexer setter, this throws ArgumentException when the key already
                // exists.
                _dictionary.Add(key, value);
            }
        }

        public bool ContainsKey(TKey key)
        {
            lock (_lock)
            {
                return _dictionary.ContainsKey(key);
            }
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            lock (_lock)
            {
                return _dictionary.TryGetValue(key, out value);
            }
        }

        public void Clear()
        {
            lock (_lock)
            {
                _dictionary.Clear();
            }
        }

        public List<KeyValuePair<TKey, TValue>> ToList()
        {
            lock (_lock)
            {
                return _dictionary.ToList();
            }
        }
    }
}

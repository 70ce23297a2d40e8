/*
 * Guards a list with one private lock so that several threads can share it. Queries such as
 * Select, Single and ToDictionary run their delegates and build a new result while the lock is
 * held. The internal list is also exposed directly, so callers can subscribe to events on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BaseClasses
{
    public class ThreadSafeListWrapper<T>
    {
        private readonly IList<T> _list;
        private readonly object _lock = new object();

        public ThreadSafeListWrapper()
        {
            _list = new List<T>();
        }

        /// <summary>
        /// The given list is wrapped as it is, not copied, so its concrete type, such as an
        /// ObservableCollection, keeps its own behaviour.
        /// </summary>
        public ThreadSafeListWrapper(IList<T> list)
        {
            _list = list;
        }

        public T this[int i]
        {
            get
            {
                lock (_lock)
                {
                    return _list[i];
                }
            }
            set
            {
                lock (_lock)
                {
                    _list[i] = value;
                }
            }
        }

        /// <summary>
        /// Returned without taking the lock; callers use it to reach list-specific members, for
        /// example to cast it back to ObservableCollection and subscribe to CollectionChanged.
        /// </summary>
        public IList<T> GetInternalList()
        {
            return _list;
        }

        public void Add(T t)
        {
            lock (_lock)
            {
                _list.Add(t);
            }
        }

        public void AddRange(IEnumerable<T> ts)
        {
            lock (_lock)
            {
                // Items are added one at a time under a single lock, so other threads never see a
                // partly added range.
                foreach (T t in ts)
                {
                    _list.Add(t);
                }
            }
        }

        public void Remove(T t)
        {
            lock (_lock)
            {
                _list.Remove(t);
            }
        }

        public void Clear()
        {
            lock (_lock)
            {
                _list.Clear();
            }
        }

        public void ForEach(Action<T> body)
        {
            lock (_lock)
            {
                // The body runs while the lock is held, so calls from other threads wait until
                // every item has been visited.
                foreach (T t in _list)
                {
                    body(t);
                }
            }
        }

        public List<T> ToList()
        {
            lock (_lock)
            {
                return new List<T>(_list);
            }
        }

        public List<TResult> Select<TResult>(Func<T, TResult> selector)
        {
            lock (_lock)
            {
                return _list.Select(selector).ToList();
            }
        }

        public T Single(Func<T, bool> predicate)
        {
            lock (_lock)
            {
                // Throws InvalidOperationException when no item or more than one item matches.
                return _list.Single(predicate);
            }
        }

        public Dictionary<TKey, TValue> ToDictionary<TKey, TValue>(Func<T, TKey> keySelector, Func<T, TValue> valueSelector)
        {
            lock (_lock)
            {
                // Throws ArgumentException when two items produce the same key.
                return _list.ToDictionary(keySelector, valueSelector);
            }
        }
    }
}

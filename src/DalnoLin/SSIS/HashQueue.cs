using System.Collections;
using System.Collections.Generic;

namespace  DalnoLin.SSIS
{
    /// <summary>
    /// Queue that doesn't allow duplicates, thread safe.
    /// </summary>
    public class HashQueue<K>
    {
        readonly Queue<K> _queue;
        /// <summary>
        /// Mirrors the queue's contents for fast duplicate checks. Every add to or removal from
        /// _queue must be matched here, or the two fall out of step.
        /// </summary>
        readonly Hashtable _hashtable;

        /// <summary>
        /// Hashqueue that doesn't allow duplicates, thread safe.
        /// </summary>
        public HashQueue()
        {
            _queue = new Queue<K>();
            _hashtable = new Hashtable();
        }

        /// <summary>
        /// Return the number of entries in the queue.
        /// </summary>
        public int Count
        {
            get
            {
                lock (_lock)
                {
                    return _queue.Count;
                }
            }
        }

        /// <summary>
        /// Returns whether or not the queue contains the specified key.
        /// </summary>
        public bool Contains(K key)
        {
            lock (_lock)
            {
                return _hashtable.Contains(key);
            }
        }

        /// <summary>
        /// Queue the key, but only if it isn't already in the queue.
        /// Return indicating whether it was queued or not.
        /// </summary>
        public bool Enqueue(K key)
        {
            lock (_lock)
            {
                // Hashtable rejects a null key with an exception, so null can never be queued.
                if (!_hashtable.Contains(key))
                {
                    _queue.Enqueue(key);
                    _hashtable.Add(key, true);
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Queues all items in the collection, but only
        /// if they are not already in the queue.
        /// Returns the number of items that were not already queued
        /// (and were queued by this call).
        /// If underlying collection will be changed by another thread, clone
        /// it and pass the clone, or the enumeration will throw an exception.
        /// </summary>
        public int EnqueueRange(IEnumerable keySet)
        {
            int count = 0;
            // Held for the whole enumeration so the batch is added without other threads
            // interleaving. Duplicates within keySet itself are queued only once.
            lock (_lock)
            {
                // Each element is cast to K. One of another type throws partway through, and the
                // elements before it stay queued.
                foreach (K key in keySet)
                {
                    if (!_hashtable.Contains(key))
                    {
                        _queue.Enqueue(key);
                        _hashtable.Add(key, true);
                        ++count;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Return the first key in the queue.
        /// </summary>
        public K Dequeue()
        {
            lock (_lock)
            {
                if (_queue.Count > 0)
                {
                    K key = _queue.Dequeue();
                    _hashtable.Remove(key);
                    return key;
                }
            }
            // An empty queue yields default(K), which looks the same as a queued default value
            // such as 0.
            return default(K);
        }

        readonly object _lock = new object();
    }
}

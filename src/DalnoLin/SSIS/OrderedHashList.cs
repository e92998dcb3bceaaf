using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace DalnoLin.SSIS
{
    /// <summary>
    /// Retrieves values by key, but also purports to keep track of multiple entries
    /// coming in with the same arrival order number, and allowing retrieval and
    /// batching by arrival order numbers, not just keys.
    /// Thread safe in all methods.
    /// </summary>
    public class OrderedHashList<K, V>
    {
        /// <summary>
        /// Immutable. The key table holds the whole entry, while the arrival-order table holds only
        /// its key.
        /// </summary>
        class OrderedHashListEntry
        {

            public OrderedHashListEntry(K key, V value, int arrivalOrder)
            {
                _key = key;
                _value = value;
                _arrivalOrder = arrivalOrder;
            }

            /// <summary>
            /// Returns the key of this entry.
            /// </summary>
            public K Key { get { return _key; } }
            private readonly K _key;

            /// <summary>
            /// Returns the retrieved value.
            /// </summary>
            public V Value { get { return _value; } }
            private readonly V _value;

            /// <summary>
            /// Returns the arrival order of this entry.
            /// </summary>
            public int ArrivalOrder { get { return _arrivalOrder; } }
            readonly int _arrivalOrder;

            /// <summary>
            /// Returns the string representation of this item.
            /// </summary>
            public override string ToString()
            {
                return "["
                        + _key.ToString()
                        + "]."
                        + "["
                        + _arrivalOrder.ToString()
                        + "]."
                        + "["
                        + _value.ToString()
                        + "]";
            }
        }

        /// <summary>
        /// Add, Remove and Clear change both tables together under _lock, so a key found through
        /// one table always has its entry in the other.
        /// </summary>
        readonly Hashtable _entriesByKey;
        readonly Hashtable _keysByArrivalOrder;
        public OrderedHashList()
        {
            _entriesByKey = new Hashtable();
            _keysByArrivalOrder = new Hashtable();
            _keysInArrivalOrder = new List<K>();
            _deletedKeysInArrivalOrder = new Hashtable();
        }

        /// <summary>
        /// Return the number of entries in the list.
        /// </summary>
        public int Count
        {
            get
            {
                lock (_lock)
                {
                    // Counted from _entriesByKey, because _keysInArrivalOrder may still hold
                    // removed keys until the next purge.
                    return _entriesByKey.Count;
                }
            }
        }

        /// <summary>
        /// Return all of the values in the list.
        /// </summary>
        public List<V> Values
        {
            get
            {
                List<V> values = new List<V>();
                // Copied under the lock so callers get a snapshot; the order follows the
                // Hashtable, not arrival order.
                lock (_lock)
                {
                    foreach (OrderedHashListEntry entry in _entriesByKey.Values)
                    {
                        values.Add(entry.Value);
                    }
                }
                return values;
            }
        }

        /// <summary>
        /// Empty entire collection.
        /// </summary>
        public void Clear()
        {
            lock (_lock)
            {
                _entriesByKey.Clear();
                _keysByArrivalOrder.Clear();
                _keysInArrivalOrder.Clear();
                _deletedKeysInArrivalOrder.Clear();
            }
        }

        /// <summary>
        /// Add value to this list, using key and arrivalOrder as unique keys.
        /// </summary>
        public void Add(K key, V value, int arrivalOrder)
        {
            OrderedHashListEntry entry = new OrderedHashListEntry(key, value, arrivalOrder);
            lock (_lock)
            {
                // Keys and arrival orders must each be unique; a duplicate throws before any table
                // is changed.
                if (_entriesByKey.Contains(key))
                {
                    if (Debugger.IsAttached) Debugger.Break();
                    throw new InvalidOperationException("Key (" + key.ToString() + ") already exists in the collection");
                }
                if (_keysByArrivalOrder.ContainsKey(arrivalOrder))
                {
                    if (Debugger.IsAttached) Debugger.Break();
                    throw new InvalidOperationException("Arrival order (" + arrivalOrder.ToString() + ") already exists in the collection");
                }
                // A removed key that comes back must leave the ordered list before it is entered again.
                if (_deletedKeysInArrivalOrder.ContainsKey(key)) PurgeDeletedKeysInArrivalOrder();
                // Without that purge the key would sit twice in _keysInArrivalOrder, and the next
                // purge, which drops every copy of a deleted key, would also drop the live one.
                try
                {
                    _entriesByKey.Add(entry.Key, entry);
                    _keysByArrivalOrder.Add(entry.ArrivalOrder, entry.Key);
                    // Appended at the end, so the list stays ascending only if arrival orders are
                    // added in increasing order, which the binary search in IndexOfArrivalOrder
                    // assumes.
                    _keysInArrivalOrder.Add(entry.Key);
                }
                catch (Exception e)
                {
                    if (Debugger.IsAttached) Debugger.Break();
                    throw new ApplicationException("Unexpected exception in OrderedHashList.Add: " + e.Message, e);
                }
            }
        }

        /// <summary>
        /// Removes the item at key, returning the item at key.
        /// </summary>
        public V Remove(K key)
        {
            // A key that is not present returns default(V) without error.
            V item = default(V);
            lock (_lock)
            {
                // Get the correlating entry.
                OrderedHashListEntry entry = (OrderedHashListEntry)_entriesByKey[key];

                // Found the entry, so remove it from the collection.
                if (entry != null)
                {
                    try
                    {
                        // Remove the actual item.
                        item = entry.Value;

                        // Remove entry from collections.
                        _entriesByKey.Remove(entry.Key);
                        _keysByArrivalOrder.Remove(entry.ArrivalOrder);
                        // The key stays in _keysInArrivalOrder and is dropped in bulk by the next
                        // purge. A key is in the deleted set only while absent from _entriesByKey,
                        // so this Add never meets a duplicate.
                        _deletedKeysInArrivalOrder.Add(entry.Key, true);
                    }
                    catch (Exception e)
                    {
                        if (Debugger.IsAttached) Debugger.Break();
                        throw new ApplicationException("Unexpected exception in OrderedHashList.Remove removing entry from internal structures: " + e.Message, e);
                    }
                }
            }
            return item;
        }

        public bool ContainsKey(K key)
        {
            lock (_lock)
            {
                return _entriesByKey.ContainsKey(key);
            }
        }

        /// <summary>
        /// Returns the value corresponding to the entries arrival order number or the
        /// default value if the arrival order isn't found.
        /// </summary>
        public V GetValueAtArrivalOrder(int arrivalOrder)
        {
            lock (_lock)
            {
                if (_keysByArrivalOrder.ContainsKey(arrivalOrder))
                {
                    K key = (K)_keysByArrivalOrder[arrivalOrder];
                    OrderedHashListEntry entry = (OrderedHashListEntry)_entriesByKey[key];
                    return entry.Value;
                }
            }
            // From the result alone, a missing arrival order cannot be told from a stored
            // default(V).
            return default(V);
        }

        /// <summary>
        /// Returns the key corresponding to the entries arrival order number or
        /// the default value if the arrival order isn't found.
        /// </summary>
        public K GetKeyAtArrivalOrder(int arrivalOrder)
        {
            lock (_lock)
            {
                if (_keysByArrivalOrder.ContainsKey(arrivalOrder))
                {
                    return (K)_keysByArrivalOrder[arrivalOrder];
                }
            }
            return default(K);
        }

        /// <summary>
        /// Returns the arrival order for the key or -1 if the key isn't found.
        /// </summary>
        public int GetArrivalOrderOfKey(K key)
        {
            lock (_lock)
            {
                if (_entriesByKey.ContainsKey(key))
                {
                    OrderedHashListEntry entry = (OrderedHashListEntry)_entriesByKey[key];
                    return entry.ArrivalOrder;
                }
            }
            // -1 means not found only while callers never use -1 as an arrival order.
            return -1; //not found
        }

        /// <summary>
        /// Returns the entire list of keys.
        /// </summary>
        public List<K> GetKeys()
        {
            List<K> keyList = new List<K>();

            // Local copy of keys, so any key deletions won't hang us on the enumeration
            ArrayList keys = new ArrayList();

            // Only the copy happens under the lock; the cast to K and the fill of the result run
            // outside it, in Hashtable order.
            lock (_lock)
            {
                // Retrieve keys from collection
                keys.AddRange(_entriesByKey.Keys);
            }
            // Copy the local set into the result list.
            foreach (K key in keys)
            {
                keyList.Add(key);
            }

            return keyList;
        }

        /// <summary>
        /// Returns all of the keys from the entry corresponding to the fromArrivalOrder
        /// to the entry corresponding to the toArrivalOrder (the whole range must be
        /// contained in the list, otherwise the list from some position after to is
        /// returned).
        /// This is done through the magic of a binary search.
        /// </summary>
        public List<K> GetKeys(int fromArrivalOrder, int toArrivalOrder)
        {
            List<K> keys = new List<K>();

            lock (_lock)
            {
                try
                {
                    if (_entriesByKey.Count > 0)
                    {
                        //determine starting index for cropping the set
                        int start;
                        int end;

                        // Just find the closest approximation of where the supplied
                        // arrival order is for the starting and ending values
                        try
                        {
                            // IndexOfArrivalOrder purges first, so these indexes refer to the list
                            // of live keys. Its closest match may lie on either side of the
                            // target, so each bound is widened by one and clamped before the scans
                            // below narrow it.
                            start = Math.Max(0, IndexOfArrivalOrder(fromArrivalOrder, true) - 1);
                            end = Math.Min(IndexOfArrivalOrder(toArrivalOrder, true) + 1, _keysInArrivalOrder.Count - 1);
                        }
                        catch (Exception e)
                        {
                            if (Debugger.IsAttached) Debugger.Break();
                            throw new ApplicationException("Unexpected exception in OrderedHashList.GetKeys determining start and end positions to retrieve: " + e.Message, e);
                        }

                        try
                        {
                            // Increment to exact start.
                            bool found = false;
                            // Moves start to the first key whose arrival order is at least
                            // fromArrivalOrder; if there is none, start ends at Count and nothing
                            // is returned.
                            while (!found && start < _keysInArrivalOrder.Count)
                            {
                                K key = _keysInArrivalOrder[start];
                                OrderedHashListEntry entry = (OrderedHashListEntry)_entriesByKey[key];

                                if (entry.ArrivalOrder >= fromArrivalOrder)
                                {
                                    found = true;
                                }
                                else
                                {
                                    start++;
                                }
                            }

                            // Increment to exact end.
                            found = false;
                            // Moves end back to the last key at or below toArrivalOrder; it can
                            // reach -1.
                            while (!found && end >= 0)
                            {
                                K key = _keysInArrivalOrder[end];
                                OrderedHashListEntry entry = (OrderedHashListEntry)_entriesByKey[key];

                                if (entry.ArrivalOrder <= toArrivalOrder)
                                {
                                    found = true;
                                }
                                else
                                {
                                    end--;
                                }
                            }
                            // We didn't find the precise range as we were anticipating, but
                            // return an empty dataset rather than blow up when enumerating.
                            end = Math.Max(end, start - 1);
                        }
                        catch (Exception e)
                        {
                            if (Debugger.IsAttached) Debugger.Break();
                            throw new ApplicationException("Unexpected exception in OrderedHashList.GetKeys refining start and end positions to retrieve: " + e.Message, e);
                        }

                        // Retrieve keys from collection
                        try
                        {
                            // After the clamp above, end - start + 1 is never negative. For
                            // arrival orders 1, 3, 5 and a range of 4 to 4, start is 2, end is 1
                            // and the result is empty.
                            if (start < _keysInArrivalOrder.Count)
                            {
                                keys.AddRange(_keysInArrivalOrder.GetRange(start, end - start + 1));
                            }
                        }
                        catch (Exception e)
                        {
                            if (Debugger.IsAttached) Debugger.Break();
                            throw new ApplicationException("Unexpected exception in OrderedHashList.GetKeys retrieving keyset: " + e.Message, e);
                        }
                    }
                }
                catch (Exception e)
                {
                    if (Debugger.IsAttached) Debugger.Break();
                    throw e;
                }
            }

            return keys;
        }

        /// <summary>
        /// Return the value stored under the key.
        /// </summary>
        public V this[K key]
        {
            get
            {
                lock (_lock)
                {
                    // Missing keys return default(V), as in Remove and GetValueAtArrivalOrder.
                    if (_entriesByKey.ContainsKey(key))
                    {
                        OrderedHashListEntry entry = (OrderedHashListEntry)_entriesByKey[key];
                        return entry.Value;
                    }
                }
                return default(V);
            }
        }

        /// <summary>
        /// Uses binary search to return the index position of the key with the specified arrival order.
        /// If there is no element with exactly the arrival order, the closest index is returned, if closeEnough is true, otherwise -1 is returned (if closeEnough is false).
        /// NOTE: This method assumes that the keyList is ascending.
        /// </summary>
        private int IndexOfArrivalOrder(int arrivalOrder, bool closeEnough)
        {
            // Purging first keeps removed keys out of the search, since their _entriesByKey lookup
            // would return null.
            PurgeDeletedKeysInArrivalOrder();
            // For 0 with closeEnough, index 0 is returned without searching, whatever arrival
            // order it holds, and even when the list is empty.
            if (arrivalOrder == 0)
            {
                if (closeEnough) return 0;
            }
            if (_keysInArrivalOrder.Count == 0) return -1;
            return IndexOfArrivalOrder_Helper(0, arrivalOrder, closeEnough, 0, _keysInArrivalOrder.Count - 1);
        }

        private int IndexOfArrivalOrder_Helper(int depth, int arrivalOrder, bool closeEnough, int fromIndex, int toIndex)
        {
            // Every call shrinks the range by at least one and roughly halves it, so an
            // int-indexed list needs about 31 levels; going deeper means the range stopped
            // shrinking.
            if (depth > 32)
            {
                if (Debugger.IsAttached) Debugger.Break();
                throw new ApplicationException("Stack overflow condition detected in OrderedHashList.IndexOfArrivalOrder_Helper.");
            }

            int midIndex = (fromIndex + toIndex) / 2;
            K key;
            try
            {
                key = _keysInArrivalOrder[midIndex];
            }
            catch (Exception e)
            {
                if (Debugger.IsAttached) Debugger.Break();
                throw new ApplicationException("OrderedHashList.IndexOfArrivalOrder_Helper had an exception retrieving index "
                    + midIndex.ToString() + " from key list (count: " + _keysInArrivalOrder.Count.ToString() + "): " + e.Message, e);
            }

            OrderedHashListEntry entry = (OrderedHashListEntry)_entriesByKey[key];

            // Found it, so return the key.
            if (entry.ArrivalOrder == arrivalOrder)
            {
                return midIndex;
            }

            // More than one entry left to check, so keep going.
            if (fromIndex != toIndex)
            {
                // Arrival order is in the first half, so go to that half of the array.
                if (entry.ArrivalOrder > arrivalOrder)
                {
                    // Math.Max keeps the range from inverting when midIndex equals fromIndex: for
                    // indexes 4 and 5, midIndex is 4 and the new upper bound stays 4.
                    return IndexOfArrivalOrder_Helper(depth + 1, arrivalOrder, closeEnough, fromIndex, Math.Max(fromIndex, midIndex - 1));
                }
                // Arrival order is in the second half, so go to that half of the array.
                else
                {
                    return IndexOfArrivalOrder_Helper(depth + 1, arrivalOrder, closeEnough, Math.Min(midIndex + 1, toIndex), toIndex);
                }
            }
            // No midpoints left to break down, so return, closeEnough or no.
            else
            {
                if (closeEnough)
                {
                    // The last index left may hold an arrival order just above or just below the
                    // target: for 1, 3, 5, target 4 gives index 2 (5) and target 2 gives index 0
                    // (1).
                    return fromIndex;
                }
                return -1;
            }
        }

        /// <summary>
        /// Rebuilds the list without deleted keys, keeping the remaining order and dropping every
        /// copy of a deleted key. It runs only while the caller holds _lock.
        /// </summary>
        private void PurgeDeletedKeysInArrivalOrder()
        {
            if (_deletedKeysInArrivalOrder.Count > 0)
            {
                List<K> keysInArrivalOrder = new List<K>();
                for (int i = 0; i < _keysInArrivalOrder.Count; i++)
                {
                    if (!_deletedKeysInArrivalOrder.ContainsKey(_keysInArrivalOrder[i]))
                    {
                        keysInArrivalOrder.Add(_keysInArrivalOrder[i]);
                    }
                }
                // The list is replaced rather than edited in place, which is why this field is not
                // readonly.
                _keysInArrivalOrder = keysInArrivalOrder;
                _deletedKeysInArrivalOrder.Clear();
            }
        }

        List<K> _keysInArrivalOrder;
        readonly Hashtable _deletedKeysInArrivalOrder;
        readonly object _lock = new object();
    }
}

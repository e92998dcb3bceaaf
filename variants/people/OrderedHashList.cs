using System;
using Microsoft.SqlServer.Dts.Runtime;
using Wrapper = Microsoft.SqlServer.Dts.Runtime.Wrapper;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace DalnoLin.SSIS
{
	/// <summary>
	/// Keeps each key together with an int arrival order, so it can be found by key or by arrival
	/// order, and a key range can be pulled out in arrival order. Every public member takes _lock,
	/// and the private helpers expect the caller to already hold it.
	/// </summary>
	public class OrderedHashList<K, V>
	{
		#region Fields
		private readonly Hashtable _entriesByKey;
		private readonly Hashtable _keysByArrivalOrder;
		/// <summary>
		/// Keys in the order Add received them. Removed keys stay here until
		/// PurgeDeletedKeysInArrivalOrder runs, so this list can be longer than Count. The binary
		/// search assumes the list ascends by arrival order, and that only holds when Add is called
		/// with rising arrival orders.
		/// </summary>
		private List<K> _keysInArrivalOrder;
		/// <summary>
		/// Keys removed since the last purge, used as a set. Removal stays cheap and the list is
		/// compacted only when an ordered lookup needs it.
		/// </summary>
		private readonly Hashtable _deletedKeysInArrivalOrder;
		private readonly object _lock = new object();
		#endregion
		
		#region Methods
		public OrderedHashList() 
		{
			_entriesByKey = new Hashtable();
			_keysByArrivalOrder = new Hashtable();
			_keysInArrivalOrder = new List<K>();
			_deletedKeysInArrivalOrder = new Hashtable();
		}
		#endregion
		
		#region Properties
		/// <summary>
		/// Counts live entries only; removed keys still waiting in the ordered list are not
		/// included.
		/// </summary>
		public int Count
		{
			get
			{
				int count;
				lock(_lock)
				{
					count = _entriesByKey.Count;
				}
				return count;
			}
		}

		/// <summary>
		/// Follows Hashtable enumeration order, not arrival order.
		/// </summary>
		public List<V> Values
		{
			get
			{
				List<V> values = new List<V>();
				lock(_lock)
				{
					foreach(OrderedHashListEntry entry in _entriesByKey.Values)
					{
						values.Add(entry.Value);
					}
				}
				return values;
			}
		}
		#endregion
		
		#region Public Methods
  		/// <summary>
  		/// All four structures must be cleared together, or the ordered list would refer to keys
  		/// missing from _entriesByKey.
  		/// </summary>
  		public void Clear()
		{
			lock(_lock)
			{
				_entriesByKey.Clear();
				_keysByArrivalOrder.Clear();
				_keysInArrivalOrder.Clear();
				_deletedKeysInArrivalOrder.Clear();
			}
		}
  		
		/// <summary>
		/// Adds the specified value to the object, using the specified key and 
		/// arrival order.
		/// </summary>
		public void Add(K key, V value, int arrivalOrder)
		{
			// The entry touches no shared state, so it is built before taking the lock.
			OrderedHashListEntry obj = new OrderedHashListEntry(key, value, arrivalOrder);
			
			// Both uniqueness checks run before anything is stored, so a duplicate key or arrival
			// order throws and leaves the collection unchanged. A null key throws from
			// Hashtable.Contains.
			lock(_lock)
			{
				// Make sure the key is unique
				if (_entriesByKey.Contains(key))
				{
					if (Debugger.IsAttached) Debugger.Break();
					throw new InvalidOperationException("Key (" + key.ToString() + ") already exists in the collection");
				}
				
				// Make sure the arrival order is unique
				if (_keysByArrivalOrder.ContainsKey(arrivalOrder))
				{
					if (Debugger.IsAttached) Debugger.Break();
					throw new InvalidOperationException("Arrival order (" + arrivalOrder.ToString() + ") already exists in the collection");
				}
				
				// A removed key that comes back must leave the ordered list before it is entered again
				if (_deletedKeysInArrivalOrder.ContainsKey(key))
				{
					// The purge works by key. Without it, the stale copy and this new copy would
					// both be dropped on the next purge, and a later Remove of this key would hit
					// a duplicate in _deletedKeysInArrivalOrder.Add.
					PurgeDeletedKeysInArrivalOrder();
				}
				
				try
				{
					_entriesByKey.Add(key, obj);
					_keysByArrivalOrder.Add(obj.ArrivalOrder, obj.Key);
					_keysInArrivalOrder.Add(obj.Key);
				}
				catch (Exception exc)
				{
					if (Debugger.IsAttached) Debugger.Break();
					throw new ApplicationException("Unexpected exception in OrderedHashList.Add: " + exc.Message, exc);
				}
			}
		}
		
		/// <summary>
		/// Removes specified key and its corresponding value from the object.
		/// </summary>
		/// <returns>The value, or null if the value was not in the object.
		/// </returns>
		public V Remove(K key)
		{
			V value;
			
			value = default(V);
			
			lock(_lock)
			{
				OrderedHashListEntry entry;
				
				// The Hashtable indexer gives null for a missing key, so an absent key returns
				// default(V) and changes nothing.
				entry = (OrderedHashListEntry)_entriesByKey[key];
			
				if (entry != null)
				{
					try
					{
						// Retrieve the value
						value = entry.Value;
						
						// Remove from the local lookup
						_entriesByKey.Remove(entry.Key);
						// The key stays in _keysInArrivalOrder for now. _deletedKeysInArrivalOrder
						// marks it so the next purge drops it.
						_keysByArrivalOrder.Remove(entry.ArrivalOrder);
						
						// Add to the deleted keys lookup, to remove the 
						// key from the v list, later
						_deletedKeysInArrivalOrder.Add(entry.Key, true);
					}
					catch (Exception exc)
					{
						if (Debugger.IsAttached) Debugger.Break();
						throw new ApplicationException("Unexpected exception in OrderedHashList.Remove removing entry from internal structures: " + exc.Message, exc);
					}
				}
			}
			
			return value;
		}

		/// <summary>
		/// Returns whether or not the key exists in the object.
		/// </summary>
		public bool ContainsKey(K key)
		{
			bool contains;
			lock(_lock)
			{
				contains = _entriesByKey.ContainsKey(key);
			}
			return contains;
		}
		
		/// <summary>
		/// Retrieves the value, given the arrival order.
		/// </summary>
		/// <returns>
		/// The value in the object that has the specified arrival order; 
		/// or null if it is not in the object.
		/// </returns>
		public V GetValueAtArrivalOrder(int arrivalOrder)
		{
			lock(_lock)
			{
				if (_keysByArrivalOrder.ContainsKey(arrivalOrder))
				{
					K key;
					OrderedHashListEntry entry;
					V value;

					key = (K)_keysByArrivalOrder[arrivalOrder];
					entry = (OrderedHashListEntry)_entriesByKey[key];
					value = entry.Value;
					
					return value;
				}
			}
			
			return default(V);
		}
		
		/// <summary>
		/// Retrieves the key, given the arrival order.
		/// </summary>
		/// <returns>
		/// The key in the object that has the specified arrival order; 
		/// or null if it is not in the object.
		/// </returns>
		public K GetKeyAtArrivalOrder(int arrivalOrder)
		{
			lock(_lock)
			{
				if (_keysByArrivalOrder.ContainsKey(arrivalOrder))
				{
					K key;

					key = (K)_keysByArrivalOrder[arrivalOrder];
					
					return key;
				}
			}
			
			return default(K);
		}

		/// <summary>
		/// Retrieves the arrival order, given the key.
		/// </summary>
		/// <returns>
		/// The arrival order of the key specified; 
		/// or -1 if the key does not exist.
		/// </returns>
		public int GetArrivalOrderOfKey(K key)
		{
			lock(_lock)
			{
				if (_entriesByKey.ContainsKey(key))
				{
					OrderedHashListEntry entry;
					int arrivalOrder;

					entry = (OrderedHashListEntry)_entriesByKey[key];
					arrivalOrder = entry.ArrivalOrder;
					
					return arrivalOrder;
				}
			}
			
			return -1;
		}

		public List<K> GetKeys()
		{
			List<K> keySet;
			ArrayList rawKeySet;
			
			keySet = new List<K>();
			rawKeySet = new ArrayList();
			
			lock(_lock)
			{
				// Copied under the lock and cast afterwards. The order follows the Hashtable, not
				// arrival order.
				rawKeySet.AddRange(_entriesByKey.Keys);
			}
			
			foreach(K key in rawKeySet)
			{
				keySet.Add(key);
			}
			
			return keySet;
		}

		#region GetKeys
		/// <summary>
		/// Retrieves a list of keys; starting at the 'fromArrivalOrder', and 
		/// up until 'toArrivalOrder'. 
		/// </summary>
		/// <returns>
		/// An array of objects indicating the value and arrival orders 
		/// that would be contiguous with the ones specified.
		/// </returns>
		public List<K> GetKeys(int fromArrivalOrder, int toArrivalOrder)
		{
			List<K> keySet;
			int i, j;
			
			keySet = new List<K>();
			
			lock(_lock)
			{
				try
				{
					if (_entriesByKey.Count > 0)
					{
						// Determine start position
						try
						{
							// Both ends are widened by one slot because a closeEnough search can
							// land on either side of a missing arrival order. The loops below then
							// tighten them. This call also purges, so every key walked below has a
							// live entry.
							i = Math.Max(0, IndexOfArrivalOrder(fromArrivalOrder, true) - 1);
							j = Math.Min(IndexOfArrivalOrder(toArrivalOrder, true) + 1, _keysInArrivalOrder.Count - 1);
						}
						catch (Exception exc)
						{
							if (Debugger.IsAttached) Debugger.Break();
							throw new ApplicationException("Unexpected exception in OrderedHashList.GetKeys determining start and end positions to retrieve: " + exc.Message, exc);
						}
						
						// Adjust start/end positions based on fromArrivalOrder and 
						// toArrivalOrder values
						try
						{
							bool done;
							
							done = false;
							// Moves i forward to the first key whose arrival order is at least
							// fromArrivalOrder. For arrival orders 2, 12, 22, 32 and from = 10, i
							// starts at 0 and stops at 1.
							while (!done && i < _keysInArrivalOrder.Count)
							{
								K key;
								OrderedHashListEntry entry;
								
								key = _keysInArrivalOrder[i];
								entry = (OrderedHashListEntry)_entriesByKey[key];
								
								if (entry.ArrivalOrder >= fromArrivalOrder)
								{
									done = true;
								}
								else
								{
									i++;
								}
							}
							
							done = false;
							// Moves j back to the last key whose arrival order is at most
							// toArrivalOrder. For to = 25, j starts at 3 and stops at 2. j can
							// reach -1 if every key is above the range.
							while (!done && j >= 0)
							{
								K key;
								OrderedHashListEntry entry;
								
								key = _keysInArrivalOrder[j];
								entry = (OrderedHashListEntry)_entriesByKey[key];
								
								if (entry.ArrivalOrder <= toArrivalOrder)
								{
									done = true;
								}
								else
								{
									j--;
								}
							}
							
							// Keeps j - i + 1 from going negative when no key falls in the range.
							// For from = 13 and to = 14, i = 2 and j = 1, which gives an empty
							// GetRange.
							j = Math.Max(j, i - 1);
						}
						catch (Exception exc)
						{
							if (Debugger.IsAttached) Debugger.Break();
							throw new ApplicationException("Unexpected exception in OrderedHashList.GetKeys refining start and end positions to retrieve: " + exc.Message, exc);
						}

						try
						{
							if (i < _keysInArrivalOrder.Count)
							{
								keySet.AddRange(_keysInArrivalOrder.GetRange(i, j - i + 1));
							}
						}
						catch (Exception exc)
						{
							if (Debugger.IsAttached) Debugger.Break();
							throw new ApplicationException("Unexpected exception in OrderedHashList.GetKeys retrieving keyset: " + exc.Message, exc);
						}
					}	
				}
				catch (Exception exc)
				{
					if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
					throw exc;
				}				
			}
			
			return keySet;
		}
		#endregion // GetKeys

		#region GetValue(key)
		/// <summary>
		/// Retieves the value in the collection with the specified key;
		/// or null if the key was not in the collection.
		/// </summary>
		public V this[K key]
		{
			// A missing key returns default(V). When V is a value type, that looks the same as a
			// stored default value.
			get
			{
				lock(_lock)
				{
					if (_entriesByKey.ContainsKey(key))
					{
						OrderedHashListEntry entry;
						V value;
						
						entry = (OrderedHashListEntry)_entriesByKey[key];
						value = entry.Value;
						
						return value;
					}
				}
				
				return default(V);
			}
		}
		#endregion // GetValue(key)
		#endregion // Public Methods
		
		#region Private Methods
		#region IndexOfArrivalOrder
		/// <summary>
		/// Returns the array index of the value in _keysInArrivalOrder, 
		/// corresponding to the specified arrival order; 
		/// or -1 if the arrival order was not in the collection.
		/// </summary>
		/// <remarks>
		/// This method does a binary search looking for a value whose 
		/// ArrivalOrder is equal to the specified value; but since the 
		/// collection is unlikely to have values with sequential ArrivalOrder
		/// (due to failed routers, removal of duplicates, pipeline failure 
		/// before complete data set can be loaded, etc.), we need to keep 
		/// track of the index that was closest to the match and then 
		/// return that. 
		/// 
		/// For example, suppose the arrival order value does not exist in
		/// the collection:
		/// 			arrival order
		/// array index      value
		/// [          0] 	     2
		/// [          1]      12
		/// [          2]      22
		/// [          3]      32
		/// 
		/// Specifying an arrival order of '10' would find the entry in
		/// array index 1 as the closest; whereas 20 would be closest
		/// for entry 2.
		/// 
		/// The algorithm therefore attibutes value X to All values in
		/// the range:
		///   [X - (GAP/2) .. X + ((GAP-1)/2)], (integer arithmetic)
		/// and does a binary search for X.
		/// 
		/// In addition to this, since we may have several values that can 
		/// have the same ArrivalOrder; in that case, we favor the lower 
		/// array index value.
		/// 
		/// For example, suppose the arrival order value does not exist in
		/// the collection:
		/// 			arrival order
		/// array index      value
		/// [          0] 	     2
		/// [          1]      12
		/// [          2]      12
		/// [          3]      22
		/// [          4]      32
		/// 
		/// Specifying an arrival order of '12' would find the entry in
		/// array index 1 as the "correct" match; 
		/// 
		/// Since it is possible to have the same value appearing multiple
		/// times, the algorithm sometimes needs to continue beyond the
		/// "location" of the match, in order to determine which 
		/// value corresponds to the lowest array index.
		/// </remarks>
		int IndexOfArrivalOrder(int arrivalOrder, bool closeEnough)
		{
			// Squeeze out all of the rows whose ArrivalOrder was not found
			PurgeDeletedKeysInArrivalOrder();
			
			// Position 0 is returned without searching, even when the list is empty. GetKeys only
			// calls this when entries exist.
			if (arrivalOrder == 0)
			{
				if (closeEnough)
				{
					return 0;
				}
			}
			
			if (_keysInArrivalOrder.Count == 0)
			{
				return -1;
			}
			
			return IndexOfArrivalOrder_Helper(0, arrivalOrder, closeEnough, 0, _keysInArrivalOrder.Count - 1);
		}
		
		int IndexOfArrivalOrder_Helper(int depth, int arrivalOrder, bool closeEnough, int fromIndex, int toIndex)
		{
			// Halving a range of int indexes gets to one element within about 31 levels, so going
			// deeper than 32 means the range is not shrinking.
			const int maxDepth = 32;
			
			// The following check represents a condition that should never
			// happen, in theory; but if it happens, it represents a stack
			// overflow condition from which the function cannot recover
			if (depth > maxDepth)
			{
				if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
				throw new ApplicationException("Stack overflow condition detected in OrderedHashList.IndexOfArrivalOrder_Helper.");
			}
			
			OrderedHashListEntry entry;
			int index;
			K key;
			
			// When the range has two slots, this picks fromIndex. The Math.Max and Math.Min clamps
			// on the recursive calls keep every range non-empty.
			index = (fromIndex + toIndex) / 2;
			
			try
			{
				key = _keysInArrivalOrder[index];
			}
			catch (Exception exc)
			{
				if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
				throw new ApplicationException("OrderedHashList.IndexOfArrivalOrder_Helper had an exception retrieving index " + index.ToString() + " from key list (count: " + _keysInArrivalOrder.Count.ToString() + "): " + exc.Message, exc);
			}
						
			// First see if the current location matches
			entry = (OrderedHashListEntry)_entriesByKey[key];
			// Only valid after a purge. A deleted key would give a null entry here.
			if (entry.ArrivalOrder == arrivalOrder)
			{
				return index;
			}
	
			// If we are here, the current location did NOT match, which means
			// that the range only has one candidate (or zero candidates if 
			// we are out of range)
			if (fromIndex == toIndex)
			{
				// The current location is an out-of-range location
				if (closeEnough)
				{
					// If 'closeEnough' is true, then we consider the
					// current position to be within range, because we are
					// examining the previous end-of-range position; this
					// is helpful when looking for contiguous ranges of 
					// rows.
					//
					// If 'closeEnough' was false, that is an indication that 
					// the function was called by itself - in other words, a 
					// failure confirmation; so we return the not-in-range 
					// indicator.
					return fromIndex;
				}
				
				// We did not find a candidate, and we are done examining this
				// current range
				return -1;
			}
	
			// If we are here, we need to split the current range into
			// halves and examine each in turn
   
			// Since we know that the range is larger than 1, 
			// we know that fromIndex and toIndex are different,
			// and therefore 'index' is different than fromIndex or toIndex.
			if (entry.ArrivalOrder > arrivalOrder)
			{
				// The current position has a higher ArrivalOrder then the 
				// one we are looking for; so the arrival order would be 
				// lower than the current one. Knowing that the collection 
				// starts off with almost-consequtive integers, hopefully a 
				// binary search may find the needle faster
				return IndexOfArrivalOrder_Helper(depth + 1, arrivalOrder, closeEnough, fromIndex, Math.Max(fromIndex, index - 1));
			}

			// The current position has a lower ArrivalOrder then the 
			// one we are looking for
			return IndexOfArrivalOrder_Helper(depth + 1, arrivalOrder, closeEnough, Math.Min(index + 1, toIndex), toIndex);
		}
		
		/// <summary>
		/// Rebuilds the list without deleted keys and keeps the order of the survivors. This costs
		/// one pass over the whole list and is skipped when nothing is pending.
		/// </summary>
		void PurgeDeletedKeysInArrivalOrder()
		{
			// Eliminate/Compress _keysInArrivalOrder with entries removed
			if (_deletedKeysInArrivalOrder.Count > 0)
			{
				List<K> purgedKeysInArrivalOrder;
				
				purgedKeysInArrivalOrder = new List<K>();
				
				for (int i = 0; i < _keysInArrivalOrder.Count; i++)
				{
					if (!_deletedKeysInArrivalOrder.ContainsKey(_keysInArrivalOrder[i]))
					{
						purgedKeysInArrivalOrder.Add(_keysInArrivalOrder[i]);
					}
				}
				
				// The deleted set may only be cleared once the rebuilt list has replaced the old
				// one.
				_keysInArrivalOrder = purgedKeysInArrivalOrder;
				_deletedKeysInArrivalOrder.Clear();
			}
		}
		#endregion // IndexOfArrivalOrder

		#endregion // Private Methods
		
		/// <summary>
		/// Immutable after construction. ToString fails when the key or value is null.
		/// </summary>
		private class OrderedHashListEntry
		{
			#region Fields
			private readonly K _key;
			private readonly V _value;
			private readonly int _arrivalOrder;
			#endregion 
			
			#region Methods
			public OrderedHashListEntry(K key, V value, int arrivalOrder)
			{
				_key = key;
				_value = value;
				_arrivalOrder = arrivalOrder;
			}
			#endregion 
			
			#region Properties
			public K Key
			{
				get { return _key; }
			}
			
			public V Value
			{
				get { return _value; }
			}
			
			public int ArrivalOrder
			{
				get { return _arrivalOrder; }
			}

			public override string ToString()
			{
				return "[" + _key.ToString() + "].[" + _arrivalOrder.ToString() + "].[" + _value.ToString() + "]";
			}

			#endregion 
		}
	}
}

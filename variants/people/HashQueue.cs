/*
 * Provides a FIFO queue that admits each key only once, backed by a hashtable of keys it has seen.
 * A single lock guards every operation.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DalnoLin.SSIS
{
	public class HashQueue<K>
	{
		#region Fields
		private readonly Queue<K> _queue;
		private readonly Hashtable _hashtable;
		private readonly object _lock = new object();
		#endregion 
		
		#region Methods
		public HashQueue() 
		{
			_queue = new Queue<K>();
			_hashtable = new Hashtable();
		}
		#endregion
		
		#region Properties
		/// <summary>
		/// Counts only queued items; keys that have been dequeued stay in the hashtable but are not
		/// counted.
		/// </summary>
		public int Count
		{
			get
			{
				int count;
				lock(_lock)
				{
					count = _queue.Count;
				}
				return count;
			}
		}
		#endregion
		
		#region Public Methods
		public bool Contains(K key)
		{
			bool contains;
			lock(_lock)
			{
				contains = _hashtable.Contains(key);
			}
			return contains;
		}
		
		/// <summary>
		/// Returns false for a key that was ever enqueued, even one already dequeued, because
		/// Dequeue does not clear the hashtable.
		/// </summary>
		public bool Enqueue(K key)
		{
			lock(_lock)
			{
				if (!_hashtable.Contains(key))
				{
					_queue.Enqueue(key);
					_hashtable.Add(key, true);
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Elements are cast to K as they are enumerated, and repeats within keySet are skipped
		/// too; for a queue holding a, the input [a, b, b] adds only b and returns 1.
		/// </summary>
		public int EnqueueRange(IEnumerable keySet)
		{
			int count;
			
			count = 0;
			
			lock(_lock)
			{
				foreach (K key in keySet)
				{
					if (!_hashtable.Contains(key))
					{
						_queue.Enqueue(key);
						_hashtable.Add(key, true);
						count++;
					}
				}
			}
			
			return count;
		}
		
		public K Dequeue()
		{
			lock(_lock)
			{
				if (_queue.Count > 0)
				{
					K key;
					key = _queue.Dequeue();
					return key;
				}
			}
			
			// An empty queue yields default(K), which cannot be told apart from a queued default
			// value.
			return default(K);
		}
		#endregion 
	}
}

/*
 * Wraps a caller-supplied dictionary and raises CollectionChanged and PropertyChanged after each
 * change made through the wrapper, so bindings to entries can refresh. Every mutating path writes
 * to the store first and then notifies through the OnNotify helpers. Each helper pairs a
 * collection event with a property event named after the key. Reads, enumeration, Keys and Values
 * pass straight through to the store.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.ComponentModel;

namespace Xamarin.Forms
{
	public class ObservableDictionary<TKey, TValue> : IDictionary<TKey, TValue>, INotifyCollectionChanged, INotifyPropertyChanged
	{
		private readonly IDictionary<TKey, TValue> _dictionary;

		public event PropertyChangedEventHandler PropertyChanged;

		public event NotifyCollectionChangedEventHandler CollectionChanged;

		/// <summary>
		/// The store is kept by reference: changes made to it directly bypass the wrapper and raise
		/// no events.
		/// </summary>
		public ObservableDictionary(IDictionary<TKey, TValue> store)
		{
			if(store == null)
			{
				throw new ArgumentNullException("store");
			}
			this._dictionary = store;
		}
		/// <summary>
		/// If the store rejects the key, as a Dictionary does with a duplicate, the exception
		/// escapes before any event is raised.
		/// </summary>
		public void Add(TKey key, TValue value)
		{
			var item = new KeyValuePair<TKey, TValue>(key, value);
			this._dictionary.Add(item);
			this.OnNotifyAdd(item);
		}
		void ICollection<KeyValuePair<TKey, TValue>>.Add(KeyValuePair<TKey, TValue> item)
		{
			this._dictionary.Add(item);
			this.OnNotifyAdd(item);
		}
		public void Clear()
		{
			this._dictionary.Clear();
			this.OnNotifyReset();
		}
		public bool ContainsKey(TKey key)
		{
			return this._dictionary.ContainsKey(key);
		}
		public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
		{
			this._dictionary.CopyTo(array, arrayIndex);
		}
		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
		{
			return this._dictionary.GetEnumerator();
		}
		/// <summary>
		/// Reads the value first so the Remove event can carry the removed pair; a missing key
		/// returns false without notifying.
		/// </summary>
		public bool Remove(TKey key)
		{
			TValue value;
			if(!this._dictionary.TryGetValue(key, out value))
				return false;
			var result = this._dictionary.Remove(key);
			this.OnNotifyRemove(new KeyValuePair<TKey, TValue>(key, value));
			return result;
		}
		/// <summary>
		/// Notifies only when the store reports that the pair was removed.
		/// </summary>
		bool ICollection<KeyValuePair<TKey, TValue>>.Remove(KeyValuePair<TKey, TValue> item)
		{
			var result = this._dictionary.Remove(item);
			if(result)
				this.OnNotifyRemove(item);
			return result;
		}
		bool ICollection<KeyValuePair<TKey, TValue>>.Contains(KeyValuePair<TKey, TValue> item)
		{
			return this._dictionary.Contains(item);
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this._dictionary.GetEnumerator();
		}
		public bool TryGetValue(TKey key, out TValue value)
		{
			return this._dictionary.TryGetValue(key, out value);
		}
		public int Count { get { return this._dictionary.Count; } }
		/// <summary>
		/// Reports false even when the store itself is read-only.
		/// </summary>
		public bool IsReadOnly { get { return false; } }

		public TValue this[TKey key]
		{
			get
			{
				return this._dictionary[key];
			}
			// An existing key raises Replace with the new and old pairs, while a new key raises
			// Add; in both cases the store is written before notifying.
			set
			{
				if(this._dictionary.ContainsKey(key))
				{
					var oldValue = this._dictionary[key];
					this._dictionary[key] = value;
					this.OnNotifyReplace(new KeyValuePair<TKey, TValue>(key, value), new KeyValuePair<TKey, TValue>(key, oldValue));
				}
				else
				{
					this._dictionary[key] = value;
					this.OnNotifyAdd(new KeyValuePair<TKey, TValue>(key, value));
				}
			}
		}
		public ICollection<TKey> Keys { get { return this._dictionary.Keys; } }
		public ICollection<TValue> Values { get { return this._dictionary.Values; } }
		private void OnNotifyAdd(KeyValuePair<TKey, TValue> item)
		{
			// The Add event carries the pair but no index.
			this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
			this.OnPropertyChanged(item.Key.ToString());
		}
		private void OnNotifyRemove(KeyValuePair<TKey, TValue> item)
		{
			this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item));
			this.OnPropertyChanged(item.Key.ToString());
		}
		private void OnNotifyReplace(KeyValuePair<TKey, TValue> newItem, KeyValuePair<TKey, TValue> oldItem)
		{
			this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, newItem, oldItem));
			this.OnPropertyChanged(oldItem.Key.ToString());
		}
		private void OnNotifyReset()
		{
			this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
			this.OnPropertyChanged(string.Empty);
		}
		/// <summary>
		/// Builds the name Item[key] from the key's ToString, so key 5 gives Item[5]; the empty
		/// name sent by Clear signals that all properties changed.
		/// </summary>
		protected virtual void OnPropertyChanged(string propertyName)
		{
			var handler = this.PropertyChanged;
			if(handler != null)
			{
				handler(this, new PropertyChangedEventArgs(string.IsNullOrEmpty(propertyName) ? "" : "Item[" + propertyName + "]"));
			}
		}
		/// <summary>
		/// Calls each subscriber in turn on the calling thread; an exception from one stops the
		/// later ones from being called.
		/// </summary>
		protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
		{
			var handler = this.CollectionChanged;
			if(handler != null)
			{
				foreach(var @delegate in handler.GetInvocationList())
				{
					// Invoke handlers directly
					((NotifyCollectionChangedEventHandler)@delegate).Invoke(this, e);
				}
			}
		}
	}
}

/*
 * Keeps string-keyed values in insertion order while allowing case-insensitive lookup by key and
 * positional access by index. Three structures move together: p_keys holds each key as last
 * spelled, p_values holds the value at the same position, and p_index maps the lower-cased key to
 * that position. Every change must keep the three aligned, so removals shift positions and then
 * rewrite the affected map entries.
 */
using System;

namespace ParentConnectionMobile
{
	/// <summary>
	/// An indexable key/value dictionary with support for notification when values change.
	/// </summary>
	public class IndexedDictionary<T> : System.ComponentModel.INotifyPropertyChanged
	{
		/// <summary>
		/// Maps a normalized key to its list position; a lookup miss returns null, which IndexOf
		/// turns into -1.
		/// </summary>
		private System.Collections.Hashtable p_index;
		private System.Collections.Generic.List<string> p_keys;
		private System.Collections.Generic.List<T> p_values;

		public IndexedDictionary() : base()
		{
			p_index = new System.Collections.Hashtable();
			p_keys = new System.Collections.Generic.List<string>();
			p_values = new System.Collections.Generic.List<T>();
		}

		public virtual void Add(string key, T value)
		{
			string normalizedKey = NormalizeKey(key);
			if (p_index.ContainsKey(normalizedKey))
			{
				int fieldIndex = IndexOf(normalizedKey);
				// An existing key keeps its slot and order but takes the new spelling; adding
				// "Name" after "name" replaces both key text and value at the same index.
				p_keys[fieldIndex] = key;
				p_values[fieldIndex] = FilterValue(normalizedKey, value);
			}
			else
			{
				p_keys.Add(key);
				p_values.Add(FilterValue(normalizedKey, value));
				int fieldIndex = p_keys.Count - 1;
				p_index.Add(normalizedKey, fieldIndex);
			}
			// Fires on insert and replace alike, using the caller's spelling of the key rather
			// than the normalized one.
			OnPropertyChanged(key);
		}

		/// <summary>
		/// Called by Add, filter value by normalized key before adding to list.
		/// </summary>
		protected virtual T FilterValue(string normalizedKey, T value)
		{
			return value;
		}

		/// <summary>
		/// Same as Add - case insensitive.
		/// </summary>
		public virtual void SetValue(string key, T value)
		{
			Add(key, value);
		}

		/// <summary>
		/// Same as get/set value - case insensitive.
		/// </summary>
		public virtual T this[string key]
		{
			get
			{
				return GetValue(key);
			}
			set
			{
				Add(key, value);
			}
		}

		public virtual int IndexOf(string key)
		{
			var result = p_index[NormalizeKey(key)];
			if (result != null)
			{
				return (int)result;
			}
			return -1;
		}

		public virtual bool ContainsKey(string key)
		{
			return p_index.ContainsKey(NormalizeKey(key));
		}

		protected virtual string NormalizeKey(string key)
		{
			if (!string.IsNullOrEmpty(key))
			{
				return key.ToLower();
			}
			// Null and empty keys both normalize to an empty string, so they share one entry.
			return "";
		}

		public virtual string GetKey(int index)
		{
			return p_keys[index];
		}

		public virtual T GetValue(string key)
		{
			return GetValue(key, default(T));
		}

		public virtual T GetValue(string key, T defaultValue)
		{
			int index = IndexOf(key);
			if (index > -1)
			{
				return p_values[index];
			}
			return defaultValue;
		}

		public virtual T GetValue(int index)
		{
			return p_values[index];
		}

		public virtual int Count
		{
			get { return p_keys.Count; }
		}

		public virtual void CopyFrom(IndexedDictionary<T> values)
		{
			for (int i = 0; i < values.Count; i++)
			{
				var key = values.GetKey(i);
				var value = values.GetValue(i);
				Add(key, value);
			}
		}

		public virtual void Remove(string key)
		{
			string normalizedKey = NormalizeKey(key);
			int index = IndexOf(normalizedKey);
			if (ValidIndex(index))
			{
				p_keys.RemoveAt(index);
				p_values.RemoveAt(index);
				p_index.Remove(normalizedKey);
				// Only positions from index onward moved down by one, so only their map entries
				// need rewriting; removing index 1 of [a, b, c] moves c from 2 to 1.
				Reindex(index);
			}
		}

		private void OnPropertyChanged(string propertyName = null)
		{
			var handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new System.ComponentModel.PropertyChangedEventArgs("Item[" + propertyName + "]"));
			}

		}

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		protected virtual bool ValidIndex(int index)
		{
			return index > -1 && index < Count;
		}

		public virtual void RemoveAt(int index)
		{
			if (ValidIndex(index))
			{
				p_keys.RemoveAt(index);
				p_values.RemoveAt(index);
				// RemoveAt has no key in hand to drop from p_index, so it clears and rebuilds the
				// whole map.
				Reindex();
			}
		}

		protected virtual void Reindex()
		{
			p_index.Clear();
			for (int i = 0; i < p_keys.Count; i++)
			{
				p_index.Add(NormalizeKey(p_keys[i]), i);
			}
		}

		protected virtual void Reindex(int startIndex)
		{
			for (int i = startIndex; i < p_keys.Count; i++)
			{
				string normalizedKey = NormalizeKey(p_keys[i]);
				if (p_index.ContainsKey(normalizedKey))
				{
					p_index[normalizedKey] = i;
				}
			}
		}
	}
}

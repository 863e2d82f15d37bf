using System;
using System.Collections;
using System.Collections.Generic;

namespace ParentConnectionMobile
{
	/// <summary>
	/// Read-only for outside callers; subclasses change the contents through the protected Add,
	/// Insert, Clear and RemoveAt.
	/// </summary>
	public class ReadOnlyList<T> : IEnumerable
	{
		List<T> p_items;

		public ReadOnlyList()
		{
			p_items = new List<T>();
		}

		public ReadOnlyList(IEnumerable<T> items)
		{
			// The items are copied, so later changes to the source do not show through.
			p_items = new List<T>();
			foreach (T item in items)
			{
				p_items.Add(item);
			}
		}

		/// <summary>
		/// Gets the number of elements in the list.
		/// </summary>
		public virtual int Count
		{
			get { return p_items.Count; }
		}

		/// <summary>
		/// Gets the element at the specified index.
		/// </summary>
		public T this[int index]
		{
			get
			{
				return p_items[index];
			}
		}

		protected virtual void Add(T item)
		{
			p_items.Add(item);
		}

		protected virtual void Insert(int index, T item)
		{
			p_items.Insert(index, item);
		}

		protected virtual void Clear()
		{
			p_items.Clear();
		}

		protected virtual void RemoveAt(int index)
		{
			p_items.RemoveAt(index);
		}

		/// <summary>
		/// Returns an enumerator that iterates through the array.
		/// </summary>
		/// <returns>An enumerator that iterates through the array.</returns>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Returns an enumerator that iterates through the System.Array.
		/// </summary>
		/// <returns>An System.Collections.IEnumerator for the System.Array.</returns>
		public List<T>.Enumerator GetEnumerator()
		{
			// List rules apply: changing the list during enumeration makes the enumerator throw.
			return p_items.GetEnumerator();
		}
	}
}

/*
 * Ordered list of hidden name/value pairs whose names are matched ignoring case, so setting an
 * existing name updates that entry in place instead of adding another. Fields can only be added or
 * updated, never removed.
 */
using System;
using System.Collections.Generic;

namespace Xamarin.Forms
{
	public class HiddenFields : IReadOnlyList<HiddenField>
	{
		List<HiddenField> p_items = new List<HiddenField>();


		public IEnumerator<HiddenField> GetEnumerator()
		{
			return p_items.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return p_items.GetEnumerator();
		}

		public HiddenField this[int index]
		{
			get
			{
				return p_items[index];
			}
		}

		/// <summary>
		/// Returns null for an unknown name instead of throwing, unlike the integer indexer.
		/// </summary>
		public HiddenField this[string name]
		{
			get
			{
				int index = IndexOf(name);
				if(index > -1)
				{
					return p_items[index];
				}
				return null;
			}
		}

		public string GetValue(string name)
		{
			return GetValue(name, null);
		}

		public string GetValue(string name, string defaultValue)
		{
			int index = IndexOf(name);
			if(index > -1)
			{
				return p_items[index].Value;
			}
			return defaultValue;
		}


		public int Add(string name, string value)
		{
			return SetValue(name, value);
		}

		/// <summary>
		/// Returns the field's position. Add("Id","1") followed by SetValue("ID","2") leaves one
		/// field, still named Id, with value 2, and both calls return 0.
		/// </summary>
		public int SetValue(string name, string value)
		{
			int index = IndexOf(name);
			if(index > -1)
			{
				p_items[index].Value = value;
				return index;
			}
			else
			{
				HiddenField field = new HiddenField();
				field.Name = name;
				field.Value = value;
				p_items.Add(field);
				return p_items.Count - 1;
			}
		}

		public bool Contains(string name)
		{
			return IndexOf(name) > -1;
		}

		public int IndexOf(string name)
		{
			return IndexOf(name, 0);
		}

		/// <summary>
		/// Scans linearly from startIndex; a null name matches a field whose Name is null.
		/// </summary>
		public int IndexOf(string name, int startIndex)
		{
			for(int i = startIndex; i < p_items.Count; i++)
			{
				if(string.Equals(name, p_items[i].Name, StringComparison.OrdinalIgnoreCase))
				{
					return i;
				}
			}
			return -1;
		}

		public int Count
		{
			get
			{
				return p_items.Count;
			}
		}
	}
}

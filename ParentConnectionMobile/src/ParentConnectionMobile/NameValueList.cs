using System;
using System.Collections;
using System.Collections.Generic;
using Xamarin.Forms;

namespace ParentConnectionMobile
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Collections.Specialized;
	using Xamarin.Forms;

	/// <summary>
	/// A plain pair with public fields and no name check; NameValue&lt;T&gt; below is the generic
	/// form, which rejects blank names.
	/// </summary>
	public class NameValue
	{
		public string Name;
		public string Value;

		public NameValue(string name, string value)
		{
			Name = name;
			Value = value;
		}
	}

	/// <summary>
	/// An ordered list of pairs whose names are unique regardless of case; every lookup is a linear
	/// scan.
	/// </summary>
	public class NameValueList<T> : IEnumerable
	{
		List<NameValue<T>> p_items;
		T p_globalDefaultValue;

		public NameValueList()
		{
			p_items = new List<NameValue<T>>();
			p_globalDefaultValue = default(T);
		}

		/// <summary>
		/// Gets the length of the array.
		/// </summary>
		public int Count
		{
			get { return p_items.Count; }
		}

		public void Clear()
		{
			p_items.Clear();
		}

		public void Copy(IEnumerable<NameValue<T>> items)
		{
			// The list is cleared first; duplicate names in the source collapse into one pair
			// holding the last value.
			Clear();
			foreach (var item in items)
			{
				this.Add(item.Name, item.Value);
			}
		}

		public void Copy(NameValueCollection items)
		{
			Clear();
			for (int i = 0; i < items.Count; i++)
			{
				// AllKeys and the indexer are both positional, so name i pairs with value i; a
				// null name makes the NameValue constructor throw.
				this.Add(items.AllKeys[i], ConvertToGeneric(items[i]));
			}
		}

		public void Copy(ReadOnlyNameValueCollection items)
		{
			Clear();
			for (int i = 0; i < items.Count; i++)
			{
				this.Add(items.AllKeys[i], ConvertToGeneric(items[i]));
			}
		}

		T ConvertToGeneric(object value)
		{
			return (T)Convert.ChangeType(value, typeof(T));
		}

		/// <summary>
		/// Adds the specified name value pair.
		/// </summary>
		public NameValue<T> Add(string name, T value)
		{
			var nv = new NameValue<T>(name, value);
			var index = Add(nv);
			// On a duplicate name this returns the existing pair, not the new object.
			return p_items[index];
		}

		/// <summary>
		/// Gets the name value pair at the specified index.
		/// </summary>
		public NameValue<T> this[int index]
		{
			get
			{
				return p_items[index];
			}
		}

		/// <summary>
		/// Get or sets the value for the specified name - returns global default if not found.
		/// </summary>
		public T this[string name]
		{
			get
			{
				return this[name, p_globalDefaultValue];
			}
			set
			{
				var index = IndexOf(name);
				if (index < 0)
				{
					p_items.Add(new NameValue<T>(name, value));
				}
				else
				{
					p_items[index].Value = value;
				}
			}
		}

		/// <summary>
		/// Gets the value for the specified name - returns supplied default if not found.
		/// </summary>
		/// <param name="name">Name.</param>
		public T this[string name, T defaultValue]
		{
			get
			{
				var index = IndexOf(name);
				if (index < 0)
				{
					return defaultValue;
				}
				return p_items[index].Value;
			}
		}

		/// <summary>
		/// Adds the name/value pair to the list - simply updates value if found.
		/// </summary>
		/// <param name="item">Item.</param>
		public int Add(NameValue<T> item)
		{
			var index = IndexOf(item.Name);
			if (index < 0)
			{
				p_items.Add(item);
				return p_items.Count - 1;
			}
			// A duplicate keeps the existing object and its original name casing; only Value is
			// copied.
			p_items[index].Value = item.Value;
			return index;
		}

		/// <summary>
		/// Returns the index of the name/value pair matching the specified name.
		/// </summary>
		public int IndexOf(string name)
		{
			for (int i = 0; i < p_items.Count; i++)
			{
				// "Email" and "EMAIL" match under an ordinal, case-insensitive comparison.
				if (string.Compare(p_items[i].Name, name, StringComparison.OrdinalIgnoreCase) == 0)
				{
					return i;
				}
			}
			return -1;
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
		public List<NameValue<T>>.Enumerator GetEnumerator()
		{
			return p_items.GetEnumerator();
		}
	}

	public class NameValue<T>
	{
		string p_name;
		public T Value;

		/// <summary>
		/// Gets the name of the field.
		/// </summary>
		public string Name
		{
			get
			{
				return p_name;
			}
		}

		public NameValue(string name, T value)
		{
			if (string.IsNullOrEmpty(name))
			{
				// Blank means null or empty, so whitespace-only names are accepted.
				throw new Exception("Name cannot be blank.");
			}
			p_name = name;
			Value = value;
		}
	}
}

namespace Telranix.Grades
{
	using System.Net;

	/// <summary>
	/// The string list with a url query's encoding: decode a query, set values, encode it again.
	/// </summary>
	public class NameValueList : ParentConnectionMobile.NameValueList<string>
	{
		public static NameValueList UrlDecode(string query)
		{
			var list = new NameValueList();
			foreach (var pair in (query ?? "").TrimStart('?').Split('&'))
			{
				if (pair.Length > 0)
				{
					var index = pair.IndexOf('=');
					var name = WebUtility.UrlDecode(index < 0 ? pair : pair.Substring(0, index));
					list.Set(name, index < 0 ? "" : WebUtility.UrlDecode(pair.Substring(index + 1)));
				}
			}
			return list;
		}

		public void Set(string name, string value)
		{
			this[name] = value;
		}

		public string UrlEncode()
		{
			var parts = new System.Collections.Generic.List<string>();
			foreach (var item in this)
			{
				parts.Add(WebUtility.UrlEncode(item.Name) + "=" + WebUtility.UrlEncode(item.Value));
			}
			return string.Join("&", parts);
		}
	}
}

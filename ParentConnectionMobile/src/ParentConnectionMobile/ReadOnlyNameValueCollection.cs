using System.Collections.Specialized;

namespace ParentConnectionMobile
{
	public class ReadOnlyNameValueCollection
	{
		NameValueCollection p_items;

		public ReadOnlyNameValueCollection(NameValueCollection items)
		{
			// Holds the collection itself rather than a copy, so changes made through the original
			// are visible here.
			p_items = items;
		}

		/// <summary>
		/// Gets the count of name value pairs in the list.
		/// </summary>
		public int Count
		{
			get { return p_items.Count; }
		}

		/// <summary>
		/// Gets the value at the specified index.
		/// </summary>
		public string this[int index]
		{
			get
			{
				return p_items[index];
			}
		}

		/// <summary>
		/// Gets the value for the specified name.
		/// </summary>
		public string this[string name]
		{
			get
			{
				// A missing name gives null, and several values stored under one name come back
				// joined with commas.
				return p_items[name];
			}
		}

		public ReadOnlyArray<string> AllKeys
		{
			get
			{
				// A new wrapper is built on each read.
				return new ReadOnlyArray<string>(p_items.AllKeys);
			}
		}
	}
}

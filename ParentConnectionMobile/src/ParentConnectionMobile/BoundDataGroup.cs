using System.Collections.Generic;

using ParentConnectionMobile.MobileUI;

namespace ParentConnectionMobile
{
	/// <summary>
	/// Groups items of BoundDataItem. This still uses BoundDataItem((s)) underneath, this
	/// is to bypass type checking when adding to a List<object>, otherwise you would 
	/// have to specify const List<BoundDataItem> which causes problems with Xamarin.Forms binding.
	/// </summary>
	public class BoundDataGroup : List<object>
	{
		/// <summary>
		/// Keyed values and binding types live in this one item, apart from the list entries. The
		/// string indexer never touches the list.
		/// </summary>
		private BoundDataItem p_values;//represents a single item in the group, a group is just a list of these

		public BoundDataGroup(Context context) : base()
		{
			p_values = new BoundDataItem(context);
		}

		public void AddBindingType(string key, BindableProperty bindingType)
		{
			p_values.AddBindingType(key, bindingType);
		}

		public void AddValue(string key, object value)
		{
			p_values.Add(key, value);
		}

		/// <summary>
		/// Copies values and, because both sides are BoundDataItem, their binding types too.
		/// </summary>
		public void CopyValues(BoundDataGroup group)
		{
			p_values.CopyFrom(group.p_values);
		}

		public object this[string key]
		{
			get{
				return p_values[key];
			}
			set{
				p_values[key] = value;
			}
		}

	}
}

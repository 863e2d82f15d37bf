using ParentConnectionMobile.MobileUI;

namespace ParentConnectionMobile
{
	/// <summary>
	/// Represents a single item in a list of BoundDataItem(s). Sort of works like an
	/// ordered dictionary with case insensitive keys. This type also handles type
	/// conversion from classes derived from Xamarin Forms.View to that View's Forms DataType.
	/// </summary>
	public class BoundDataItem : IndexedDictionary<object>
	{
		protected Context p_context;
		protected IndexedDictionary<BindableProperty> p_bindingTypes;//mapping of a Forms DataType to its associated Xamarin Forms BindableProperty

		public BoundDataItem(Context context) : base()
		{
			p_context = context;
			p_bindingTypes = new IndexedDictionary<BindableProperty>();
		}

		/// <summary>
		/// Keys with no registered BindableProperty pass through unchanged. Others are converted to
		/// that property's type.
		/// </summary>
		protected override object FilterValue(string normalizedKey, object value)
		{
			if(p_bindingTypes.ContainsKey(normalizedKey))
			{
				//do a possible type conversion
				BindableProperty bp =  p_bindingTypes[normalizedKey];
				return Element.ChangeType(p_context, value, bp.PropertyType, bp.FormsProperty.DeclaringType);
			}
			return value;
		}

		public override void CopyFrom (IndexedDictionary<object> values)
		{
			base.CopyFrom (values);

			// Binding types come along only when the source is a BoundDataItem. A plain dictionary
			// copies values alone.
			if(values is BoundDataItem)
			{
				BoundDataItem item = (BoundDataItem)values;
				p_bindingTypes.CopyFrom(item.p_bindingTypes);
			}
		}

		/// <summary>
		/// A null bindingType removes an existing mapping and is ignored for a new key.
		/// </summary>
		public void AddBindingType(string key, BindableProperty bindingType)
		{
			if(p_bindingTypes.ContainsKey(key))
			{
				if(bindingType != null)
				{
					p_bindingTypes[key] = bindingType;
				}
				else
				{
					p_bindingTypes.Remove(key);
				}
			}
			else
			{
				if(bindingType != null)
				{
					p_bindingTypes.Add(key, bindingType);
				}
			}
		}
	}
}

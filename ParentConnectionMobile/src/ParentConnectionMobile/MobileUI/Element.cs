using System;
using System.Globalization;
using System.Reflection;

namespace ParentConnectionMobile.MobileUI
{
	/// <summary>
	/// A Xamarin.Forms property that values bound by key (BoundDataItem) are converted for.
	/// </summary>
	public class BindableProperty
	{
		public Xamarin.Forms.BindableProperty FormsProperty { get; private set; }
		public Type PropertyType { get; private set; }

		public BindableProperty(Xamarin.Forms.BindableProperty formsProperty)
		{
			FormsProperty = formsProperty;
			PropertyType = formsProperty.ReturnType;
		}
	}

	/// <summary>
	/// Conversions of the district service's values for the Xamarin.Forms elements they are bound to.
	/// </summary>
	public static class Element
	{
		/// <summary>
		/// The value as the target type (the type of a property that declaringType declares): as it is
		/// when it already is one; an image path through the context's district service
		/// (PathUtilities); else with the type's Xamarin.Forms converter, as XAML converts an
		/// attribute; an enum by its name; else a plain conversion.
		/// </summary>
		public static object ChangeType(Context context, object value, Type targetType, Type declaringType)
		{
			if (value == null || targetType.IsInstanceOfType(value))
				return value;

			var text = Convert.ToString(value, CultureInfo.InvariantCulture);
			if (targetType == typeof(Xamarin.Forms.ImageSource) && context != null)
				return PathUtilities.GetUriImageSource(context, text);

			var converter = targetType.GetCustomAttribute<Xamarin.Forms.TypeConverterAttribute>();
			if (converter != null)
				return ((Xamarin.Forms.TypeConverter)Activator.CreateInstance(Type.GetType(converter.ConverterTypeName, true))).ConvertFromInvariantString(text);
			if (targetType.IsEnum)
				return Enum.Parse(targetType, text, true);
			return Convert.ChangeType(value, targetType, CultureInfo.InvariantCulture);
		}
	}
}

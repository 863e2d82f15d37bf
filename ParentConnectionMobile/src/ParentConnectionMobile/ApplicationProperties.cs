/*
 * Wraps an Application's Properties dictionary with typed getters and setters. Each typed getter
 * reads the raw value through GetValue and hands it, with the caller's default, to TryConvert.
 * SetValue changes only the in-memory dictionary, and Commit asks the application to save it.
 */
using System;
using System.Collections.Generic;


using Xamarin.Forms;
using Galmeza.WebAPIClient.Utilities;

namespace ParentConnectionMobile
{
	public class ApplicationProperties
	{
		private Application p_application;
		public Application Application
		{
			get{
				return p_application;
			}
		}

		private IDictionary<string, object> p_properties;

		/// <summary>
		/// Uses Application.Current, so it must be set before this runs. The Properties dictionary
		/// is captured once here.
		/// </summary>
		public ApplicationProperties()
		{
			p_application = Application.Current;
			p_properties = p_application.Properties;
		}

		public ApplicationProperties(Application application)
		{
			p_application = application;
			p_properties = p_application.Properties;
		}

		public object GetValue(string key)
		{
			return GetValue(key, null);
		}
		public object GetValue(string key, object defaultValue)
		{
			object val = defaultValue;

			// On a miss TryGetValue sets val to null, which is why the else branch returns
			// defaultValue instead of val.
			if(p_properties.TryGetValue(key, out val))
			{
				return val;
			}
			else
			{
				return defaultValue;
			}
		}

		public bool GetBooleanValue(string key)
		{
			return GetBooleanValue(key, false);
		}
		public bool GetBooleanValue(string key, bool defaultValue)
		{
			// The default serves twice: for a missing key (default true gives true) and as
			// TryConvert's fallback.
			return TryConvert.GetBoolean(GetValue(key, defaultValue), defaultValue);
		}

		public int GetIntValue(string key)
		{
			return GetIntValue(key, 0);
		}
		public int GetIntValue(string key, int defaultValue)
		{	
			return TryConvert.GetInt(GetValue(key, defaultValue), defaultValue);
		}

		public DateTime GetDateValue(string key)
		{
			return GetDateValue(key, new DateTime());
		}
		public DateTime GetDateValue(string key, DateTime defaultValue)
		{	
			return TryConvert.GetDate(GetValue(key, defaultValue), defaultValue);
		}

		public string GetStringValue(string key)
		{
			return GetStringValue(key, null);
		}
		public string GetStringValue(string key, string defaultValue)
		{
			return TryConvert.GetString(GetValue(key, defaultValue), defaultValue);
		}

		public void SetValue(string key, object value)
		{
			if(p_properties.ContainsKey(key))
			{
				p_properties[key] = value;
			}
			else
			{
				p_properties.Add(key, value);
			}
		}
		public void SetValueCommit(string key, object value)
		{
			SetValue(key, value);
			Commit();
		}

		/// <summary>
		/// SavePropertiesAsync is not awaited, so Commit returns before the save completes.
		/// </summary>
		public void Commit()
		{
			p_application.SavePropertiesAsync();
		}
	}		




}

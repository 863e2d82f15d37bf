using System;
using System.Collections;
using System.Xml;

using Xamarin.Forms;

namespace ParentConnectionMobile
{
	/// <summary>
	/// Contains style information for a Forms.View. The style information is
	/// stored not a collection of property-value pairs, but a collection of
	/// Style items; a Style is a collection of property-value pairs. 
	/// This allows for query by XmlNode.Name vs. property name, styles can
	/// support subclassing and multi-state (enabled/disabled) element views.
	/// </summary>
	public class Styles : ReadOnlyList<Style>
	{
		/// <summary>
		/// Maps a lowercased style name to its index in the list.
		/// </summary>
		private Hashtable p_names;

		public Styles() : base()
		{
			p_names = new Hashtable();
		}

		/// <summary>
		/// Loads the styles from the XmlUI XmlNode
		/// </summary>
		/// <param name="node">Node.</param>
		public void LoadStyles(XmlNode node)
		{
			//check to see if we have a "platform" attribute
			string platform = XmlUtilities.GetAttributeValue(node, "platform");
			// The platform match ignores case. A node without the attribute applies on every
			// platform.
			string OS = PlatformInfo.OS.ToString();

			//if there isn't a platform attribute, or the attribute equals the OS,
			//then we load the styles from this node and children
			if(string.IsNullOrEmpty(platform) || 
				string.Equals(platform, OS, StringComparison.OrdinalIgnoreCase))
			{
				foreach(XmlNode child in node.ChildNodes)
				{
					// A later definition of a known name appends its attributes to the style found
					// by that name.
					int index = IndexOf(child.Name);
					if(index > -1)
					{
						//the same style was loaded previously, overlay these new styles
						this[index].Attributes.LoadAttributes(child);
					}
					else
					{
						//this style does not already exist, load it
						AddStyle(new Style(child));
					}
				}
			}
		}

		/// <summary>
		/// Normalizes a style name so we can match case insensitively
		/// </summary>
		/// <returns>The name.</returns>
		/// <param name="id">Identifier.</param>
		private string NormalizeName(string id)
		{
			// Null or empty becomes "", which keeps null away from the Hashtable indexer, since it
			// throws on a null key.
			if(!string.IsNullOrEmpty(id))
			{
				return id.ToLower();
			}
			return "";
		}

		/// <summary>
		/// Gets a style by name.
		/// </summary>
		/// <value>The <see cref="ParentConnectionMobile.Style"/>.</value>
		/// <param name="name">Name.</param>
		public Style this[string name]
		{
			get{
				int index = IndexOf(name);
				if(index > -1)
				{
					return this[index];
				}
				// Unknown names yield null rather than throwing.
				return null;
			}
		}

		/// <summary>
		/// Adds a Style and stores an index into the list for quick lookup by name
		/// </summary>
		/// <param name="style">Style.</param>
		private void AddStyle(Style style)
		{
			// The index is taken right after Add, so Count-1 is the new style. Hashtable.Add
			// throws on a name already present, so callers check IndexOf first.
			Add(style);
			int index = this.Count-1;
			p_names.Add(NormalizeName(style.Name), index);
		}

		/// <summary>
		/// Gets the index of the style with the specified name
		/// </summary>
		/// <returns>The index of the style with the specified name; otherwise, -1.</returns>
		/// <param name="name">Name.</param>
		public int IndexOf(string name)
		{
			object val = p_names[NormalizeName(name)];
			if(val != null)
				return (int)val;
			
			return -1;
		}
	}

	/// <summary>
	/// A single Style for a Forms.View, a collection of property-value pairs
	/// </summary>
	public class Style
	{
		private string p_name;
		/// <summary>
		/// Gets the style name (a data type name class name like)
		/// </summary>
		/// <value>The name.</value>
		public string Name
		{
			get{
				return p_name;
			}
		}

		private StyleAttributes p_attributes;
		/// <summary>
		/// Gets the collection of style attribute items, each a property-value pair
		/// </summary>
		/// <value>The attributes.</value>
		public StyleAttributes Attributes
		{
			get{
				return p_attributes;
			}
		}

		public Style(XmlNode node)
		{
			// The XML element name is the style name, so lookups go by element name.
			p_name = node.Name;

			p_attributes = new StyleAttributes();
			p_attributes.LoadAttributes(node);
		}
	}

	/// <summary>
	/// Collection class of StyleAttribute objects
	/// </summary>
	public class StyleAttributes : ReadOnlyList<StyleAttribute>
	{
		/// <summary>
		/// Loads the style attributes (property-value pairs) from an XmlUI XmlNode
		/// </summary>
		/// <param name="node">Node.</param>
		public void LoadAttributes(XmlNode node)
		{
			// Every attribute is appended, duplicates included. Loading order decides which value
			// of a name comes last.
			foreach(XmlAttribute attr in node.Attributes)
			{
				Add (new StyleAttribute(attr.Name, attr.Value));
			}
		}
	}

	/// <summary>
	/// Represents a single style property, this collection can have more than one
	/// item with the same name, this allows for overlaying/overriding property
	/// values
	/// </summary>
	public class StyleAttribute
	{
		private string p_name;
		/// <summary>
		/// Gets the style property name
		/// </summary>
		/// <value>The name.</value>
		public string Name
		{
			get{
				return p_name;
			}
		}

		private string p_value;
		/// <summary>
		/// Gets the style property value (always a string)
		/// </summary>
		/// <value>The value.</value>
		public string Value
		{
			get{
				return p_value;
			}
		}

		public StyleAttribute(string name, string value)
		{
			p_name = name;
			p_value = value;
		}
	}
}

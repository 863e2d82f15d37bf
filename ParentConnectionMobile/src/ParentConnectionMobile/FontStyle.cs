/*
 * Holds a font description made of an optional family, either an explicit size or a named size,
 * and attributes, and either applies it to a Label or turns it into a Font. The FontFamily,
 * FontSize and NamedSize setters keep the private flags in step, so whichever of FontSize or
 * NamedSize was assigned last decides which size is used. The static GetFont overloads build a
 * Font directly without keeping any state, choosing the system font when no name is given.
 */
using Xamarin.Forms;

namespace ParentConnectionMobile
{
	using Xamarin.Forms;

	#region Font Managers

	public class FontStyle
	{
		bool p_useFontFamily;
		string p_fontFamily;
		public FontAttributes FontAttributes = FontAttributes.None;

		double p_fontSize;
		NamedSize p_namedSize;
		/// <summary>
		/// Starts as true, so a FontStyle built with no size takes its size from
		/// Device.GetNamedSize on the NamedSize enum's zero value.
		/// </summary>
		bool p_useNamedSize = true;

		public FontStyle()
		{
		}

		public FontStyle(double fontSize)
		{
			FontSize = fontSize;
		}

		public FontStyle(NamedSize fontSize)
		{
			NamedSize = fontSize;
		}

		public FontStyle(double fontSize, FontAttributes fontAttributes)
		{
			FontSize = fontSize;
			FontAttributes = fontAttributes;
		}

		public FontStyle(NamedSize fontSize, FontAttributes fontAttributes)
		{
			NamedSize = fontSize;
			FontAttributes = fontAttributes;
		}

		public FontStyle(string fontFamily, double fontSize)
		{
			FontFamily = fontFamily;
			FontSize = fontSize;
		}

		public FontStyle(string fontFamily, NamedSize namedSize)
		{
			FontFamily = fontFamily;
			NamedSize = namedSize;
		}

		public FontStyle(string fontFamily, double fontSize, FontAttributes fontAttributes)
		{
			FontFamily = fontFamily;
			FontSize = fontSize;
			FontAttributes = fontAttributes;
		}

		public FontStyle(string fontFamily, NamedSize namedSize, FontAttributes fontAttributes)
		{
			FontFamily = fontFamily;
			NamedSize = namedSize;
			FontAttributes = fontAttributes;
		}

		bool UseFontFamily
		{
			get { return p_useFontFamily; }
		}

		public string FontFamily
		{
			get
			{
				return p_fontFamily;
			}
			set
			{
				// A null or empty family clears both the name and the flag, so SetFont leaves the
				// label's family alone and GetFont falls back to the system font.
				if (!string.IsNullOrEmpty(value))
				{
					p_fontFamily = value;
					p_useFontFamily = true;
				}
				else
				{
					p_fontFamily = null;
					p_useFontFamily = false;
				}
			}
		}

		public double FontSize
		{
			get
			{
				if (p_useNamedSize)
				{
					// A named size is resolved against Label on every read, so this getter always
					// returns a number in device units, never the enum.
					return Device.GetNamedSize(p_namedSize, typeof(Label));
				}
				return p_fontSize;
			}
			set
			{
				p_fontSize = value;
				p_useNamedSize = false;
			}
		}

		public bool UseNamedSize
		{
			get { return p_useNamedSize; }
		}

		public NamedSize NamedSize
		{
			get
			{
				return p_namedSize;
			}
			set
			{
				p_namedSize = value;
				p_useNamedSize = true;
			}
		}

		public void SetFont(Label label)
		{
			if (UseFontFamily)
			{
				label.FontFamily = FontFamily;
			}
			label.FontSize = FontSize;
			// FontAttributes.None is treated as "not set", so applying a plain style never clears
			// bold or italic already on the label.
			if (FontAttributes != FontAttributes.None)
			{
				label.FontAttributes = FontAttributes;
			}
		}

		public static Font GetFont(double size)
		{
			return GetFont("", size, FontAttributes.None);
		}

		public static Font GetFont(NamedSize size)
		{
			return GetFont("", size, FontAttributes.None);
		}

		public static Font GetFont(double size, FontAttributes fontAttributes)
		{
			return GetFont("", size, fontAttributes);
		}

		public static Font GetFont(NamedSize size, FontAttributes fontAttributes)
		{
			return GetFont("", size, fontAttributes);
		}

		/// <summary>
		/// A null or empty name selects the system font, and attributes are added only when they
		/// are not None; the double overload below follows the same four cases.
		/// </summary>
		public static Font GetFont(string name, NamedSize size, FontAttributes fontAttributes)
		{
			if (string.IsNullOrEmpty(name))
			{
				if (fontAttributes != FontAttributes.None)
				{
					return Font.SystemFontOfSize(size, fontAttributes);
				}
				else
				{
					return Font.SystemFontOfSize(size);
				}
			}
			else
			{
				if (fontAttributes != FontAttributes.None)
				{
					return Font.OfSize(name, size).WithAttributes(fontAttributes);
				}
				else
				{
					return Font.OfSize(name, size);
				}
			}
		}

		public static Font GetFont(string name, double size, FontAttributes fontAttributes)
		{
			if (string.IsNullOrEmpty(name))
			{
				if (fontAttributes != FontAttributes.None)
				{
					return Font.SystemFontOfSize(size, fontAttributes);
				}
				else
				{
					return Font.SystemFontOfSize(size);
				}
			}
			else
			{
				if (fontAttributes != FontAttributes.None)
				{
					return Font.OfSize(name, size).WithAttributes(fontAttributes);
				}
				else
				{
					return Font.OfSize(name, size);
				}
			}
		}

		public static Font GetFont(Label label)
		{
			// The label's FontSize is passed as a double, so the copied style always uses an
			// explicit size, even when the label was sized from a NamedSize; an empty label family
			// makes it a system font.
			FontStyle fontStyle = new FontStyle(label.FontFamily, label.FontSize, label.FontAttributes);
			return fontStyle.GetFont();
		}

		/// <summary>
		/// Unlike the static overloads, attributes are always passed along here, even when they are
		/// None.
		/// </summary>
		public Font GetFont()
		{
			if (p_useFontFamily)
			{
				if (p_useNamedSize)
				{
					return Font.OfSize(p_fontFamily, p_namedSize).WithAttributes(FontAttributes);
				}
				else
				{
					return Font.OfSize(p_fontFamily, p_fontSize).WithAttributes(FontAttributes);
				}
			}
			else
			{
				if (p_useNamedSize)
				{
					return Font.SystemFontOfSize(p_namedSize, FontAttributes);
				}
				else
				{
					return Font.SystemFontOfSize(p_fontSize, FontAttributes);
				}
			}
		}
	}

	#endregion Font Managers
}

/*
 * Holds a page's display settings, usually built from a JSON object, and applies them to the page
 * in a navigation Context. The named string properties are kept as name/value pairs in
 * PageInfoValues, while OnLoad, OnResize and ToolbarItems are stored separately. SetPageInfo sets
 * title and background colour on the page, and every other pair becomes a context property. It
 * then rebuilds the page's toolbar from ToolbarItems.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using ParentConnectionMobile.MobileUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ParentConnectionMobile
{
	public class PageInfo
	{
		public string OnLoad;
		public string OnResize;
		public List<ToolbarItemInfo> ToolbarItems { get; set; }

		/// <summary>
		/// Backing store for every named setting; the property setters add pairs here, and the JSON
		/// constructor adds them under lower-case names.
		/// </summary>
		private PageInfoValues p_values = new PageInfoValues();

		public string Title {
			get { return p_values.GetValue ("Title"); }
			set { p_values.AddValue ("Title", value); }
		}

		public string BackButtonTitle {
			get { return p_values.GetValue ("BackButtonTitle"); }
			set { p_values.AddValue ("BackButtonTitle", value); }
		}

		public string TitleIcon {
			get { return p_values.GetValue ("TitleIcon"); }
			set { p_values.AddValue ("TitleIcon", value); }
		}

		public string HasBackButton {
			get { return p_values.GetValue ("HasBackButton"); }
			set { p_values.AddValue ("HasBackButton", value); }
		}

		public string HasNavigationBar {
			get { return p_values.GetValue("HasNavigationBar"); }
			set { p_values.AddValue("HasNavigationBar", value); }
		}

		public string BackgroundColor {
			get { return p_values.GetValue("BackgroundColor"); }
			set { p_values.AddValue("BackgroundColor", value); }
		}

		public string BarBackgroundColor {
			get { return p_values.GetValue("BarBackgroundColor"); }
			set { p_values.AddValue("BarBackgroundColor", value); }
		}

		public string BarTintColor
		{
			get { return p_values.GetValue("BarTintColor"); }
			set { p_values.AddValue("BarTintColor", value); }
		}

		public string BarFontFamily
		{
			get { return p_values.GetValue("BarFontFamily"); }
			set { p_values.AddValue("BarFontFamily", value); }
		}

		public string BarFontSize
		{
			get { return p_values.GetValue("BarFontSize"); }
			set { p_values.AddValue("BarFontSize", value); }
		}

		public string BarFontNamedSize
		{
			get { return p_values.GetValue("BarFontNamedSize"); }
			set { p_values.AddValue("BarFontNamedSize", value); }
		}

		public string BarFontAttributes
		{
			get { return p_values.GetValue("BarFontAttributes"); }
			set { p_values.AddValue("BarFontAttributes", value); }
		}

		public PageInfo ()
		{
			this.ToolbarItems = new List<ToolbarItemInfo> ();
		}

		public PageInfo (JObject values)
		{
			this.ToolbarItems = new List<ToolbarItemInfo> ();
			// Names are lower-cased first, so "OnLoad", "onload" and "ONLOAD" all match the same
			// case.
			foreach (JProperty p in values.Properties()) {
				string name = p.Name.ToLower ();
				switch (name) {
				case "onload":
					this.OnLoad = p.Value.ToString ();
					break;
				case "onresize":
					this.OnResize = p.Value.ToString ();
					break;
				case "toolbaritems":
					// The list from the JSON replaces the empty list set just above.
					this.ToolbarItems = p.Value.ToObject<List<ToolbarItemInfo>> ();
					break;
				default:
					string v = p.Value.ToString ();
					// Empty values are dropped here, so they never reach SetPageInfo.
					if (!String.IsNullOrEmpty (v)) {
						this.p_values.Add (new PageInfoValue (name, v));
					}
					break;
				}
			}
		}

		public void SetPageInfo(Context context)
		{
			Page page = context.Page;
			foreach (PageInfoValue pv in p_values) {
				// Each pair has its own try block, so one value that fails, such as a colour
				// string Color.FromHex cannot read, does not stop the rest.
				try
				{
					if (!String.IsNullOrEmpty (pv.Name) && !String.IsNullOrEmpty (pv.Value)) {
						// Names from the JSON constructor are lower case, so they are compared in
						// lower case; anything else goes to context properties.
						switch (pv.Name.ToLower ()) {
						case "title":
							if (page != null) {
								page.Title = pv.Value;
							}
							break;
						case "backgroundcolor":
							if (page != null) {
								page.BackgroundColor = Color.FromHex (pv.Value);
							}
							break;
						default:
							// These values still reach the context when the context has no page.
							context.Properties.SetPropertyValue (pv.Name, pv.Value);
							break;
						}
					}
				} 
				catch {
				}
			}
			if (page != null && this.ToolbarItems != null) 
				{
					// Existing toolbar items are removed first, so the page ends up with exactly
					// the items in this list.
					page.ToolbarItems.Clear ();
					foreach (ToolbarItemInfo tb in this.ToolbarItems) {
						page.ToolbarItems.Add (tb.GetToolbarItem(context));
					}
			}
		}
	}
}

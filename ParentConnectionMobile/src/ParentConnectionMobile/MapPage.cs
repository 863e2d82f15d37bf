/*
 * Shows one place on a map and lets the user share it. LoadContextAsync reads the address, zoom,
 * title and optional "ll" coordinates from the page URI. It then either geocodes the address or
 * uses the given coordinates, and both paths end in the private SetPosition. On Android a native
 * Map is centred with a single pin; elsewhere a WebView loads a web map link. SetPosition also
 * saves the address, the coordinates and a geocoded flag in fields. ShareMapLink later reads those
 * fields to build the platform's links, so sharing reflects the last position set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using Galmeza.WebAPIClient;
using Galmeza.WebAPIClient.Utilities;
using System.Web;
using ParentConnectionMobile.MobileUI;

namespace ParentConnectionMobile
{
	public class MapPage : ContentPage, INavigationContextPage
	{
		private Map map;
		private WebView browser;
		/// <summary>
		/// These fields hold the last position passed to the private SetPosition; every share link
		/// is built from them, not from the map control.
		/// </summary>
		private string p_address;
		private double p_latitude;
		private double p_longitude;
		/// <summary>
		/// True when the coordinates came from the geocoder or were never known; the links then
		/// carry only the address query and leave out "ll".
		/// </summary>
		private bool p_geocoded;

		public MapPage ()
		{
			InitMap ();

			ToolbarItems.Add (new ToolbarItem (
				"",
				"Share.png",
				() => 
				{
					// Any failure while building or showing the share sheet is swallowed, so the
					// tap simply does nothing.
					try {
						ShareMapLink(); 
					} catch{
					}
				}));
		}

		public bool ShouldCreateNavigationPage()
		{
			return true;
		}
		public async Task LoadContextAsync (Context context)
		{
			FormsUri uri = context.Uri;
			string address = uri.QueryString ["addr"];
			// 20, the closest zoom ZoomLevelToMeters supports, is passed to TryConvert.GetInt as
			// the fallback value.
			int zoom = TryConvert.GetInt (uri.QueryString ["zoom"], 20);
			string title = uri.QueryString ["title"];
			// The "ll" value is split at its comma into a latitude part and a longitude part.
			ParseInfo ll = new ParseInfo (uri.QueryString ["ll"], ",");
			double latitude = 0, longitude = 0;
			bool geocode = true;
			if (!String.IsNullOrEmpty (ll.LeftPart) && !String.IsNullOrEmpty (ll.RightPart)) {
				// Both halves must parse, or the address is geocoded instead. Invariant culture
				// keeps "." as the decimal mark on every device, so "47.6,-122.3" gives latitude
				// 47.6 and longitude -122.3.
				if (Double.TryParse (ll.LeftPart, NumberStyles.Float, CultureInfo.InvariantCulture, out latitude) && Double.TryParse (ll.RightPart, NumberStyles.Float, CultureInfo.InvariantCulture, out longitude)) {
					geocode = false;
				}
			}
			if (geocode) {
				await SetPositionAsync (title, address, zoom);
			} else {
				SetPosition (title, address, zoom, latitude, longitude);
			}
		}

		void InitMap()
		{
			if (UseNativeMaps ()) {
				// The null checks let SetPositionAsync call InitMap again without replacing the
				// control already in Content.
				if (this.map == null) {
					this.map = new Map();
					this.map.VerticalOptions = LayoutOptions.FillAndExpand;
					this.map.HorizontalOptions = LayoutOptions.FillAndExpand;
					this.Content = map;
				}
			}
			else
			{
				if (this.browser == null) {
					this.browser = new WebView();
					this.browser.VerticalOptions = LayoutOptions.FillAndExpand;
					this.browser.HorizontalOptions = LayoutOptions.FillAndExpand;
					this.Content = browser;
				}
			}
		}

		bool UseNativeMaps()
		{
			return Device.OS == TargetPlatform.Android;
		}
		public async Task SetPositionAsync(string label, string address, int zoomLevel)
		{
			InitMap ();
			if (Device.OS == TargetPlatform.Android) {
				var geocoder = new Geocoder ();
				// Only the first geocoder result is used. If there is none, the loop body never
				// runs, and the title, pin and link fields keep their previous values.
				IEnumerable<Position> approximateLocations = await geocoder.GetPositionsForAddressAsync (address);
				foreach (var pos in approximateLocations) {
					SetPosition (label, address, zoomLevel, pos.Latitude, pos.Longitude, true);
					return;
				}

			} else {
				// Off Android nothing is geocoded. 0,0 is stored with geocoded set to true, so the
				// web view and share links search by address alone and never send those
				// coordinates.
				SetPosition(label, address, zoomLevel, 0, 0, true);
			}
		}

		public void SetPosition(string label, string address, int zoomLevel, double latitude, double longitude)
		{
			SetPosition (label, address, zoomLevel, latitude, longitude, false);
		}

		private void ShareMapLink ()
		{
			ActionSheet actionSheet = new ActionSheet ();
			List<string> buttons = new List<string> ();
			Pasteboard pasteboard = new Pasteboard ();

			// Only iOS and Android get a sheet; on any other platform the share button shows
			// nothing.
			switch (Device.OS) {
			case TargetPlatform.iOS: {
					Launcher launcher = new Launcher ();
					buttons.Add ("Open in Maps");
					if (launcher.CanOpenURL("comgooglemaps://")) {
						buttons.Add ("Open in Google Maps");
					}
					if (pasteboard.CanSetText () && !String.IsNullOrEmpty (p_address)) {
						buttons.Add ("Copy Address");
					}
					// The callback tells buttons apart by their label text, so these strings must
					// match the ones added to the list above.
					actionSheet.DisplayActionSheet (this, null, "Cancel", null, buttons.ToArray (), (button, index) => {
						try {
							switch (button) {
							case "Open in Maps":
								launcher.OpenURL (AppleMapsLink ());
								break;
							case "Open in Google Maps":
								launcher.OpenURL (GoogleMapsiOSLink());
								break;
							case "Copy Address":
								pasteboard.SetText (p_address);
								break;
							}
						} 
						catch {
						}
					});
					break;
				}
			case TargetPlatform.Android:
				buttons.Add ("Open in Maps");
				if (pasteboard.CanSetText () && !String.IsNullOrEmpty (p_address)) {
					buttons.Add ("Copy Address");
				}
				actionSheet.DisplayActionSheet (this, null, "Cancel", null, buttons.ToArray (), (button, index) => {
					try {
						switch (button) {
						case "Open in Maps":
							Device.OpenUri (new Uri (AndroidMapsLink ()));
							break;
						case "Copy Address":
							pasteboard.SetText (p_address);
							break;
						}
					} 
					catch {
					}
				});
				break;
			}
		}

		private string AppleMapsLink()
		{
			StringBuilder sb = new StringBuilder ();
			sb.Append ("http://maps.apple.com/?q=");
			sb.Append (HttpUtility.UrlEncode (p_address));
			if (!p_geocoded) {
				sb.Append ("&ll=");
				sb.Append (HttpUtility.UrlEncode (p_latitude.ToString (CultureInfo.InvariantCulture) + "," + p_longitude.ToString (CultureInfo.InvariantCulture)));
			}
			return sb.ToString ();
		}

		private string GoogleMapsiOSLink()
		{
			StringBuilder sb = new StringBuilder ();
			sb.Append ("comgooglemaps://?q=");
			sb.Append (HttpUtility.UrlEncode (p_address));
			if (!p_geocoded) {
				sb.Append ("&ll=");
				sb.Append (HttpUtility.UrlEncode (p_latitude.ToString (CultureInfo.InvariantCulture) + "," + p_longitude.ToString (CultureInfo.InvariantCulture)));
			}
			return sb.ToString ();
		}

		private string GoogleMapsWebLink()
		{
			StringBuilder sb = new StringBuilder ();
			sb.Append ("http://maps.google.com/maps?q=");
			sb.Append (HttpUtility.UrlEncode (p_address));
			if (!p_geocoded) {
				sb.Append ("&ll=");
				sb.Append (HttpUtility.UrlEncode (p_latitude.ToString (CultureInfo.InvariantCulture) + "," + p_longitude.ToString (CultureInfo.InvariantCulture)));
			}
			return sb.ToString ();
		}	

		private string AndroidMapsLink()
		{
			string q = p_address;
			if (!p_geocoded) {
				// Known coordinates are appended in parentheses after the address, e.g. "1 Main
				// St(10.5,20)", before the whole query is URL-encoded into a geo: URI.
				q += "(" + p_latitude.ToString (CultureInfo.InvariantCulture) + "," + p_longitude.ToString (CultureInfo.InvariantCulture) + ")";
			}
			return "geo:0,0?q=" + HttpUtility.UrlEncode (q);
		}

		private void SetPosition(string label, string address, int zoomLevel, double latitude, double longitude, bool geocoded)
		{
			this.Title = label;
			this.p_address = address;
			this.p_latitude = latitude;
			this.p_longitude = longitude;
			this.p_geocoded = geocoded;
			// The fields are set before this branch so that share links match what is on screen.
			// The map relies on the constructor's InitMap having already created the control.
			if (UseNativeMaps ()) {
				var mapSpan = MapSpan.FromCenterAndRadius (
					new Position (latitude, longitude),
					Distance.FromMeters(ZoomLevelToMeters(zoomLevel)));
				map.MoveToRegion (mapSpan);
				// Clearing first keeps exactly one pin, for the latest position.
				map.Pins.Clear ();
				var pin = new Pin ();
				pin.Type = PinType.Place;
				pin.Position = new Position (latitude, longitude);
				pin.Label = label;
				pin.Address = address;
				map.Pins.Add (pin);
			} else {
				this.browser.Source = GoogleMapsWebLink ();
			}
		}

		double ZoomLevelToMeters(int zoomLevel)
		{
			// Levels are clamped to 1..20, so 25 is read as 20 and 0 as 1. Each level below 20
			// doubles the radius: 20 gives 1128.49722 m and 19 gives 2256.99444 m.
			if (zoomLevel > 20) {
				zoomLevel = 20;
			}
			if (zoomLevel < 1) {
				zoomLevel = 1;
			}
			switch (zoomLevel) {
			case 20: // 1128.49722 m
				return 1128.49722;
			case 19: // 2256.99444 m
				return 2256.99444;
			case 18: // 4513.98888 m
				return 4513.98888;
			case 17: // 9027.977761 m
				return 9027.977761;
			case 16: // 18055.95552 m
				return 18055.95552;
			case 15: // 36111.91104 m
				return 36111.91104;
			case 14: // 72223.82209 m
				return 72223.82209;
			case 13: // 144447.6442 m
				return 144447.6442;
			case 12: // 288895.2884 m
				return 288895.2884;
			case 11: // 577790.5767 m
				return 577790.5767;
			case 10: // 1155581.153 m
				return 1155581.153;
			case 9: // 2311162.307 m
				return 2311162.307;
			case 8: // 4622324.614 m
				return 4622324.614;
			case 7: // 9244649.227 m
				return 9244649.227;
			case 6: // 18489298.45 m
				return 18489298.45;
			case 5: // 36978596.91 m
				return 36978596.91;
			case 4: // 73957193.82 m
				return 73957193.82;
			case 3: // 147914387.6 m
				return 147914387.6;
			case 2: // 295828775.3 m
				return 295828775.3;
			case 1: // 591657550.5 m
				return 591657550.5;
			default: // Max Zoom Level, default to 1
				return 591657550.5;
			}
		}
	}
}

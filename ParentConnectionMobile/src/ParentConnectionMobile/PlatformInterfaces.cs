/*
 * Declares the device services each platform supplies, with the enums and delegates their members
 * take. These are contracts only; any state, such as stored preferences or the account store,
 * lives in the platform's implementations, which callers fetch and then call directly.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace ParentConnectionMobile
{
	// The device's services, which the platform registers with DependencyService and the wrappers
	// of the same name (Keychain, UserPreferences, AppPaths, Display...) fetch.

	public interface IKeychain
	{
		/// <summary>
		/// The keychain is exposed as a Xamarin.Auth AccountStore, so accounts are saved and read
		/// through that library's API.
		/// </summary>
		Xamarin.Auth.AccountStore GetAccountStore();
	}

	public interface IUserPreferences
	{
		object GetContext();
		/// <summary>
		/// Each member takes an untyped context object, the same type GetContext returns.
		/// </summary>
		string GetValue(object context, string key, string defaultValue);
		bool SetValue(object context, string key, string value);
		bool DeleteValue(object context, string key);
		bool Commit(object context);
		ICollection<string> GetAllKeys(object context);
	}

	public interface IAppPaths
	{
		string GetPath(AppPathTypes pathType);
	}

	public interface IDisplay
	{
		double ActualWidth { get; }
		double ActualHeight { get; }
		double ScaledWidth { get; }
		double ScaledHeight { get; }
		double DisplayScale { get; }
		double ImageScale { get; }
		double StatusBarHeight { get; }
		double NavigationBarHeight { get; }
		DisplayOrientation Orientation { get; }
	}

	public interface IDeviceInfo
	{
		string GetOSVersion();
		string GetDeviceModel();
		string GetManufacturer();
		string GetLanguage();
		bool IsSimulator();
	}

	public interface IAppInfo
	{
		string GetPackageName();
		string GetVersion();
		string GetBuild();
		int GetBadgeNumber();
		void SetBadgeNumber(int badgeNumber);
	}

	public interface IMessaging
	{
		bool CanSendEmail();
		bool CanSendText();
		bool CanMakeCall();
		void SendEmail(Page page, string[] recipients, string subject, string body, bool isHtml, bool animated);
		void SendText(Page page, string[] recipients, string body, bool animated);
		void MakeCall(string phoneNumber);
	}

	public interface ILauncher
	{
		bool CanOpenURL(string url);
		bool OpenURL(string url);
		bool CanOpenAppId(string appId);
		bool OpenAppId(string appId);
	}

	public interface IPasteboard
	{
		bool SetText(string text);
	}

	public interface IStatusBar
	{
		void SetBackgroundColor(Color backgroundColor);
		void SetStatusBarStyle(StatusBarStyle statusBarStyle);
	}

	public interface IPopover
	{
		/// <summary>
		/// This overload takes no position, arrow direction or animation flag; the other overload
		/// takes all three.
		/// </summary>
		void DisplayPopover(Page hostPage, View hostView, Page popoverPage, Size contentSize, Action dismissed);
		void DisplayPopover(Page hostPage, View hostView, Page popoverPage, Rectangle position, Size contentSize, PopoverArrowDirection direction, bool animated, Action dismissed);
		bool Supported();
		void Dismiss(bool animated);
	}

	public interface IActionSheet
	{
		/// <summary>
		/// The callback receives the chosen button's text and its index.
		/// </summary>
		void DisplayActionSheet(Page sender, string title, string cancel, string destruction, string[] buttons, ActionSheetSelection onSelectAction);
	}

	public interface ITextSize
	{
		Size GetTextSize(string text, Font font, Size constrainedToSize, LineBreakMode lineBreakMode, TextSizeState state);
	}

	public enum AppPathTypes
	{
		Cache,
		Documents,
		AppRoot,
		BundlePath
	}

	public enum DisplayOrientation
	{
		Portrait,
		Landscape
	}

	/// <summary>
	/// Unknown leaves the status bar as the platform has it.
	/// </summary>
	public enum StatusBarStyle
	{
		Unknown,
		Light,
		Dark
	}

	/// <summary>
	/// No members are declared, so there is no named value; default(PopoverArrowDirection) is 0,
	/// and any other value has to come from a cast.
	/// </summary>
	public enum PopoverArrowDirection
	{
	}

	public enum PageOrientation
	{
		/// <summary>
		/// Any is the sole member, so it is also the default of a PageOrientation property.
		/// </summary>
		Any
	}

	public interface IPageOrientation
	{
		PageOrientation Orientation { get; set; }
	}

	/// <summary>
	/// The button pressed, or null and -1 when the sheet was dismissed.
	/// </summary>
	public delegate void ActionSheetSelection(string button, int index);

	/// <summary>
	/// Both delegates pass the old values before the new ones.
	/// </summary>
	public delegate void OrientationChangedDelegate(DisplayOrientation oldOrientation, DisplayOrientation newOrientation);

	public delegate void SizeChangedDelegate(double oldWidth, double oldHeight, double newWidth, double newHeight);
}

namespace Xamarin.Forms
{
	/// <summary>
	/// The platforms by the names StyleReader's platform attribute uses.
	/// </summary>
	public enum RuntimePlatform
	{
		/// <summary>
		/// Declared inside the Xamarin.Forms namespace, so files importing that namespace see
		/// RuntimePlatform without another using line.
		/// </summary>
		Unknown,
		iOS,
		Android,
		WinPhone
	}
}

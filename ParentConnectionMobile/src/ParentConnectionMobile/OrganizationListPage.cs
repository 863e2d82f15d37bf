/*
 * Lists the app instances returned by the "GetCachedAppInstances" API call and switches the shared
 * Context to the one the user taps, with a settings button in the toolbar. LoadContextAsync must
 * run first, since it stores the Context that the toolbar action and the selection use. When the
 * context URI carries a "code" query value, that instance is set directly, and the list is loaded
 * only if that call returns false or throws.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;

using ParentConnectionMobile.Models;
using ParentConnectionMobile.MobileUI;

namespace ParentConnectionMobile
{
	public class OrganizationListPage : ListPage, INavigationContextPage
	{
		Context p_context;

		public OrganizationListPage() : base()
		{
			// Items from the ListPage base are removed so the settings button is the only toolbar
			// item.
			this.ToolbarItems.Clear ();
			this.ToolbarItems.Add (new ToolbarItem("", SettingsIcon(), async () => {
					await MobileUI.Navigation.TapNavigateAsync(p_context, "settings:", "");
				}, ToolbarItemOrder.Default, 0));
		}

		public bool ShouldCreateNavigationPage()
		{
			return true;
		}

		string SettingsIcon()
		{
			if (Device.OS == TargetPlatform.Android) {
				return "SettingsDark.png";
			} else {
				return "Settings.png";
			}
		}

		public async Task LoadContextAsync (Context context)
		{
			try
			{
				p_context = context;

				if (Device.OS == TargetPlatform.Android) {
					this.Title = "Riverside Academy";
				} else {
					Xamarin.Forms.NavigationPage.SetTitleIcon (this, "NavigationBarLogo.png");
				}

				p_context.SetColors ();

				var code = context.Uri.QueryString["code"];
				var loadOrganizations = true;
				if (!String.IsNullOrEmpty(code))
				{
					try
					{
						MobileUI.Navigation.Navigating = false;
						var result = await p_context.SetAppInstanceAsync(code, true, false);
						loadOrganizations = !result;
					}
					catch
					{
						loadOrganizations = true;
					}
				}

				if (loadOrganizations)
				{
					await LoadOrganizationsAsync ();
				}
			}
			catch 
			{
			}
		}

		protected async Task LoadOrganizationsAsync()
		{
			var items = new ListItems ();
			var instances = await Config.GetAPIClient ().GetObjectAsync<AppInstances>("GetCachedAppInstances");

			// A null result still goes through LoadItems, with an empty list.
			if (null != instances)
				foreach (var instance in instances)
					items.Add (instance.AppName, instance, instance.Coords);

			LoadItems(items, true, true, true);
		}

		protected override async void SelectItem(ListItem selectedItem)
		{
			base.SelectItem (selectedItem);

			if (null != selectedItem && selectedItem.Value is AppInstance)
			{
				var selected = (AppInstance)selectedItem.Value;
				await SetOrganizationAsync(selected.Code, true, true, true);
			}
		}

		async Task SetOrganizationAsync(string code, bool navigate, bool animated, bool displayError)
		{
			try
			{
				await p_context.SetAppInstanceAsync(code, navigate, animated);
			}
			catch (Exception ex)
			{
				// The exception message is shown in an alert only when displayError is true;
				// otherwise it is dropped.
				if (displayError)
					await DisplayAlert("", ex.Message, "OK");
			}
		}
	}
}

/*
 * Shows one account's username, district and optional school as a settings table, with a Sign Out
 * toolbar button. Signing out asks for confirmation, removes the account from its parent
 * collection and saves the collection. It then calls the OnCredentialsChanged delegate with the
 * accounts that remain.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using XLabs.Forms.Controls;
using Telranix.Grades;

namespace ParentConnectionMobile
{
    public class UserPage : ContentPage
    {
        // State

		LoginCredentials p_loginCredentials;
		/// <summary>
		/// The account's Parent; removal and saving go through this collection.
		/// </summary>
		LoginCredentialsCollection p_loginCredentialsCollection;

		public CredentialsChangedDelegate OnCredentialsChanged;

        public UserPage(LoginCredentials credentials, CredentialsChangedDelegate onCredentialsChanged)
        {
			OnCredentialsChanged = onCredentialsChanged;

			p_loginCredentials = credentials;
			p_loginCredentialsCollection = credentials.Parent;

            Title = "Settings";
            NavigationPage.SetBackButtonTitle(this, " ");
            Padding = new Thickness(0, 0, 0, 0);

            ToolbarItems.Clear();
            ToolbarItems.Add(new ToolbarItem("Sign Out", "", () =>
            {
                TrySignOut(p_loginCredentials);
            }));

            var tableView = new TableView();
            var section = new TableSection("");
            section.Add(new NameValueCell("Username", p_loginCredentials.Username));
            section.Add(new NameValueCell("District", p_loginCredentials.District.Name));
            // The school row appears only when a school name is set.
            if (!string.IsNullOrEmpty(p_loginCredentials.SchoolName))
                section.Add(new NameValueCell("School", p_loginCredentials.SchoolName));
            tableView.Root.Add(section);

            Content = tableView;
        }

        public async void TrySignOut(LoginCredentials credentials)
        {
			// The sign-out goes ahead only when the "Sign Out" button is chosen.
			bool ok = await DisplayAlert("Sign Out", "Are you sure you want to sign out from the account '" + credentials.Username + "'?", "Sign Out", "Cancel");
			if (ok)
            {
                ActuallySignOut();
            }
        }

        public void ActuallySignOut ()
        {
			try
			{
				// Saving and notifying happen only when Remove reports that the account was in the
				// collection, so a second call changes nothing.
				if (p_loginCredentialsCollection.Remove(p_loginCredentials))
				{
					AccountUtilities.SaveCredentials(p_loginCredentialsCollection);
					try
					{
						if (OnCredentialsChanged != null)
							OnCredentialsChanged(p_loginCredentialsCollection);
					}
					catch
					{
					}
				}
            }
            catch
            {
            }
		}
    }
}

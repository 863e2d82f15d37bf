/*
 * Wraps Xamarin.Auth account storage: Keychain obtains an AccountStore from a platform IKeychain
 * through DependencyService, Accounts loads the stored accounts for one service id, and
 * AccountInfo reads and edits one account's string properties. Property edits change only the
 * in-memory Account until Save writes it back to the store under the service id. Most AccountInfo
 * operations swallow exceptions and report failure as false or as the supplied default.
 */
using System.Collections.Generic;
using Xamarin.Auth;
using Xamarin.Forms;

namespace ParentConnectionMobile
{
	public class AccountInfo
	{
		string p_serviceId;
		AccountStore p_accountStore;
		Account p_account;

		public string Username
		{
			get
			{
				if (p_account != null)
				{
					return p_account.Username;
				}
				return null;
			}
		}

		public Dictionary<string, string> Properties
		{
			get { return p_account.Properties; }
		}

		public AccountInfo(AccountStore accountStore, string serviceId, Account account)
		{
			p_accountStore = accountStore;
			p_serviceId = serviceId;
			p_account = account;
		}

		public string GetPropertyValue(string key)
		{
			return GetPropertyValue(key, null);
		}

		public string GetPropertyValue(string key, string defaultValue)
		{
			try
			{
				if (p_account != null && p_account.Properties.ContainsKey(key))
				{
					return p_account.Properties[key];
				}
			}
			catch
			{
				// do nothing
			}
			return defaultValue;
		}

		public bool ContainsProperty(string key)
		{
			return p_account != null && p_account.Properties.ContainsKey(key);
		}

		public bool SetPropertyValue(string key, string value)
		{
			try
			{
				if (p_account != null)
				{
					// A null value means removal: the key is dropped if present, and removing a
					// key that is missing still succeeds.
					if (value != null)
					{
						if (p_account.Properties.ContainsKey(key))
						{
							p_account.Properties[key] = value;
						}
						else
						{
							p_account.Properties.Add(key, value);
						}
					}
					else if (p_account.Properties.ContainsKey(key))
					{
						p_account.Properties.Remove(key);
					}
					// True whenever an account exists, even if nothing changed; false only after
					// Delete or when an exception was thrown.
					return true;
				}
			}
			catch
			{
				// do nothing
			}
			return false;
		}

		public bool DeletePropertyValue(string key)
		{
			try
			{
				if (p_account != null && p_account.Properties.ContainsKey(key))
				{
					p_account.Properties.Remove(key);
					return true;
				}
			}
			catch
			{
				// do nothing
			}
			return false;
		}

		public bool Delete()
		{
			try
			{
				if (p_account != null)
				{
					p_accountStore.Delete(p_account, p_serviceId);
					// Once cleared, Save, Delete, property reads and edits on this instance report
					// false or defaults, and Username returns null.
					p_account = null;
					return true;
				}
			}
			catch
			{
				// do nothing
			}
			return false;
		}

		public bool Save()
		{
			try
			{
				if (p_account != null)
				{
					p_accountStore.Save(p_account, p_serviceId);
					return true;
				}
			}
			catch
			{
				// do nothing
			}
			return false;
		}
	}

	public class Accounts : List<AccountInfo>
	{
		string p_serviceId;
		AccountStore p_accountStore;

		public string ServiceId
		{
			get { return p_serviceId; }
		}

		public AccountStore AccountStore
		{
			get { return p_accountStore; }
		}

		public Accounts(string serviceId)
		{
			// A fresh Keychain is created only to resolve the store through DependencyService.
			Keychain kc = new Keychain();
			p_accountStore = kc.AccountStore;
			p_serviceId = serviceId;
			Reload();
		}

		public Accounts(AccountStore accountStore, string serviceId)
		{
			p_accountStore = accountStore;
			p_serviceId = serviceId;
			Reload();
		}

		public void Reload()
		{
			Clear();
			// Existing AccountInfo wrappers are dropped from the list, so unsaved edits on them
			// are no longer reachable through it.
			var accounts = p_accountStore.FindAccountsForService(p_serviceId);
			foreach (var account in accounts)
			{
				Add(new AccountInfo(p_accountStore, p_serviceId, account));
			}
		}

		public AccountInfo FindAccount(string username)
		{
			foreach (var account in this)
			{
				if (account != null)
				{
					// Names are compared with case-sensitive string equality, and the first match
					// wins.
					if (account.Username == username)
					{
						return account;
					}
				}
			}
			return null;
		}

		public string GetAccountProperty(string username, string key)
		{
			return GetAccountProperty(username, key, null);
		}

		public string GetAccountProperty(string username, string key, string defaultValue)
		{
			var account = FindAccount(username);
			if (account != null)
			{
				return account.GetPropertyValue(key, defaultValue);
			}
			return defaultValue;
		}

		public bool ContainsAccountProperty(string username, string key)
		{
			var account = FindAccount(username);
			if (account != null)
			{
				return account.ContainsProperty(key);
			}
			return false;
		}

		public AccountInfo EnsureAccount(string username)
		{
			var account = FindAccount(username);
			if (account == null)
			{
				// The new account exists only in this list until its first Save writes it to the
				// store.
				account = new AccountInfo(p_accountStore, p_serviceId, new Account(username));
				Add(account);
			}
			return account;
		}

		public bool SetAccountProperty(string username, string key, string value)
		{
			// For a non-null value the account is created if missing and saved only when setting
			// the property succeeded.
			if (value != null)
			{
				var account = EnsureAccount(username);
				if (account.SetPropertyValue(key, value))
				{
					account.Save();
					return true;
				}
				return false;
			}
			else
			{
				var account = FindAccount(username);
				if (account != null)
				{
					if (account.SetPropertyValue(key, value))
					{
						account.Save();
						return true;
					}
					return false;
				}
			}
			// Clearing a property on an account that does not exist counts as success, since there
			// is nothing to remove.
			return true;
		}

		public void DeleteAll()
		{
			foreach (var account in this)
			{
				if (account != null)
				{
					// Deleted entries stay in the list with no account inside, so FindAccount by
					// name no longer matches them.
					account.Delete();
				}
			}
		}

		public void SaveAll()
		{
			foreach (var account in this)
			{
				if (account != null)
				{
					account.Save();
				}
			}
		}
	}

	public class Keychain
	{
		IKeychain p_interface;
		AccountStore p_accountStore;

		public AccountStore AccountStore
		{
			get
			{
				// The store is fetched once per Keychain instance and cached; DependencyService is
				// queried only on first use.
				if (p_accountStore == null)
				{
					if (p_interface == null)
					{
						p_interface = DependencyService.Get<IKeychain>();
					}
					p_accountStore = p_interface.GetAccountStore();
				}
				return p_accountStore;
			}
		}

		public Keychain()
		{
		}

		public Accounts FindAccountsForService(string serviceId)
		{
			return new Accounts(AccountStore, serviceId);
		}

		public string GetAccountProperty(string serviceId, string username, string key)
		{
			return GetAccountProperty(serviceId, username, key, null);
		}

		public string GetAccountProperty(string serviceId, string username, string key, string defaultValue)
		{
			// Each call reloads the service's accounts from the store, so reads see saved data and
			// no in-memory state survives between calls.
			var accounts = FindAccountsForService(serviceId);
			return accounts.GetAccountProperty(username, key, defaultValue);
		}

		public bool SetAccountProperty(string serviceId, string username, string key, string value)
		{
			var accounts = FindAccountsForService(serviceId);
			return accounts.SetAccountProperty(username, key, value);
		}
	}
}

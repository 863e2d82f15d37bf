/*
 * Converts between login credentials and keychain account records stored under one service id, and
 * loads, clears and saves the whole set. ToAccountInfo and ToLoginCredentials map in opposite
 * directions over six named account properties. LoadCredentials and SaveCredentials apply them to
 * every account found for LoginCredentialsServiceId. SaveCredentials makes the keychain agree with
 * an in-memory collection, pairing stored and wanted credentials by UserId. Keychain failures
 * while loading are swallowed rather than raised.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Telranix.Grades;

namespace ParentConnectionMobile
{
    static public class AccountUtilities
    {
        /// <summary>
        /// Every keychain read and write here is keyed by this exact string, so changing it leaves
        /// previously saved accounts unfound.
        /// </summary>
        public const string LoginCredentialsServiceId = "ParentConnnectionMobile";

        /// <summary>
        /// Returns null for invalid credentials. Otherwise it gets or creates the account for the
        /// credentials' UserId in accounts and overwrites its six properties; nothing is persisted
        /// until the caller calls Save.
        /// </summary>
        static public AccountInfo ToAccountInfo(Accounts accounts, LoginCredentials credentials)
        {
            if (credentials.IsValid()) {
                // Create account info for all valid credentials
                var account = accounts.EnsureAccount(credentials.UserId);
                account.SetPropertyValue("Username", credentials.Username);
                account.SetPropertyValue("Password", credentials.Password);
                account.SetPropertyValue("DistrictKey", credentials.GetDistrictKey());
                account.SetPropertyValue("SchoolId", credentials.SchoolId);
                account.SetPropertyValue("SchoolName", credentials.SchoolName);
                // LoginType holds the district URL key, which ToLoginCredentials passes back to
                // GetUrl to find the same DistrictUrl.
                account.SetPropertyValue("LoginType", credentials.GetDistrictUrlKey());
                return account;
            } else {
                return null;
            }
        }

        /// <summary>
        /// Rebuilds credentials from the properties written by ToAccountInfo, resolving the
        /// district and its URL through parent.Districts.
        /// </summary>
        static public LoginCredentials ToLoginCredentials(LoginCredentialsCollection parent, AccountInfo account )
        {
            // Default credentials from any stored account
            string username = account.GetPropertyValue("Username");
            string password = account.GetPropertyValue("Password");
            string schoolId = account.GetPropertyValue("SchoolId");
            string schoolName = account.GetPropertyValue("SchoolName");
            string districtKey = account.GetPropertyValue("DistrictKey");
            string loginType = account.GetPropertyValue("LoginType");

            // Make sure the credentials object has the district key and district url key set
            var district = parent.Districts.GetDistrict(districtKey);
            DistrictUrl districtUrl = null;
            // If the stored district key is not found, the credentials are built with a null
            // DistrictUrl.
            if (district != null) {
                districtUrl = district.Urls.GetUrl(loginType);
            }

            return new LoginCredentials(parent, districtUrl, username, password, schoolName,  schoolId);
        }

        /// <summary>
        /// Returns a collection, possibly empty. An account that fails to convert or add is
        /// skipped, and a failure reaching the keychain returns whatever was added before it.
        /// </summary>
        static public LoginCredentialsCollection LoadCredentials(Districts districts)
        {
            var credentials = new LoginCredentialsCollection(districts);
            try {
                var kc = new Keychain();
                foreach (var account in kc.FindAccountsForService(LoginCredentialsServiceId)) {
                    try {
                        var cred = ToLoginCredentials(credentials, account);
                        credentials.Add(cred);
                    } catch {
                        // Ignore any exceptions for individual credentials
                    }
                }
            } catch {
                // Ignore any error pulling in credentials
            }
            return credentials;
        }

        /// <summary>
        /// Removes every account stored under the service id; keychain exceptions are not caught
        /// here and reach the caller.
        /// </summary>
        static public void ClearCredentials()
        {
            var keychain = new Keychain();
            var accounts = keychain.FindAccountsForService(LoginCredentialsServiceId);
            accounts.DeleteAll();
        }

        /// <summary>
        /// Example: stored users A and B, and a collection holding an unchanged valid A and a new
        /// valid C. A's index is recorded as handled, B is deleted, and C is created by the second
        /// loop and saved.
        /// </summary>
        static public void SaveCredentials(LoginCredentialsCollection credentialsCollection)
        {
            var keychain = new Keychain();
            var deleteAccounts = new List<AccountInfo>();
            var updateAccounts = new List<AccountInfo>();
            var handledIndexes = new List<int>();
            // Stored accounts are turned into credentials so they can be compared with the wanted
            // ones; changes are only collected here and applied after both loops.
            var accounts = keychain.FindAccountsForService(LoginCredentialsServiceId);
            foreach (var a in accounts) {
                var cred = ToLoginCredentials(credentialsCollection, a);
                var index = credentialsCollection.IndexOf(cred.UserId);
                // A stored account whose user is no longer in the collection is removed.
                if (index<0) {
                    deleteAccounts.Add(a);
                } else {
                    if (credentialsCollection[index].IsValid()) {
                        // A changed entry deletes the old record and queues one rebuilt from the
                        // new credentials.
                        if (!credentialsCollection[index].Matches(cred)) {
                            deleteAccounts.Add(a);
                            var updatedAccount = ToAccountInfo(accounts, credentialsCollection[index]);
                            updateAccounts.Add(updatedAccount);
                        } else {
                            // Only an unchanged valid entry is marked handled, which stops the
                            // second loop from writing it again.
                            handledIndexes.Add(index);
                        }
                    } else {
                        // An invalid entry removes its stored account and is not re-saved, because
                        // the second loop saves only valid credentials.
                        deleteAccounts.Add(a);
                    }
                }
            }

            // Second pass creates accounts for valid entries that had no unchanged stored match.
            for (int i = 0; i < credentialsCollection.Count; i++) {
                if (handledIndexes.IndexOf(i) < 0) {
                    if (credentialsCollection[i].IsValid()) {
                        var newAccount = ToAccountInfo(accounts, credentialsCollection[i]);
                        updateAccounts.Add(newAccount);
                    }
                }
            }

            // The keychain is only changed after the scan of accounts has finished, with all
            // deletions before any save.
            foreach (var x in deleteAccounts) {
                x.Delete();
            }

            foreach (var x in updateAccounts) {
                x.Save();
            }
        }
    }
}

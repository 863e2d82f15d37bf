// Stand-in for the Xamarin.Auth package: accounts with properties, kept per service in memory,
// or in a JSON file when the host names one (new AccountStore(path)). Not the real package.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Xamarin.Auth
{
    public class Account
    {
        public Account(string username) : this(username, new Dictionary<string, string>())
        {
        }

        internal Account(string username, Dictionary<string, string> properties)
        {
            Username = username;
            Properties = properties;
        }

        public string Username { get; }

        public Dictionary<string, string> Properties { get; }
    }

    /// <summary>
    /// Saved accounts by service id, then by username. Each find returns copies, so a change to
    /// an account is kept only once it is saved.
    /// </summary>
    public class AccountStore
    {
        readonly string p_path;
        readonly Dictionary<string, Dictionary<string, Dictionary<string, string>>> p_services;

        public AccountStore() : this(null)
        {
        }

        public AccountStore(string path)
        {
            p_path = path;
            p_services = path != null && File.Exists(path)
                ? JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, Dictionary<string, string>>>>(File.ReadAllText(path))
                : new Dictionary<string, Dictionary<string, Dictionary<string, string>>>();
        }

        public IEnumerable<Account> FindAccountsForService(string serviceId)
        {
            lock (p_services)
            {
                if (!p_services.TryGetValue(serviceId, out var accounts))
                {
                    return new List<Account>();
                }
                return accounts.Select(pair => new Account(pair.Key, new Dictionary<string, string>(pair.Value))).ToList();
            }
        }

        public void Save(Account account, string serviceId)
        {
            lock (p_services)
            {
                if (!p_services.TryGetValue(serviceId, out var accounts))
                {
                    accounts = new Dictionary<string, Dictionary<string, string>>();
                    p_services[serviceId] = accounts;
                }
                accounts[account.Username] = new Dictionary<string, string>(account.Properties);
                Write();
            }
        }

        public void Delete(Account account, string serviceId)
        {
            lock (p_services)
            {
                if (p_services.TryGetValue(serviceId, out var accounts) && accounts.Remove(account.Username))
                {
                    Write();
                }
            }
        }

        void Write()
        {
            if (p_path != null)
            {
                File.WriteAllText(p_path, JsonSerializer.Serialize(p_services));
            }
        }
    }
}

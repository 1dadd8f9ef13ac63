// Stand-in for Xamarin.Auth's Account and AccountStore, written from QuickTask's calls. The store
// keeps accounts as JSON in accounts.json in the app's data folder (LocalApplicationData, which the
// Android stand-in points at the Device's data folder); as on Android, an account is keyed by its
// username and service id, so saving again replaces it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Xamarin.Auth
{
    public class Account
    {
        public Account(string username, IDictionary<string, string> properties)
        {
            Username = username;
            Properties = properties == null ? new Dictionary<string, string>() : new Dictionary<string, string>(properties);
        }

        public virtual string Username { get; set; }
        public virtual Dictionary<string, string> Properties { get; private set; }
    }

    public class AccountStore
    {
        record Entry(string Service, string Username, Dictionary<string, string> Properties);
        static readonly object gate = new();

        AccountStore() { }
        public static AccountStore Create() => new AccountStore();

        static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "accounts.json");

        static List<Entry> Load() =>
            File.Exists(FilePath) ? JsonSerializer.Deserialize<List<Entry>>(File.ReadAllText(FilePath)) ?? new() : new();

        static void Change(Action<List<Entry>> change)
        {
            lock (gate)
            {
                var entries = Load();
                change(entries);
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
                File.WriteAllText(FilePath, JsonSerializer.Serialize(entries, new JsonSerializerOptions { WriteIndented = true }));
            }
        }

        static bool Same(Entry e, Account account, string serviceId) => e.Service == serviceId && e.Username == (account.Username ?? "");

        public IEnumerable<Account> FindAccountsForService(string serviceId)
        {
            lock (gate) return Load().Where(e => e.Service == serviceId).Select(e => new Account(e.Username, e.Properties)).ToList();
        }

        public void Save(Account account, string serviceId) => Change(entries =>
        {
            entries.RemoveAll(e => Same(e, account, serviceId));
            entries.Add(new Entry(serviceId, account.Username ?? "", new Dictionary<string, string>(account.Properties)));
        });

        public void Delete(Account account, string serviceId) => Change(entries => entries.RemoveAll(e => Same(e, account, serviceId)));
    }
}

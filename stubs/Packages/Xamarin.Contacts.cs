// Stand-in for Xamarin.Contacts (the Xamarin.Mobile package): the address book is read from the
// JSON file the host names in AddressBook.ContactsFile, an array of
// {"FirstName", "MiddleName", "LastName", "Phones": [{"Number"}], "Emails": [{"Address"}]};
// no file, no contacts. Not the real package.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace Xamarin.Contacts
{
    public class Phone
    {
        public string Number { get; set; }
    }

    public class Email
    {
        public string Address { get; set; }
    }

    public class Contact
    {
        public string FirstName { get; set; }

        public string MiddleName { get; set; }

        public string LastName { get; set; }

        public List<Phone> Phones { get; set; } = new List<Phone>();

        public List<Email> Emails { get; set; } = new List<Email>();
    }

    public class AddressBook : IEnumerable<Contact>
    {
        public static string ContactsFile { get; set; }

        public Task<bool> RequestPermission()
        {
            return Task.FromResult(true);
        }

        public IEnumerator<Contact> GetEnumerator()
        {
            List<Contact> contacts = ContactsFile != null && File.Exists(ContactsFile)
                ? JsonSerializer.Deserialize<List<Contact>>(File.ReadAllText(ContactsFile))
                : new List<Contact>();
            return contacts.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

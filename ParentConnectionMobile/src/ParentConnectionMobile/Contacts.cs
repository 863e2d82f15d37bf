using System.Collections.Generic;
using System.Linq;
using Xamarin.Contacts;

namespace ParentConnectionMobile
{
    /// <summary>
    /// The device address book, as groups of contacts by the last name's initial.
    /// </summary>
    public class Contacts
    {
        public AddressBook GetAddressBook()
        {
            return new AddressBook();
        }

        /// <summary>
        /// Groups and the contacts in them are in alphabetical order; contacts without a last
        /// name are grouped under "#".
        /// </summary>
        public List<ContactGroup> GetContactGroups(AddressBook addressBook)
        {
            List<ContactGroup> groups = new List<ContactGroup>();
            var initials = addressBook.Select(c => new Contact(c))
                .OrderBy(c => c.LastName).ThenBy(c => c.FirstAndMiddleName)
                .GroupBy(c => string.IsNullOrEmpty(c.LastName) ? "#" : c.LastName.Substring(0, 1).ToUpper())
                .OrderBy(g => g.Key);
            foreach (var group in initials)
            {
                ContactGroup contactGroup = new ContactGroup { LastInitial = group.Key };
                contactGroup.AddRange(group);
                groups.Add(contactGroup);
            }
            return groups;
        }
    }

    public class ContactGroup : List<Contact>
    {
        public string LastInitial { get; set; }
    }

    public class Contact
    {
        public Contact(Xamarin.Contacts.Contact baseContact)
        {
            BaseContact = baseContact;
        }

        public Xamarin.Contacts.Contact BaseContact { get; }

        public string FirstName { get { return BaseContact.FirstName; } }

        public string LastName { get { return BaseContact.LastName; } }

        /// <summary>
        /// Ends with a space when not empty, as the list shows it right before the last name.
        /// </summary>
        public string FirstAndMiddleName
        {
            get
            {
                string names = string.Join(" ", new[] { BaseContact.FirstName, BaseContact.MiddleName }.Where(n => !string.IsNullOrWhiteSpace(n)));
                return names.Length > 0 ? names + " " : "";
            }
        }
    }
}

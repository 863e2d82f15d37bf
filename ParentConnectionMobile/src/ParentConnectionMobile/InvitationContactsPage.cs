/*
 * Shows the device address book as a list grouped by last initial and lets the user invite a
 * chosen contact by text message or email. The constructor asks for address-book permission, then
 * builds the list on the UI thread. Selecting a contact collects its phone numbers and valid email
 * addresses, limited to what the shared Messaging instance can send. A single address is used at
 * once, several are offered in an action sheet, and ApplyAction sends to whichever one is picked.
 */
using System.Net.Mail;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Contacts;
using Xamarin.Forms;
using Telranix.Grades;

namespace ParentConnectionMobile
{
    public class InvitationContactsPage : ContentPage
    {
        /// <summary>
        /// Shared by the selection handler, which checks what can be sent, and ApplyAction, which
        /// checks again before sending.
        /// </summary>
        Messaging p_messaging;
        public InvitationContactsPage()
        {
            Title = "Invite Contacts";
            // The loading view stays until the permission request completes and the continuation
            // replaces Content.
            Content = new LoadingView();
            p_messaging = new Messaging();
            Contacts contactsInterface = new Contacts();
            AddressBook addressBook = contactsInterface.GetAddressBook();
            // The continuation runs on the synchronization context captured here, so the
            // constructor must run on the UI thread; the continuation then sets Content and builds
            // views directly.
            addressBook.RequestPermission().ContinueWith(t =>
            {
                if (!t.Result)
                {
                    // Permission was denied, so the page is left blank.
                    Content = new ContentView();
                }
                else
                {
                    List<ContactGroup> contactGroups = contactsInterface.GetContactGroups(addressBook);
                    ListView listView = new ListView(CachingStrategy.DefaultCachingStrategy);
                    listView.ItemsSource = contactGroups;
                    listView.IsGroupingEnabled = true;
                    // Groups are titled by each group's LastInitial, which also supplies the short
                    // names for the group index.
                    listView.GroupDisplayBinding = new Binding("LastInitial");
                    listView.GroupShortNameBinding = new Binding("LastInitial");
                    listView.ItemTemplate = new DataTemplate(() =>
                    {
                        StackLayout stackLayout = new StackLayout();
                        stackLayout.Padding = new Thickness(5, 5);
                        stackLayout.Spacing = 0;
                        stackLayout.VerticalOptions = LayoutOptions.Center;
                        stackLayout.Orientation = StackOrientation.Horizontal;

                        Label firstNameLabel = new Label();
                        firstNameLabel.SetBinding(Label.TextProperty, "FirstAndMiddleName");
                        FontStyle fontStyle = new FontStyle(NamedSize.Medium);
                        fontStyle.SetFont(firstNameLabel);
                        firstNameLabel.VerticalOptions = LayoutOptions.Center;
                        stackLayout.Children.Add(firstNameLabel);

                        Label lastNameLabel = new Label();
                        lastNameLabel.SetBinding(Label.TextProperty, "LastName");
                        fontStyle = new FontStyle(NamedSize.Medium, Xamarin.Forms.FontAttributes.Bold);
                        fontStyle.SetFont(lastNameLabel);
                        lastNameLabel.VerticalOptions = LayoutOptions.Center;
                        stackLayout.Children.Add(lastNameLabel);

                        return new ViewCell
                        {
                            View = stackLayout
                        };
                    });
                    listView.ItemSelected += (sender, args) =>
                    {
                        if (args.SelectedItem != null && args.SelectedItem is Contact)
                        {
                            Contact contact = (Contact)args.SelectedItem;
                            // theActions and isEmail are parallel lists: entry i is an address and
                            // whether it is an email. For a contact with two phones and one valid
                            // email, on a device that can do both, they become [phone1, phone2,
                            // email1] and [false, false, true].
                            List<string> theActions = new List<string>();
                            List<bool> isEmail = new List<bool>();
                            string firstName = contact.FirstName;
                            if (p_messaging.CanSendText())
                            {
                                // Phone numbers are offered only when texts can be sent, and they
                                // are not checked.
                                foreach (Xamarin.Contacts.Phone p in contact.BaseContact.Phones)
                                {
                                    theActions.Add(p.Number);
                                    isEmail.Add(false);
                                }
                            }
                            if (p_messaging.CanSendEmail())
                            {
                                foreach (Xamarin.Contacts.Email e in contact.BaseContact.Emails)
                                {
                                    // Emails that MailAddress cannot parse are dropped, so they
                                    // never reach the action sheet.
                                    if (ValidEmailAddress(e.Address))
                                    {
                                        theActions.Add(e.Address);
                                        isEmail.Add(true);
                                    }
                                }
                            }
                            // Clearing the selection lets the same contact be tapped again; the
                            // ItemSelected call that follows with a null item fails the type check
                            // above.
                            listView.SelectedItem = null;
                            // With no address nothing happens, with one it is used without asking,
                            // and with more the user picks from an action sheet.
                            if (theActions.Count > 0)
                            {
                                if (theActions.Count == 1)
                                {
                                    ApplyAction(firstName, theActions[0], isEmail[0]);
                                }
                                else
                                {
                                    ShowActionSheet(firstName,theActions.ToArray(), isEmail.ToArray());
                                }
                            }
                        }
                    };

                    Content = listView;
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }
        /// <summary>
        /// Returns true only when the MailAddress constructor accepts the string; any exception it
        /// throws, including for null or empty input, gives false.
        /// </summary>
        public bool ValidEmailAddress(string email)
        {
            //  this will return false if email is not valid,    otherwise it will return true
            bool valid = false;
            try
            {
                MailAddress address = new MailAddress(email);
                valid = true;
            }
            catch
            {

            }
            return valid;
        }
        /// <summary>
        /// buttons and isEmail must be the parallel arrays built in the selection handler, because
        /// the chosen index is used in both.
        /// </summary>
        void ShowActionSheet(string firstName, string[] buttons, bool[] isEmail)
        {
            string sheetTitle = "How would you like to invite " + firstName +  " to the parent portal for Westbrook County Schools?";
            string cancelButton = "Cancel";
            string deleteButton = null;

            ActionSheet actionSheet = new ActionSheet();
            actionSheet.DisplayActionSheet
            (
                this,
                sheetTitle,
                cancelButton,
                deleteButton,
                buttons,
                new ActionSheetSelection((button, index) =>
                {
                    // Only a non-negative index refers to one of the address buttons; any other
                    // index, such as the one for cancel, sends nothing.
                    if (index > -1)
                    {
                        ApplyAction(firstName, buttons[index], isEmail[index]);
                    }
                })
            );
        }
        /// <summary>
        /// Capability is checked again before sending; blank addresses are skipped, and any
        /// exception from the messaging calls is discarded without telling the user.
        /// </summary>
        void ApplyAction(string firstName, string action, bool isEmail)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(action))
                {
                    if (isEmail)
                    {
                        if (p_messaging.CanSendEmail())
                        {
                            // An email gets both a subject and a body; a text gets only the body,
                            // which is personalized with firstName.
                            p_messaging.SendEmail(this,
                                                new string[] { action },
                                                InvitationMessages.GetMessageSubject(),
                                                InvitationMessages.GetMessageBody(firstName),
                                                false);
                        }
                    }
                    else
                    {
                        if (p_messaging.CanSendText())
                        {
                            p_messaging.SendText(this,
                                                new string[] { action },
                                                InvitationMessages.GetMessageBody(firstName));
                        }
                    }
                }
            }
            catch
            {
            }
        }
    }
}

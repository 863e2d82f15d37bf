/*
 * Carries the outcome of a login attempt: an enabled flag, messages, the schools offered, a
 * product name, a username label, a retry flag and the raw error text. The constructor copies
 * messages and schools into new lists, so later changes to the caller's sequences do not show
 * through. Values are exposed read-only. Schools is a read-only list wrapper, and School is an id
 * and name pair.
 */
using System;
using System.Collections.Generic;
using HtmlAgilityPack;
// fix for XLinq2 {w}
using XElement = System.Xml.Linq.XElement;
using XAttribute = System.Xml.Linq.XAttribute;
using Strings = Galmeza.WebParsing.StringUtilities;

namespace Telranix.Grades
{
    using Models;
    using Galmeza.WebParsing;

    public class LoginStatus
    {
        private bool p_enabled;
        private List<string> p_messages;
        private Schools p_schools;
        private string p_productName;
        private string p_usernameTitle;
        private bool p_allowRetry;
        private string p_rawErrorMessage;

        public bool Enabled
        {
            get { return p_enabled; }
        }

        // error messages
        public IReadOnlyList<String> Messages
        {
            // Exposes the internal list through the read-only interface rather than a copy.
            get { return p_messages; }
        }

        public Schools Schools
        {
            get { return p_schools; }
        }

        public String ProductName
        {
            get
            {
                return p_productName;
            }
        }

        public String UsernameTitle
        {
            get
            {
                return p_usernameTitle;
            }
        }

        public bool AllowRetry
        {
            get
            {
                return p_allowRetry;
            }
        }

        public string RawErrorMessage
        {
            get
            {
                return p_rawErrorMessage;
            }
        }

        public LoginStatus(
            bool enabled,
            IEnumerable<String> messages,
            IEnumerable<School> schools,
            string productName,
            string usernameTitle,
            bool allowRetry,
            string rawErrorMessage)
        {
            this.p_enabled = enabled;
            // Copying through the List constructors means a null messages or schools argument
            // throws ArgumentNullException.
            this.p_messages = new List<String>(messages);
            this.p_schools = new Schools(schools);
            p_productName = productName;
            p_usernameTitle = usernameTitle;
            p_allowRetry = allowRetry;
            p_rawErrorMessage = rawErrorMessage;
        }
    } // end class

    public class Schools : IReadOnlyList<School>
    {
        private List<School> p_items;

        /// <summary>
        /// Empty set, for statuses that list no schools.
        /// </summary>
        public Schools()
        {
            p_items = new List<School>();
        }

        public Schools(IEnumerable<School> schools)
        {
            // copy the items
            p_items = new List<School>(schools);
        }

        public IEnumerator<School> GetEnumerator()
        {
            return p_items.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return p_items.GetEnumerator();
        }

        public School this[int index]
        {
            get { return p_items[index]; }
        }

        public Int32 Count
        {
            get { return p_items.Count; }
        }
    } // end class

    public class School
    {
        private String p_schoolId;
        private String p_name;

        public String SchoolId
        {
            get { return p_schoolId; }
        }

        public String Name
        {
            get { return p_name; }
        }

        /// <summary>
        /// Stores both values as given, with no validation.
        /// </summary>
        public School(string schoolId, string name)
        {
            p_schoolId = schoolId;
            p_name = name;
        }
    } // end class
} // end namespace

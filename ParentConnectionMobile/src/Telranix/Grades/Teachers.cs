using System;
using System.Collections.Generic;
using System.Linq;
using HtmlAgilityPack;

namespace Telranix.Grades
{
    using Models;
    using Galmeza.WebParsing;

    public class Teachers : List<Teacher>
    {    
        public Teachers()
            : base()
        {
        }

        public void AddUnique(Teachers teachers)
        {
            foreach (Teacher t in teachers)
            {
                AddUnique(t);
            }
        }

        /// <summary>
        /// Teachers with an empty or whitespace-only name are dropped, and so are teachers whose
        /// email and name match an existing one, ignoring case.
        /// </summary>
        public void AddUnique(Teacher teacher)
        {
            if (
                !String.IsNullOrWhiteSpace(teacher.FullName.OriginalString)
                && !this.Contains(teacher)
                )
            {
                this.Add(teacher);
            }
        }

        public Boolean Contains(Teacher teacher)
        {
            return IndexOf(teacher) > -1;
        }

        public int IndexOf(Teacher teacher)
        {
            for (int i = 0; i < this.Count; i++)
            {
                if (teacher.Matches(this[i]))
                {
                    return i;
                }
            }
            return -1;
        }

        // if the counts match we have to test if the items are equal
        public bool Matches(Teachers teachers)
        {
            if (teachers.Count == this.Count)
            {
                foreach (Teacher t in teachers)
                {
                    if (!Contains(t))
                    {
                        return false;
                    }
                }
                // all the items are in the collection
                return true;
            }
            return false;
        }

        public String AllNames
        {
            get
            {
                int teacherCount = this.Count;
                switch (teacherCount)
                {
                    case 0:
                        return "";
                    case 1:
                        // Names are joined with ", ", and "Last, First" names also contain commas,
                        // so two teachers read like "Smith, Ann, Lee, Bo".
                        return (this[0].FullName.OriginalString); // default ToString for FullName
                }

                // non-optimal approach - probably rare enough for us not to worry too much
                List<string> names = new List<string>();
                foreach (Teacher t in this)
                {
                    names.Add(t.FullName.OriginalString); // default ToString for FullName
                }
                return String.Join(", ", names.ToArray());
            }
        }
    }

    // class that either builds a teacher.fullname from an anchor tag or a plain string
    // with anchor tags we should also get the email address
    public class Teacher
    {
        public FullName FullName;
        public String EmailAddress
        {
            get
            {
                return p_emailAddress;
            }
            set
            {
                if (String.IsNullOrEmpty(value))
                {
                    p_emailAddress = "";
                }
                else
                {
                    p_emailAddress = value.Trim();
                }
            }
        }
        private String p_emailAddress = "";

        public Teacher(String fullName, String emailAddress)
        {
            this.FullName = new FullName(fullName);
            this.EmailAddress = emailAddress;
        }

        public Teacher(FullName fullName, String emailAddress)
        {
            this.FullName = fullName;
            this.EmailAddress = emailAddress;
        }

        public Teacher(HtmlAgilityPack.HtmlNode link)
        {
            // Link text is whitespace-normalised before parsing, so line breaks inside the anchor
            // do not split the name.
            String rawInnerText = link.DecodedInnerText();
            String name = rawInnerText.FixWhiteSpace();

            this.FullName = new FullName(name);
            this.EmailAddress = MailtoUtility.GetMailtoAddress(link);
        }

        /// <summary>
        /// Equal only when emails match ignoring case (null and "" are both stored as ""), and
        /// names match ignoring case or are both null. Two teachers without email still differ by
        /// name.
        /// </summary>
        public bool Matches(Teacher teacher)
        {
            // match the two addresses
            if (String.Equals(teacher.EmailAddress,this.EmailAddress,StringComparison.OrdinalIgnoreCase))
            {
                // if we have the possibility of a null name, check both for null names
                if (teacher.FullName != null)
                {
                    if (this.FullName != null && String.Equals(teacher.FullName.OriginalString, this.FullName.OriginalString, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
                else if (this.FullName == null)
                {
                    // both names were null
                    return true;
                }
            }
            return false;
        }
    } // end class
} // end namespace

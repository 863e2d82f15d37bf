/*
 * Splits a person's name into first, middle and last parts after normalising its capitalisation.
 * The constructor keeps the exact input as RawValue, runs NameCase, stores that result as
 * OriginalString (which ToString returns), and then parses either the "Last, First Middle" comma
 * form or the space-separated "First Middle Last" form. NameCase re-capitalises only text that
 * Strings.IsSingleCase accepts, building words one at a time and flushing each through AddToken.
 * AddToken applies the Mac/Mc inner capital unless IsReservedMacName excludes the word.
 */
using System;
using Strings = Galmeza.WebParsing.StringUtilities;
using System.Linq;
using System.Text;

namespace Telranix.Grades
{
    using Models;
    // class for dealing with fullnames containing first, middle, and last names
    public class FullName
    {
        #region Fields
        private string p_firstName;
        private string p_middleName;
        private string p_lastName;
        private string p_rawValue;
        // original string passed in from the raw teacher name in the database 
        private string p_originalString;
        #endregion Fields

        #region Properties
        // get the first name part from the database teacher name
        public String FirstName { get { return p_firstName; } }
        // get the middle name from the database teacher name
        public String MiddleName { get { return p_middleName; } }
        // get the last name from the database teacher name
        public String LastName { get { return p_lastName; } }

        // rawvalue is the fullname string passed in before any modifications
        public String RawValue { get { return p_rawValue; } }
        #endregion Properties

        // original .ToString() method
        public String OriginalString { get { return p_originalString; } }

        // constructor that breaks down the fullName string into first, middle and last names
        public FullName(String fullName)
        {
            p_rawValue = fullName;
            // From here on the code works on the normalised text, so OriginalString and ToString
            // hold the normalised form, not the caller's input. A null input becomes "" here,
            // which leaves all three parts empty.
            fullName = this.NameCase(fullName);
            // save off the original input just in case we have problems with parsing
            p_originalString = fullName;

            // set first, middle, and last names to empty
            p_firstName = "";
            p_middleName = "";
            p_lastName = "";

            // make sure we have something to work with
            if (!String.IsNullOrEmpty(fullName))
            {
                // Only the first comma counts. For example, "AAA, BBB C" normalises to "Aaa, Bbb
                // C", giving last "Aaa", first "Bbb" and middle "C".
                int lastNameComma = fullName.IndexOf(",");
                if (lastNameComma > -1)
                {
                    // remove the commas and get the first and middle names
                    p_lastName = fullName.Substring(0, lastNameComma).Trim();
                    String nameRemainder = fullName.Substring(lastNameComma+1).Trim();
                    // Only the first space splits, so everything after it, including further
                    // spaces, becomes the middle name.
                    int firstMiddleNameSpace = nameRemainder.IndexOf(" ");
                    if (firstMiddleNameSpace > -1)
                    {
                        p_firstName = nameRemainder.Substring(0, firstMiddleNameSpace).Trim();
                        p_middleName = nameRemainder.Substring(firstMiddleNameSpace + 1).Trim();
                    }
                    else
                    {
                        p_firstName = nameRemainder;
                    }
                }
                else
                {
                    // The split keeps at most three parts, so "Bbb C Aaa Ddd" gives last name "Aaa
                    // Ddd". The exactly-two case leaves the middle name empty.
                    String[] nameSplit = fullName.Split(new Char[] { ' ' }, 3);
                    if (nameSplit.Length == 3)
                    {
                        // any format should resolve this way with 3 parts : first M last
                        p_firstName = nameSplit[0];
                        p_middleName = nameSplit[1];
                        p_lastName = nameSplit[2];
                    }
                    else if (nameSplit.Length >= 2)
                    {
                        // sometimes the middle initial is missing, so we lose the spaces
                        p_firstName = nameSplit[0];
                        p_lastName = nameSplit[1];
                    }
                    else
                    {
                        // sometimes last name is missing, just put it all in the first name
                        p_firstName = fullName;
                    }
                }
            }
        }

        #region Name Case
        /// <summary>
        /// Uppercases the one character at index and keeps the rest. The end-of-string branch gives
        /// the same result as the general branch, and a negative index returns s unchanged. For
        /// example, ("Macabc", 3) gives "MacAbc" and ("Mcabc", 2) gives "McAbc".
        /// </summary>
        private String SetCharToUpper(String s, int index)
        {
            if (index > 0)
            {
                int sLength = s.Length;
                if (index == sLength - 1)
                {
                    return (s.Substring(0, sLength - 1) + (s.Substring(sLength - 1)).ToUpper());
                }
                else
                {
                    return (s.Substring(0, index) + s.Substring(index, 1).ToUpper() + s.Substring(index + 1));
                }
            }
            else if (index == 0)
            {
                if (s.Length > 0)
                {
                    return ((s.Substring(0, 1)).ToUpper() + s.Substring(1));
                }
                else
                {
                    return (s.Substring(0, 1).ToUpper());
                }
            }
            return s;
        }

        /// <summary>
        /// In the single-case path, each letter run becomes a word with an upper first letter and
        /// lower remaining letters. Whitespace runs collapse to one space, emitted only before
        /// later text, so leading and trailing blanks vanish. Other characters are copied as they
        /// are and also end a word. Trace: "  AAA   BBB-CCC" becomes "Aaa Bbb-Ccc". Null or empty
        /// input returns "".
        /// </summary>
        private String NameCase(String name)
        {
            if (!String.IsNullOrEmpty(name))
            {
                char[] cc = name.ToCharArray();
                // Mixed-case input keeps its casing and only has its whitespace passed through
                // FixWhiteSpace.
                if (Strings.IsSingleCase(cc))
                {
                    StringBuilder formatted = new StringBuilder();
                    int tokenCount = 0;
                    StringBuilder token = new StringBuilder();
                    bool extraSpaces = false;
                    foreach (char c in cc)
                    {
                        if (Char.IsLetter(c))
                        {
                            if (extraSpaces)
                            {
                                if (formatted.Length > 0)
                                {
                                    formatted.Append(" ");
                                }
                                extraSpaces = false;
                            }
                            if (token.Length == 0)
                            {
                                token.Append(Char.ToUpper(c));
                            }
                            else
                            {
                                token.Append(Char.ToLower(c));
                            }
                        }
                        else
                        {
                            tokenCount = AddToken(formatted, token, c, tokenCount);
                            if (Char.IsWhiteSpace(c))
                            {
                                extraSpaces = true;
                            }
                            else
                            {
                                if (extraSpaces)
                                {
                                    formatted.Append(" ");
                                    extraSpaces = false;
                                }
                                formatted.Append(c);
                            }
                        }
                    }
                    // Flushes the final word. A space is passed, so the comma rule cannot apply to
                    // it.
                    tokenCount = AddToken(formatted, token, ' ', tokenCount);

                    return formatted.ToString();
                }
                else
                {
                    return Galmeza.WebParsing.StringUtilities.FixWhiteSpace(cc);
                }
            }
            return "";
        }

        /// <summary>
        /// Appends the pending word, clears it, and returns the number of words emitted so far. An
        /// empty token leaves the count unchanged. The Mac/Mc inner capital is applied only when
        /// the word ends at a comma, or when it is longer than two letters and is not the first
        /// word. So "MCABC, DEF" gives "McAbc, Def" and "DEF MACABC" gives "Def MacAbc", but
        /// "MACABC DEF" stays "Macabc Def".
        /// </summary>
        private int AddToken(
            StringBuilder sb,
            StringBuilder token,
            char c,
            int tokenCount
            )
        {
            if (token.Length > 0)
            {
                bool requireCapSecondLetter =
                    c == ','
                    || (token.Length > 2 && tokenCount > 0)
                    ;

                String literal = token.ToString();
                if (requireCapSecondLetter)
                {
                  if (literal.StartsWith("Mac") && literal.Length > 3 && !IsReservedMacName(literal))
                    {
                        literal = SetCharToUpper(literal, 3);
                    }
                    else if (literal.StartsWith("Mc") && literal.Length > 2)
                    {
                        literal = SetCharToUpper(literal, 2);
                    }
                }
                sb.Append(literal);
                token.Clear();
                return tokenCount + 1;
            }
            else
            {
                return tokenCount;
            }
        }

        /// <summary>
        /// The match is exact and case-sensitive against words already title-cased by NameCase. A
        /// listed word keeps its lowercase fourth letter, so "MACK" stays "Mack".
        /// </summary>
        private bool IsReservedMacName(String name)
        {
            switch (name)
            {
                case "Mace":
                case "Maceda":
                case "Macey":
                case "Macera":
                case "Macek":
                case "Macy":
                case "Mack":
                case "Machacek":
                case "Machado":
                case "Machinsky":
                case "Macias":
                case "Macomber":
                case "Mackey":
                case "Madedo":
                case "Maclin":
                case "Macouzet":
                case "Macris":
                case "Macat":
                case "Macchia":
                case "Macchio":
                case "Maciel":
                case "Mackay":
                case "Mackie":
                case "Macklin":
                case "Macomb":
                case "Macharro":
                case "Machuca":
                case "Machacado":
                case "Mach":
                case "Macha":
                case "Macik":
                case "Macon":
                case "Macalino":
                case "Macapinlac":
                    return true;
                default:
                    return false;
            }
        }

        #endregion Name Case

        /// <summary>
        /// Returns the normalised name, and "" for null or empty input.
        /// </summary>
        public override string ToString()
        {
            return p_originalString;
        }
    } // end class FullName
} // end namespace

/*
 * Parses the an+b expression used by the nth pseudo-classes into a step and an offset, then lists
 * the 1-based positions it selects. The constructor strips whitespace, lowercases the text,
 * recognises odd and even, collapses runs of signs and splits the text at the n. Eval later
 * expands that pair for a given sibling count. PseudoClass builds one lazily and binary-searches
 * the sorted list that Eval returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Galmeza.Selectors
{
    public class NthEquation
    {
        /// <summary>
        /// In step*n+offset, step is a and offset is b. Both stay -1 for a null or blank
        /// expression, so every result is below 1 and Eval returns an empty list.
        /// </summary>
        private int step, offset;

        public NthEquation(string s)
        {
            step = -1;
            offset = -1;

            if (!string.IsNullOrEmpty(s))
            {
                //Remove white space
                s = RemoveWhitespace(s);

                if (!string.IsNullOrEmpty(s))
                {
                    //Make the string lower case
                    s = s.ToLower();

                    if (s == "odd")
                    {
                        step = 2;
                        offset = 1;
                    }
                    else if (s == "even")
                    {
                        step = 2;
                        offset = 0;
                    }
                    else
                    {
                        //Repair any signs that overlap
                        s = FixOperators(s);

                        //Find the n-character
                        int nStart = s.IndexOf("n", StringComparison.OrdinalIgnoreCase);

                        // Text before the n is the step and text after it is the offset; for
                        // example, "-2n+3" gives "-2" and "+3".
                        if (nStart > -1)
                        {
                            string aString = s.Substring(0, nStart);
                            string bString = s.Substring(nStart + 1);

                            if (aString == "" || aString == "+")
                            {
                                step = 1;
                            }
                            else if (aString == "-")
                            {
                                step = -1;
                            }
                            else
                            {
                                // A step that fails to parse, such as "xn", becomes 0 because
                                // TryParse writes 0 on failure, leaving a single fixed position.
                                int.TryParse(aString, out step);
                            }

                            //For b, we just set it to zero if parsing fails
                            int.TryParse(bString, out offset);
                        }
                        else
                        {
                            // A plain number such as "3" selects a single position: step 0 and
                            // offset 3.
                            step = 0;

                            //No n-character was found, so just parse to get the b and we're done
                            int.TryParse(s, out offset);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Evaluates the nth equation and returns all places in the index where it
        /// can equal a number between 1 and the count, inclusively
        /// </summary>
        public List<int> Eval(int count)
        {
            List<int> index = new List<int>();

            // Running n up to count plus |offset| reaches every n that can land in 1..count,
            // including for negative steps. For example, "-n+3" with count 5 yields 3, 2 and 1 for
            // n = 0..2, and "2n+1" yields [1, 3, 5].
            for (int n = 0; n <= count + Math.Abs(offset); n++)
            {
                int result = step * n + offset;

                if (result >= 1 && result <= count)
                {
                    // Inserting at the complement of a negative BinarySearch result keeps the list
                    // ascending and skips repeats. Step 0 produces such a repeat on every pass.
                    int location = index.BinarySearch(result);

                    if (location < 0)
                    {
                        index.Insert(~location, result);
                    }
                }
            }

            return index;
        }

        /// <summary>
        /// Collapses adjacent sign pairs until a full pass changes nothing. Any pair containing a
        /// minus becomes a minus and "++" becomes "+", so "n+-2" becomes "n-2".
        /// </summary>
        private string FixOperators(string s)
        {
            int changes;
            do
            {
                changes = 0;

                while (s.IndexOf("+-") > -1)
                {
                    s = s.Replace("+-", "-");
                    changes++;
                }
                while (s.IndexOf("-+") > -1)
                {
                    s = s.Replace("-+", "-");
                    changes++;
                }
                while (s.IndexOf("--") > -1)
                {
                    s = s.Replace("--", "-");
                    changes++;
                }
                while (s.IndexOf("++") > -1)
                {
                    s = s.Replace("++", "+");
                    changes++;
                }

            } while (changes > 0);

            return s;
        }

        /// <summary>
        /// Drops every character for which char.IsWhiteSpace is true, so "2n + 1" parses as "2n+1".
        /// </summary>
        private string RemoveWhitespace(string s)
        {
            StringBuilder sb = new StringBuilder();

            foreach (char c in s.ToCharArray())
            {
                if (!char.IsWhiteSpace(c))
                {
                    sb.Append(c);
                }
            }

            return sb.ToString();
        }
    }
}

/*
 * Supplies three-way comparisons for ints, doubles, dates, chars, comparable objects and strings,
 * the last in a natural order where digit runs compare by numeric value, so "test-2" sorts before
 * "test-10". StrCompLogicalSort exposes the case-sensitive form of that order as an
 * IComparer<string> for sorting collections. StrCompLogical walks both strings in step, sending
 * digit runs through GetNumber and other characters through CharComp, and when every compared part
 * matches, the string that runs out first sorts first.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Telranix.Grades
{
    public class StrCompLogicalSort : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            return CompareUtility.StrCompLogical(x, y);
        }
    }

    public static class CompareUtility
    {
        /// <summary>
        /// Returns exactly -1, 0 or 1, never any other magnitude.
        /// </summary>
        public static int IntComp(int int1, int int2)
        {
            if (int1 < int2)
            {
                return -1;
            }
            else if (int1 == int2)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }

        /// <summary>
        /// NaN fails both the &lt; and == tests, so any call with a NaN argument falls through to
        /// 1, NaN against NaN included.
        /// </summary>
        public static int DoubleComp(double dbl1, double dbl2)
        {
            if (dbl1 < dbl2)
            {
                return -1;
            }
            else if (dbl1 == dbl2)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }

        /// <summary>
        /// Both arguments must implement IComparable; a null or non-comparable argument on either
        /// side throws NotSupportedException before CompareTo runs.
        /// </summary>
        public static int ObjComp(object obj1, object obj2) 
        {
            IComparable obj1Val = obj1 as IComparable;
            IComparable obj2Val = obj2 as IComparable;

            if (obj1Val == null || obj2Val == null)
            {
                throw new NotSupportedException();
            }

            return obj1Val.CompareTo(obj2Val);
        }

        /// <summary>
        /// DateTime comparison looks only at ticks, so two values with the same clock reading but a
        /// different Kind compare equal.
        /// </summary>
        public static int DateComp(DateTime date1, DateTime date2)
        {
            if (date1 < date2)
            {
                return -1;
            }
            else if (date1 == date2)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }

        public static int CharComp(char char1, char char2)
        {
            return CharComp(char1, char2, false);
        }

        /// <summary>
        /// Characters are ordered by UTF-16 code, except that with ignoreCase two differing letters
        /// are compared again by their upper-case forms: 'a' against 'A' becomes 'A' against 'A'
        /// and gives 0, and 'a' (97) against 'B' (66) becomes 'A' against 'B' and gives -1. A
        /// letter against a non-letter keeps the code order.
        /// </summary>
        public static int CharComp(char char1, char char2, bool ignoreCase)
        {
            if (char1 < char2)
            {
                if (ignoreCase && char.IsLetter(char1) && char.IsLetter(char2))
                {
                    return CharComp(char.ToUpper(char1), char.ToUpper(char2), false);
                }
                else
                {
                    return -1;
                }
            }
            else if (char1 == char2)
            {
                return 0;
            }
            else
            {
                if (ignoreCase && char.IsLetter(char1) && char.IsLetter(char2))
                {
                    return CharComp(char.ToUpper(char1), char.ToUpper(char2), false);
                }
                else
                {
                    return 1;
                }
            }
        }
             
        /// <summary>
        /// Collects the run of consecutive char.IsNumber characters starting at index and stops at
        /// the first other one; StrCompLogical calls it only at a numeric position, so the run is
        /// never empty and both indexes advance.
        /// </summary>
        private static string GetNumber(char[] chars, int index)
        {
            StringBuilder sb = new StringBuilder();

            for (int i = index; i < chars.Length; i++)
            {
                if (char.IsNumber(chars[i]))
                {
                    sb.Append(chars[i]);
                }
                else
                {
                    return sb.ToString();
                }
            }

            return sb.ToString();
        }

        public static int StrCompLogical(string s1, string s2)
        {
            return StrCompLogical(s1, s2, false);
        }

        /************************************************************************************
         * StrCompLogical()
         * Compares two strings intelligently, taking into account number values in the strings
         * such as test-1 vs test-10.
         *   
         * If input string1 <  string2, returns a negative value
         * If input string1 == string2, returns   0
         * If input string1 >  string2, returns a positive value
         * 
         * *********************************************************************************/
        public static int StrCompLogical(string s1, string s2, bool ignoreCase)
        {
            //  Both null
            if (s1 == null)
            {
                // A null sorts before every string, empty ones included, and two nulls compare
                // equal.
                if (s2 == null)
                {
                    return 0;
                }
                else
                {
                    //  Left is null
                    return -1;
                }
            }
            else
            {
                //  Right is null
                if (s2 == null)
                {
                    return 1;
                }
            }

            int i1 = 0;
            int i2 = 0;
            int s1Length = s1.Length;
            int s2Length = s2.Length;

            char[] chars1 = s1.ToCharArray();
            char[] chars2 = s2.ToCharArray();
            char c1;
            char c2;
            int intComp;
            string num1;
            string num2;
            int cmp;

            // Each pass consumes either one whole digit run from each string or one character from
            // each, so the two indexes drift apart when the runs differ in length.
            while (i1 < s1Length)
            {
                c1 = chars1[i1];

                if (i2 < s2Length)
                {
                    c2 = chars2[i2];

                    // Digit runs are compared as numbers only when both strings have a digit at
                    // this position; a digit against a letter is compared as characters, so '1'
                    // sorts before 'a'.
                    if (char.IsNumber(c1) && char.IsNumber(c2))
                    {
                        //  Compare numbers
                        num1 = GetNumber(chars1, i1);
                        num2 = GetNumber(chars2, i2);
                        i1 += num1.Length;
                        i2 += num2.Length;

                        // Left-padding the shorter run with zeros makes a character comparison
                        // follow numeric order for runs of any length without parsing into an
                        // integer: "9" against "12" becomes "09" against "12". Equal values such
                        // as "007" and "7" pad to the same text, so leading zeros alone never
                        // decide the order.
                        if (num1.Length != num2.Length)
                        {
                            //  Pad the string so that the two strings are the same size
                            if (num1.Length < num2.Length)
                            {
                                num1 = num1.PadLeft(num2.Length, '0');
                            }
                            else
                            {
                                num2 = num2.PadLeft(num1.Length, '0');
                            }
                        }

                        // The value from string.Compare is returned as it is, so callers can rely
                        // only on its sign.
                        intComp = string.Compare(num1, num2);

                        if (intComp != 0)
                        {
                            return intComp;
                        }
                    }
                    else
                    {
                        //  Compare characters
                        cmp = CompareUtility.CharComp(c1, c2, ignoreCase);

                        if (cmp != 0)
                        {
                            return cmp;
                        }

                        i1++;
                        i2++;
                    }
                }
                else
                {
                    // The right string ran out while the left still has characters, so the longer
                    // one sorts after: "ab" against "a" gives 1.
                    return 1;
                }
            }

            //  Reached end of left string
            if (i2 < s2Length)
            {
                // The left string ran out first while the right has more, so "a" against "ab"
                // gives -1.
                return -1;
            }
            else
            {
                return 0;
            }
        }
    }
}

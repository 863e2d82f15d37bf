/*
 * Holds a month and day without a year and records whether they form a real calendar date, parsing
 * text such as "Sep 14" or "9/14" by splitting it into letter-and-digit tokens. The first token is
 * the month, as a number or as a name looked up by StringToMonth, and the second is the day; later
 * tokens are ignored. Init stores the values and decides Valid.
 */
using System;
using System.Collections.Generic;

namespace Telranix.Grades
{
    public class MonthDay
    {
        private string p_originalString;
        private int p_month;
        private int p_day;
        private bool p_valid;

        public String OriginalString
        {
            get { return p_originalString; }
        }

        public int Month
        {
            get { return p_month; }
        }

        public int Day
        {
            get { return p_day; }
        }

        public bool Valid
        {
            get { return p_valid; }
        }

        /// <summary>
        /// OriginalString is empty here because no text was parsed.
        /// </summary>
        public MonthDay(int month, int day)
        {
            p_originalString = "";
            Init(month, day);
        }

        public MonthDay(string s)
        {
            // Null or empty text skips Init, leaving Month and Day at 0 and Valid false.
            if (!string.IsNullOrEmpty(s))
            {
                p_originalString = s;

                List<string> items = SplitSpecial(s);
                // Fewer than two tokens also skips Init, so Month and Day stay 0 and Valid stays
                // false.
                if (items.Count >= 2)
                {
                    int day = 0;
                    int month = 0;

                    // int.TryParse sets day to 0 on failure, and the && then skips the month
                    // parse: "Sep 14" gives day 14 and month 9 by name, "9/14" gives month 9 from
                    // the second TryParse, and "14 Sep" leaves month 0 and is invalid.
                    if (int.TryParse(items[1], out day) && !int.TryParse(items[0], out month))
                    {
                        //  Month is given as a name
                        month = StringToMonth(items[0]);
                    }

                    Init(month, day);
                }
            }
            else
            {
                p_originalString = "";
            }
        }


        private void Init(int month, int day)
        {
            // Values are stored even when invalid, so Month and Day report what was parsed.
            p_month = month;
            p_day = day;

            //  Month must be between 1 and 12
            if (month >= 1 && month <= 12)
            {
                //  Day must be > 0 and <= max days in the month
                if (day >= 1)
                {
                    // 2016 is a leap year, so February allows 29 days whatever year the date later
                    // lands in.
                    int daysInMonth = DateTime.DaysInMonth(2016, month);
                    if (day <= daysInMonth)
                    {
                        p_valid = true;
                    }
                    else
                    {
                        p_valid = false;
                    }
                }
                else
                {
                    p_valid = false;
                }
            }
            else
            {
                p_valid = false;
            }
        }

        /// <summary>
        /// Case-insensitive lookup of full English month names, their short forms and the other
        /// spellings listed; anything else gives 0, which Init treats as invalid.
        /// </summary>
        private int StringToMonth(string s)
        {
            s = s.ToLower();

            switch (s)
            {
                case "january":
                case "jan":
                case "en":
                    return 1;
                case "february":
                case "feb":
                case "febr":
                    return 2;
                case "march":
                case "mzo":
                case "mar":
                    return 3;
                case "april":
                case "apr":
                case "abr":
                    return 4;
                case "may":
                case "my":
                    return 5;
                case "june":
                case "jun":
                    return 6;
                case "july":
                case "jul":
                    return 7;
                case "august":
                case "aug":
                case "ag":
                    return 8;
                case "september":
                case "sep":
                case "set":
                    return 9;
                case "october":
                case "oct":
                    return 10;
                case "november":
                case "nov":
                    return 11;
                case "december":
                case "dec":
                case "dic":
                    return 12;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Splits on every run of characters that are neither letters nor digits and drops empty
        /// pieces: "Sep. 14," gives "Sep" and "14". A letter next to a digit stays in the same
        /// token, so "Sep14" yields a single item.
        /// </summary>
        private List<string> SplitSpecial(string s)
        {
            List<string> items = new List<string>();
            char[] chars = s.ToCharArray();
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            foreach (char c in chars)
            {
                if (char.IsLetterOrDigit(c))
                {
                    sb.Append(c);
                }
                else
                {
                    if (sb.Length > 0)
                    {
                        items.Add(sb.ToString());
                        sb.Clear();
                    }
                }
            }

            if (sb.Length > 0)
            {
                items.Add(sb.ToString());
                sb.Clear();
            }

            return items;
        }
    }
}

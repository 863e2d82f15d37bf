/*
 * Places month/day values into a school year that spans two calendar years. January through July
 * belong to the spring year, and August through December belong to the fall year. The year pair
 * comes either from explicit values or from a date, which defaults to today.
 */
using System;

namespace Telranix.Grades
{
    using Models;

    public class SchoolYear
    {
        private int p_fallSemesterYear;
        private int p_springSemesterYear;

        public int FallSemesterYear { get { return p_fallSemesterYear; } }

        public int SpringSemesterYear { get { return p_springSemesterYear; } }

        public DateTime GetFullDate(MonthDay monthDay)
        {
            return GetFullDate(monthDay.Month, monthDay.Day);
        }

        /// <summary>
        /// With fall year Y and spring year Y+1, month 3 yields year Y+1 and month 9 yields year Y.
        /// An impossible day, such as 30 in month 2, throws ArgumentOutOfRangeException from
        /// DateTime.
        /// </summary>
        public DateTime GetFullDate(int month, int day)
        {
            if (IsSpringSemester(month))
            {
                return new DateTime(p_springSemesterYear, month, day);
            }
            else
            {
                return new DateTime(p_fallSemesterYear, month, day);
            }
        }

        public SchoolYear()
        {
            Init(DateTime.Today);
        }

        public SchoolYear(DateTime d)
        {
            Init(d);
        }

        public SchoolYear(int fallSemesterYear, int springSemesterYear)
        {
            Init(fallSemesterYear, springSemesterYear);
        }

        /// <summary>
        /// A date in month 3 gives fall = its year - 1 and spring = its year. A date in month 9
        /// gives fall = its year and spring = its year + 1.
        /// </summary>
        private void Init(DateTime d)
        {
            if (IsSpringSemester(d))
            {
                Init(d.Year - 1, d.Year);
            }
            else
            {
                Init(d.Year, d.Year + 1);
            }
        }

        private void Init(int fallSemesterYear, int springSemesterYear)
        {
            p_fallSemesterYear = fallSemesterYear;
            p_springSemesterYear = springSemesterYear;
        }

        public static bool IsSpringSemester(DateTime d)
        {
            return IsSpringSemester(d.Month);
        }

        /// <summary>
        /// Months outside 1 to 12 count as fall, and GetFullDate then fails when DateTime rejects
        /// them.
        /// </summary>
        public static bool IsSpringSemester(int month)
        {
            if (month >= 1 && month <= 7)
            {
                // january jan 1 to july 31
                return true;
            }
            return false;
        }
    } // end class
} // end namespace

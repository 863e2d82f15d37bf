/*
 * Builds a heading of abbreviated weekday, abbreviated month and day number in the current
 * culture, adding " (Today)" when the date falls on the local current day.
 */
using System;

namespace Telranix.Grades
{
    public static class DateUtilities
    {
        public static string GetDateGroup(DateTime d)
        {
            string dateGroup = d.ToString("ddd MMM d");

            DateTime today = DateTime.Today;

            if (today.Day == d.Day && today.Month == d.Month && today.Year == d.Year)
            {
                dateGroup += " (Today)";
            }

            return dateGroup;
        }
    }
}

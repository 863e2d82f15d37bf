/*
 * Identifies one grading column of a student's report, such as a grading period, semester exam or
 * final grade, by its grade type, cycle number and semester number. The same triple feeds the long
 * display name, the short column label and the ordering used to sort cycles. Each cycle keeps the
 * grades recorded in it and a reference to the Cycles list that holds it.
 */
using System;
using System.Collections.Generic;

namespace Telranix.Grades
{
    public class Cycle : IComparer<Cycle>, IComparable<Cycle>
    {
        private Cycles p_cycles;
        private CycleGrades p_grades;
        private CycleGradeTypes p_cycleGradeType;
        private int p_cycleNumber;
        private int p_semesterNumber;
        public Cycles Cycles
        {
            get
            {
                return p_cycles;
            }
        }
        public CycleGrades Grades
        {
            get
            {
                return p_grades;
            }
        }
        public CycleGradeTypes CycleGradeType
        {
            get
            {
                return p_cycleGradeType;
            }
        }
        public int CycleNumber
        {
            get
            {
                return p_cycleNumber;
            }
        }
        public int SemesterNumber
        {
            get
            {
                return p_semesterNumber;
            }
        }
        public string LongName
        {
            get
            {
                return GetCycleLongName(p_cycleGradeType, p_cycleNumber, p_semesterNumber);
            }
        }
        /// <summary>
        /// Builds the display title from the grade type, using only the number that type needs: a
        /// Cycle numbered 2 gives "2nd Grading Period" and a Semester numbered 1 gives "1st
        /// Semester Average". An unknown type gives an empty string.
        /// </summary>
        public static string GetCycleLongName(CycleGradeTypes cycleGradeType,int cycleNumber,int semesterNumber)
        {
            switch (cycleGradeType)
            {
                case CycleGradeTypes.Cycle:
                    return AddOrdinal(cycleNumber) + " Grading Period";
                case CycleGradeTypes.FinalExam:
                    return "Final Exam";
                case CycleGradeTypes.SemesterExam:
                    return AddOrdinal(semesterNumber) + " Semester Exam";
                case CycleGradeTypes.Semester:
                    return AddOrdinal(semesterNumber) + " Semester Average";
                case CycleGradeTypes.Credits:
                    return "Credits";
                case CycleGradeTypes.FinalGrade:
                    return "Final Grade";
                default:
                    return "";
            }
        }
        public string ShortName
        {
            get
            {
                return GetCycleShortName(p_cycleGradeType, p_cycleNumber, p_semesterNumber);
            }
        }
        /// <summary>
        /// English ordinal suffix: 1 gives "1st", 22 gives "22nd", 103 gives "103rd", 111 gives
        /// "111th".
        /// </summary>
        public static string AddOrdinal(int num)
        {
            // Zero and negative numbers come back with no suffix, so 0 gives "0".
            if (num <= 0) return num.ToString();

            // The last two digits are checked first because 11, 12 and 13 take "th" even though
            // their last digit is 1, 2 or 3; 112 gives "112th".
            switch (num % 100)
            {
                case 11:
                case 12:
                case 13:
                    return num + "th";
            }

            switch (num % 10)
            {
                case 1:
                    return num + "st";
                case 2:
                    return num + "nd";
                case 3:
                    return num + "rd";
                default:
                    return num + "th";
            }

        }
        /// <summary>
        /// Compact labels from the same triple: cycle 3 gives "C3", semester exam 2 gives "E2",
        /// while the final exam is plain "E".
        /// </summary>
        public static string GetCycleShortName(CycleGradeTypes cycleGradeType, int cycleNumber, int semesterNumber)
        {
            switch (cycleGradeType)
            {
                case CycleGradeTypes.Cycle:
                    return "C" + cycleNumber;
                case CycleGradeTypes.FinalExam:
                    return "E";
                case CycleGradeTypes.SemesterExam:
                    return "E" + semesterNumber;
                case CycleGradeTypes.Semester:
                    return "S" + semesterNumber;
                case CycleGradeTypes.FinalGrade:
                    return "Final";
                case CycleGradeTypes.Credits:
                    return "Credits";
                default:
                    return "";
            }
        }
        /// <summary>
        /// Cycles.GetCycle builds cycles this way and appends them; a cycle built directly is not
        /// added to any list.
        /// </summary>
        public Cycle(Cycles cycles, CycleGradeTypes cycleGradeType, int cycleNumber, int semesterNumber)
        {
            p_grades = new CycleGrades();
            p_cycles = cycles;
            p_cycleGradeType = cycleGradeType;
            p_cycleNumber = cycleNumber;
            p_semesterNumber = semesterNumber;
        }
        /// <summary>
        /// Sorts by semester number first, then by the numeric value of the grade type, then by
        /// cycle number. So every semester 1 entry precedes every semester 2 entry, and two Cycle
        /// entries in the same semester order by their cycle number.
        /// </summary>
        public int Compare(Cycle x, Cycle y)
        {
            int result = CompareUtility.IntComp(x.SemesterNumber,y.SemesterNumber);
            if (result == 0)
            {
                result = CompareUtility.IntComp((int)x.CycleGradeType, (int)y.CycleGradeType);
                if (result == 0)
                {
                    return CompareUtility.IntComp(x.CycleNumber, y.CycleNumber);
                }
                else
                {
                    return result;
                }
            }
            else
            {
                return result;
            }
        }

        /// <summary>
        /// Delegates to Compare, so a plain Sort() on a list of cycles uses the same three-key
        /// ordering.
        /// </summary>
        public int CompareTo(Cycle other)
        {
            return Compare(this, other);
        }
    }
}

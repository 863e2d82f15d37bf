/*
 * Assembles one student's grades as a grid of courses by cycles. Add takes a parsed course with
 * its grades, finds or creates the Course and each Cycle, and links them through a CycleGrade that
 * sits in both the cycle's and the course's grade lists. When the same course and cycle arrive
 * more than once, MergeGrade fills only fields that are still unset, so the first non-empty value
 * wins.
 */
namespace Telranix.Grades
{
    public class Grades
    {
        private Student p_student;
        private Cycles p_cycles;
        private Courses p_courses;
        public string Note;
        public Student Student
        {
            get
            {
                return p_student;
            }
        }
        public Cycles Cycles
        {
            get
            {
                return p_cycles;
            }
        }
        public Courses Courses
        {
            get
            {
                return p_courses;
            }
        }
        /// <summary>
        /// The new course knows its owning list but is not added to it.
        /// </summary>
        public Course NewCourse()
        {
            return new Course(p_courses);
        }
        public Grades(Student student)
        {
            p_student = student;
            p_courses = new Courses(student);
            p_cycles = new Cycles(student);
        }
        public void Add(TempCourse tempCourse)
        {
            Course course = tempCourse.GetCourse(p_courses);
            foreach (TempCourseGrade tempGrade in tempCourse.Grades)
            {
                Cycle cycle = p_cycles.GetCycle(tempGrade.CycleGradeType, tempGrade.CycleNumber, tempGrade.SemesterNumber);
                // One CycleGrade per course within a cycle; it is created on first sight and added
                // to the cycle.
                CycleGrade courseCycleGrade = cycle.Grades.ItemByCourse(course);
                if (courseCycleGrade == null)
                {
                    courseCycleGrade = new CycleGrade(course, cycle);
                    cycle.Grades.Add(courseCycleGrade);
                }
                MergeGrade(tempGrade, courseCycleGrade);
                // When the course has no grade for this cycle it receives the same CycleGrade
                // object, so the cycle view and the course view share one entry.
                CycleGrade cycleCourseGrade = course.Grades.ItemByCycle(cycle);
                if (cycleCourseGrade == null)
                {
                    course.Grades.Add(courseCycleGrade);
                }
                else
                {
                    MergeGrade(tempGrade, cycleCourseGrade);
                }

            }
        }
        /// <summary>
        /// Copies a value only into a field that is still unset: an empty GradeValue, a null
        /// ExternalId, zero MissingAssignments or an empty Description. An existing grade of "88"
        /// stays when a later "95" arrives, while an empty grade becomes "95".
        /// </summary>
        private void MergeGrade(TempCourseGrade tempGrade, CycleGrade cycleGrade)
        {
            if (string.IsNullOrEmpty(cycleGrade.GradeValue))
            {
                cycleGrade.GradeValue = tempGrade.GradeValue;
            }
            if (cycleGrade.ExternalId == null)
            {
                cycleGrade.ExternalId = tempGrade.ExternalId;
            }
            if (cycleGrade.MissingAssignments == 0)
            {
                cycleGrade.MissingAssignments = tempGrade.MissingAssignments;
            }
            if (string.IsNullOrEmpty(cycleGrade.Description))
            {
                cycleGrade.Description = tempGrade.Description;
            }
        }
    }
}

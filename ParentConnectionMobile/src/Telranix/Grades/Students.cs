/*
 * Holds the students returned for one login, with the district taken from those credentials, and
 * tracks which student is current. Ids are looked up case-insensitively. Each Student keeps a
 * reference back to its list and district. Its SchoolName setter runs the value through
 * District.FixSchoolName and keeps the raw value if that throws, so the district has to be
 * assigned before SchoolName.
 */
using System;
using Galmeza.WebParsing;
using System.Collections.Generic;

namespace Telranix.Grades
{
    using Models;

    public class Students : List<Student>
    {
        /// <summary>
        /// -1 means no current student. Only the CurrentStudentId setter changes it.
        /// </summary>
        private int p_currentStudentIndex = -1;
        private District p_district;
        private LoginCredentials p_credentials;
        private string p_currentStudentId;

        public District District
        {
            get
            {
                return p_district;
            }
        }

        public LoginCredentials Credentials
        {
            get
            {
                return p_credentials;
            }
        }

        public Students(LoginCredentials credentials)
        {
            p_district = credentials.District;
            p_credentials = credentials;
        }

        public string CurrentStudentId
        {
            get
            {
                // Falls back to the first student's id and caches it. With an empty list this
                // stays null and is retried on the next read. The getter never sets the index, so
                // CurrentStudent returns a student only after CurrentStudentId has been assigned.
                if (p_currentStudentId == null)
                {
                    p_currentStudentId = DefaultStudentId();
                }
                return p_currentStudentId;
            }
            set
            {
                // The lookup ignores case. An unknown id stores the first student's id, or null if
                // the list is empty.
                int index = IndexOf(value);
                p_currentStudentIndex = index;
                if (index > -1)
                {
                    p_currentStudentId = value;
                }
                else
                {
                    p_currentStudentId = DefaultStudentId();
                }
            }
        }

        public Student CurrentStudent
        {
            get
            {
                if (p_currentStudentIndex > -1)
                {
                    return this[p_currentStudentIndex];
                }
                return null;
            }
        }

        private string DefaultStudentId()
        {
            if (this.Count > 0)
            {
                return this[0].StudentId;
            }
            return null;
        }

        /// <summary>
        /// Students are built with this list, so they share its district. Duplicate ids are not
        /// checked.
        /// </summary>
        public Student Add(String name, String studentId, String gradeLevel, String schoolName)
        {
            Student student = new Student(this, name, studentId, gradeLevel, schoolName);
            this.Add(student);
            return student;
        }

        /// <summary>
        /// String-keyed lookup beside the inherited int indexer. It returns the first match, or
        /// null.
        /// </summary>
        public Student this[String studentId]
        {
            get
            {
                int i = IndexOf(studentId);
                if (i > -1)
                {
                    return this[i];
                }
                return null;
            }
        }

        public int IndexOf(String studentId)
        {
            for (int i = 0; i < this.Count; i++)
            {
                // The ignore-case flag makes "s01" match "S01". The comparison uses the current
                // culture.
                if (String.Compare(this[i].StudentId, studentId, true) == 0)
                {
                    return i;
                }
            }
            return -1;
        }

        public Boolean Contains(String studentId)
        {
            return IndexOf(studentId) > -1;
        }
    } // end class Students

    public class Student
    {
        private Students p_students;
        private District p_district;
        private String p_schoolName;

        public Students Students
        {
            get
            {
                return p_students;
            }
        }

        public District District
        {
            get
            {
                return p_district;
            }
        }

        public FullName Name { get; set; }
        
        public String StudentId { get; set; }
        
        public String GradeLevel { get; set; }
        
        public String DistrictName
        {
            get
            {
                return p_district.ShortName;
            }
        }

        public String SchoolName
        {
            get
            {
                return p_schoolName;
            }
            set
            {
                try
                {
                    // Any exception, including one caused by a null district, keeps the value
                    // unmodified.
                    p_schoolName = p_district.FixSchoolName(value);
                }
                catch
                {
                    p_schoolName = value;
                }
            }
        }
        
        public String DistrictId { get; set; }
       
        public String SchoolId { get; set; }

        public bool IsCurrentStudent
        {
            get
            {
                // Compared with == against CurrentStudentId, and that read may fill in the default
                // first student's id.
                return StudentId == p_students.CurrentStudentId;
            }
        }

        public Student(Students students, String name, String studentId, String gradeLevel, String schoolName)
        {
            // The district must be set before SchoolName is assigned below, because the setter
            // calls into it.
            this.p_district = students.District;
            this.p_students = students;
            Name = new FullName(name);
            StudentId = studentId;
            GradeLevel = gradeLevel;
            SchoolName = schoolName;
        }
    } // end class Student
} // end namespace

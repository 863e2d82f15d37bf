/*
 * Declares only delegate signatures. Most of them take the login credentials, the page and the
 * GradeAPIManager first, followed by the data received. The login, login-status and
 * credentials-changed callbacks use other parameter lists.
 */
using System;
using Xamarin.Forms;
using Telranix.Grades;

namespace ParentConnectionMobile
{
	// The callbacks through which GradeAPIManager hands its results back to the pages.

	public delegate void LoginCallback(GradeAPIManager gradeAPI, LoginCredentials credentials, bool loggedIn);

	/// <summary>
	/// Takes any exception, while LoginFailedCallback below takes only the narrower
	/// LoginFailedException.
	/// </summary>
	public delegate void OnErrorCallback(LoginCredentials credentials, Page page, GradeAPIManager gradeAPI, Exception ex);

	public delegate void LoginFailedCallback(LoginCredentials credentials, Page page, GradeAPIManager gradeAPI, LoginFailedException ex);

	/// <summary>
	/// Keyed by district and district URL instead of by credentials and page.
	/// </summary>
	public delegate void LoginStatusCallback(District district, DistrictUrl districtUrl, GradeAPIManager gradeAPI, LoginStatus status);

	public delegate void StudentsReceivedCallback(LoginCredentials credentials, Page page, GradeAPIManager gradeAPI, Students students);

	/// <summary>
	/// The per-student callbacks pass the student after the GradeAPIManager and before the data.
	/// </summary>
	public delegate void GradesReceivedCallback(LoginCredentials credentials, Page page, GradeAPIManager gradeAPI, Student student, Grades grades);

	/// <summary>
	/// Also passes the cycle grade alongside its assignment categories.
	/// </summary>
	public delegate void AssignmentGradesReceivedCallback(LoginCredentials credentials, Page page, GradeAPIManager gradeAPI, Student student, CycleGrade cycleGrade, AssignmentCategories categories);

	public delegate void AttendanceEventsReceivedCallback(LoginCredentials credentials, Page page, GradeAPIManager gradeAPI, Student student, AttendanceEvents events);

	public delegate void AssignmentsReceivedCallback(LoginCredentials credentials, Page page, GradeAPIManager gradeAPI, Student student, Assignments assignments);

	/// <summary>
	/// Carries no data of its own, only the credentials, page and GradeAPIManager.
	/// </summary>
	public delegate void EverythingReceivedCallback(LoginCredentials credentials, Page page, GradeAPIManager gradeAPI);

	/// <summary>
	/// Gets the whole credentials collection, not a single set of credentials.
	/// </summary>
	public delegate void CredentialsChangedDelegate(LoginCredentialsCollection credentialsCollection);
}

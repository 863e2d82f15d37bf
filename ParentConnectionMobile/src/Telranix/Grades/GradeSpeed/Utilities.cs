/*
 * Declares an empty Utilities class that has only a parameterless constructor.
 */
namespace Telranix.Grades.GradeSpeed
{
	public class Utilities
	{
		public Utilities ()
		{
		}
	}
}

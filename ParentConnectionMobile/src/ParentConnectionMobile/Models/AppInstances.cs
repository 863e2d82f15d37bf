using System.Collections.Generic;
using Telranix.Grades.Models;

namespace ParentConnectionMobile.Models
{
	/// <summary>The organizations the app serves, from the district service's GetCachedAppInstances.</summary>
	public class AppInstances : List<AppInstance>
	{
	}

	/// <summary>One organization: its name and code, where it is, its colours and its start page.</summary>
	public class AppInstance
	{
		public string AppName { get; set; }
		public string Code { get; set; }
		public DistrictCoords Coords { get; set; }
		public string HeaderFooterColor { get; set; }
		public string HeaderTextColor { get; set; }
		public string HighlightColor { get; set; }
		public string StartHref { get; set; }
	}
}

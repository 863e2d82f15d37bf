/*
 * Common district description shared by branded and test district records: display title, district
 * name, key, id, enrollment flag and URL list.
 */
using System.Collections.Generic;

namespace Telranix.Grades.Models {
    public class GradeInfoBase {
        public string Title { get; set; }
        public string DistrictName { get; set; }
        public string DistrictKey { get; set; }
        public string DistrictId { get; set; }
        public bool OpenEnrollment { get; set; }
        public List<GradeInfoUrl> Urls { get; set; }
    }
}

/*
 * Extends the shared district fields with display colors, stored as plain strings, and a test
 * district description, so one record carries both data and styling.
 */
namespace Telranix.Grades.Models {
    public class BrandedGradeInfo : GradeInfoBase {
        public TestDistrictInfo TestDistrict { get; set; }
        public string HighlightColor { get; set; }
        public string StudentHeaderBackgroundColor { get; set; }
        public string StudentHeaderTextColor { get; set; }
        public string LoginMessageTextColor { get; set; }
        public string TextColor { get; set; }
        public string DetailTextColor { get; set; }
        public string EmailLinkTextColor { get; set; }
        public string ValueTextColor { get; set; }
    }
}

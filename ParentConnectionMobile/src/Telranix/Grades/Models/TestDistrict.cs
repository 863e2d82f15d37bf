/*
 * Wraps a test district description and builds the matching District on the first read of
 * District. It then answers account checks from the description's account list.
 */
namespace Telranix.Grades.Models {
    public class TestDistrict {
        private Districts p_districts;
        private TestDistrictInfo p_districtInfo;

        private District p_district;
        public District District {
            get {
                if (p_district == null) {
                    // This runs only once, because the result is cached, so the schools below are
                    // added to the district a single time.
                    p_district = p_districts.GetDistrict(p_districtInfo);
                    if (p_districtInfo.Schools != null) {
                        foreach (TestCampusInfo schoolInfo in p_districtInfo.Schools) {
                            // Each school's AltNames must be non-null, because DistrictSchool
                            // copies it into a new list.
                            p_district.Schools.Add(schoolInfo.Name, schoolInfo.SchoolId, schoolInfo.AltNames);
                        }
                    }
                }
                return p_district;
            }
        }
        public TestAccounts Accounts => p_districtInfo.Accounts;

        public bool ValidAccount(string username, string password) {
            return p_districtInfo.Accounts.ValidAccount(username, password);
        }

        public TestDistrict(Districts districts, TestDistrictInfo districtInfo) {
            p_districts = districts;
            p_districtInfo = districtInfo;
        }
    }
}

/*
 * Models one school district and owns its child collections. The constructor gives the URL list
 * and the school list a back-reference to this district and starts an empty coordinate list.
 * ShortName is derived from Name on first read and then cached. Key matching picks a district, and
 * FixSchoolName maps a typed school name onto the district's known schools.
 */
using System;
using Telranix.Grades.Models;
using HtmlAgilityPack;
using Galmeza.WebParsing;

namespace Telranix.Grades {
    public class District {
        private Districts p_districts;

        private string p_name;
        private string p_shortName;
        private string p_key;

        private string p_id;

        private bool p_openEnrollment;

        private DistrictCoords p_locations;

        private DistrictUrls p_urls;
        private DistrictSchools p_schools;

        public Districts Districts => p_districts;

        public string Name => p_name;
        public string ShortName {
            get {
                // A null field means the short name is not derived yet. A null or empty Name
                // caches "", so later reads skip this branch.
                if (p_shortName == null) {
                    if (!string.IsNullOrEmpty(p_name)) {
                        p_shortName = StringUtilities.ReplaceInBetween(p_name, "(", ")", "");
                        p_shortName = p_shortName.Trim();
                    } else {
                        p_shortName = "";
                    }
                }
                return p_shortName;
            }
        }
        public string Key => p_key;
        public bool MatchesKey(string key) {
            // The comparison is ordinal and case-insensitive, so "ABC" matches "abc". A null key
            // matches only when this district's key is also null.
            return string.Equals(key, p_key, StringComparison.OrdinalIgnoreCase);
        }

        public string FixSchoolName(string name) {
            return Schools.FixName(name);
        }

        public string Id => p_id;

        public bool OpenEnrollment => p_openEnrollment;

        public DistrictCoords Locations => p_locations;

        public DistrictUrls Urls => p_urls;

        public DistrictSchools Schools => p_schools;

        public District(Districts districts, string name, string key, string id, bool openEnrollment) {
            p_districts = districts;
            p_name = name;
            p_key = key;
            p_id = id;
            p_openEnrollment = openEnrollment;
            // Urls and Schools receive this instance, so every entry added to them later reports
            // this district.
            p_urls = new DistrictUrls(this);
            p_locations = new DistrictCoords();
            p_schools = new DistrictSchools(this);
        }
        public void AddLocations(params LatLong[] locations) {
            foreach (LatLong location in locations) {
                Locations.Add(location);
            }
        }

    }
}

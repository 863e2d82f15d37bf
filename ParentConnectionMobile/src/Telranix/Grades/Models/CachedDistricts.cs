/*
 * JSON shape of the cached district list: each entry's name, key, id, enrollment flag, coordinates
 * and URLs, under lowercase property names. LatLong holds a point in degrees and measures the
 * great-circle distance between points with the spherical law of cosines.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telranix.Grades.Models {
    public class CachedDistricts : List<CachedDistrictInfo> {

    }
    public class CachedDistrictInfo {
        [Newtonsoft.Json.JsonProperty("districtname")]
        public string DistrictName { get; set; }

        [Newtonsoft.Json.JsonProperty("districtkey")]
        public string DistrictKey { get; set; }

        [Newtonsoft.Json.JsonProperty("districtid")]
        public string DistrictId { get; set; }

        [Newtonsoft.Json.JsonProperty("openenrollment")]
        public bool OpenEnrollment { get; set; }

        [Newtonsoft.Json.JsonProperty("coords")]
        public DistrictCoords Coordinates { get; set; }

        [Newtonsoft.Json.JsonProperty("urls")]
        public List<CachedDistrictUrl> Urls { get; set; }
    }

    public class LatLong {
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        public LatLong() { }
        public LatLong(double latitude, double longitude) {
            Latitude = latitude;
            Longitude = longitude;
        }
        /// <summary>
        /// Returns the smallest distance from position to any point in positions. The first point
        /// seeds the minimum, and an empty sequence returns 0.
        /// </summary>
        public static double MinimumDistanceTo(LatLong position, IEnumerable<LatLong> positions) {
            bool foundLoc = false;
            double minDist = 0d;
            foreach (LatLong loc in positions) {
                double dist = LatLong.DistanceTo(position, loc);
                if (foundLoc) {
                    if (dist < minDist) {
                        minDist = dist;
                    }
                } else {
                    minDist = dist;
                    foundLoc = true;
                }
            }
            return minDist;
        }
        public static double DistanceTo(LatLong position1, LatLong position2) {
            return DistanceTo(position1.Latitude, position1.Longitude, position2.Latitude, position2.Longitude);
        }
        public static double DistanceTo(double lat1, double lon1, double lat2, double lon2) {
            double theta = lon1 - lon2;
            double dist = Math.Sin((Math.PI * lat1 / 180.0)) * Math.Sin((Math.PI * lat2 / 180.0)) + Math.Cos((Math.PI * lat1 / 180.0)) * Math.Cos((Math.PI * lat2 / 180.0)) * Math.Cos((Math.PI * theta / 180.0));
            // Rounding can push the cosine slightly past ±1, which would make Acos return NaN, so
            // the value is clamped first.
            dist = Math.Max(-1.0, Math.Min(1.0, dist));
            dist = Math.Acos(dist);
            // The angle in degrees times 60 nautical miles per degree times 1.1515 gives statute
            // miles. For example, (0,0) to (0,1) is 1 degree, about 69.09 miles.
            return dist * (180.0 / Math.PI) * 60 * 1.1515;
        }
    }
}

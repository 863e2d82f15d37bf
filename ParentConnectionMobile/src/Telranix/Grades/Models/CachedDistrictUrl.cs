/*
 * JSON shape of one cached district URL, mapped to lowercase property names through Newtonsoft
 * attributes. The API class is kept as a name string. DistrictCoords is a plain list of points.
 */
using System.Collections.Generic;
using Telranix.Grades;

namespace Telranix.Grades.Models {
    public class CachedDistrictUrl {
        [Newtonsoft.Json.JsonProperty("name")]
        public string Name { get; set; }

        [Newtonsoft.Json.JsonProperty("key")]
        public string Key { get; set; }

        [Newtonsoft.Json.JsonProperty("logintype")]
        public LoginTypes LoginType { get; set; }

        [Newtonsoft.Json.JsonProperty("apiclassname")]
        public string APIClassName { get; set; }

        [Newtonsoft.Json.JsonProperty("url")]
        public string Url { get; set; }
    }
    public class DistrictCoords : List<LatLong> {
    }
}

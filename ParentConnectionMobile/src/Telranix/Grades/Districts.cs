/*
 * Keeps the list of school districts and builds it either from a web API's cached district payload
 * or from grade info records. LoadDistrictsAsync clears the list and rebuilds it, turning each
 * url's API class name into a Type through GetGradeAPIType and copying any coordinates into the
 * district's locations. GetDistrict(string) searches the list by key and then falls back to
 * TestDistrict, which lives outside the list. GetNearest looks only at districts whose
 * OpenEnrollment flag matches and picks the one whose closest stored location is nearest to the
 * given position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Galmeza.WebAPIClient;

namespace Telranix.Grades
{
    using Models;

    public class Districts : List<District>
    {
        public Districts()
        {
            Clear();
        }

        // load districts from the web client
        public async Task LoadDistrictsAsync(APIClient apiClient)
        {
            // Clearing first makes a reload replace the contents instead of appending to them. The
            // clear runs before the await, so the list stays empty while the request is pending,
            // and it stays empty if the call throws.
            this.Clear();

            CachedDistricts cachedDistricts = await apiClient.GetObjectAsync<CachedDistricts>("GetCachedDistricts");

            foreach (CachedDistrictInfo cachedDistrict in cachedDistricts)
            {
                District d = new District(this, cachedDistrict.DistrictName, cachedDistrict.DistrictKey, cachedDistrict.DistrictId, cachedDistrict.OpenEnrollment);
                // Urls and Coordinates may each be null in the payload. Such a district is still
                // added, just without urls or locations.
                if (cachedDistrict.Urls != null)
                {
                    foreach (CachedDistrictUrl cachedDistrictUrl in cachedDistrict.Urls)
                    {
                        d.Urls.Add(cachedDistrictUrl.Name, cachedDistrictUrl.Key, cachedDistrictUrl.LoginType, GetGradeAPIType(cachedDistrictUrl.APIClassName), cachedDistrictUrl.Url);
                    }
                }
                if (cachedDistrict.Coordinates != null)
                {
                    foreach (LatLong pos in cachedDistrict.Coordinates)
                    {
                        d.Locations.Add(pos);
                    }
                }
                this.Add(d);
            }
        }

        // convert the client type to the actual gradespeed type
        private Type GetGradeAPIType(String apiClassName)
        {
            // Only these three class names map to a type; any other name, including null, gives a
            // null API type that is still stored on the url entry.
            switch (apiClassName)
            {
                case "GradeSpeed.GradeSpeedAPI":
                    return typeof(GradeSpeed.GradeSpeedAPI);
                case "txConnect.txConnectAPI":
                    return typeof(txConnect.txConnectAPI);
                case "SkywardAPI":
                    return typeof(SkywardAPI);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Builds through GetDistrict(gradeInfo), then appends. There is no duplicate-key check, so
        /// adding the same district twice gives two entries, and IndexOf returns the first.
        /// </summary>
        public District Add(GradeInfoBase gradeInfo)
        {
            District newDistrict = GetDistrict(gradeInfo);
            this.Add(newDistrict);
            return newDistrict;
        }

        /// <summary>
        /// Builds a district bound to this list but does not add it. Unlike LoadDistrictsAsync, it
        /// copies urls only and no coordinates.
        /// </summary>
        public District GetDistrict(GradeInfoBase gradeInfo)
        {
            District newDistrict = new District(this, gradeInfo.DistrictName, gradeInfo.DistrictKey, gradeInfo.DistrictId, gradeInfo.OpenEnrollment);
            if (gradeInfo.Urls != null)
            {
                foreach (var url in gradeInfo.Urls)
                {
                    newDistrict.Urls.Add(url.Name, url.Key, url.LoginType, GetGradeAPIType(url.APIClassName), url.Url);
                }
            }
            return newDistrict;
        }

        /// <summary>
        /// Adds a district with no urls or locations; its urls must be filled in separately.
        /// </summary>
        public District Add(String name, String key, String id, bool openEnrollment)
        {
            District newDistrict = new District(this, name, key, id, openEnrollment);
            this.Add(newDistrict);
            return newDistrict;
        }

        /// <summary>
        /// Matching is delegated to District.MatchesKey. Returns the first matching index, or -1.
        /// </summary>
        public int IndexOf(string districtKey)
        {
            for (int i = 0; i < base.Count; i++)
            {
                if (base[i].MatchesKey(districtKey))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Held outside the list, so IndexOf, GetNearest and enumeration never see it. Only
        /// GetDistrict(string) consults it.
        /// </summary>
        public TestDistrict TestDistrict {set; get; }

        // get the particular district  (and validate the key)
        public District GetDistrict(string districtKey)
        {
            // A null or empty key returns null before any search.
            if (!String.IsNullOrEmpty(districtKey))
            {
                int index = IndexOf(districtKey);
                if (index > -1)
                {
                    return this[index];
                }
                // if we didn't find it in the list, maybe it is our test district
                TestDistrict testDistrict = TestDistrict;
                if (testDistrict != null)
                {
                    if (testDistrict.District.MatchesKey(districtKey))
                    {
                        return testDistrict.District;
                    }
                    return null;
                }
                return null;
            }
            return null;
        }

        // find the closest district by a latitude/longitude coordinate
        public int GetNearest(LatLong position, bool openEnrollment)
        {
            // The found flag makes the first eligible district set the starting distance, so the
            // initial 0 is never used in a comparison. Only a strictly smaller distance replaces
            // the current best, so ties keep the earlier index. For example, eligible distances 5,
            // 3, 3 give the index of the first 3. The result is -1 when no district has the
            // requested OpenEnrollment value.
            int nearestDistrictIndex = -1;
            double nearestDistance = 0;
            bool nearestDistrictFound = false;
            for (int i = 0; i < this.Count; i++)
            {
                District currentDistrict = this[i];
                if (currentDistrict.OpenEnrollment == openEnrollment)
                {
                    double currentDistance = LatLong.MinimumDistanceTo(position, currentDistrict.Locations);
                    if (!nearestDistrictFound)
                    {
                        nearestDistance = currentDistance;
                        nearestDistrictIndex = i;
                        nearestDistrictFound = true;
                    }
                    else
                    {
                        if (currentDistance < nearestDistance)
                        {
                            nearestDistance = currentDistance;
                            nearestDistrictIndex = i;
                        }
                    }
                }
            }
            return nearestDistrictIndex;
        }
    } // end class
} // end namespace

/*
 * Holds one saved login: username, password, district url, the district taken from that url, and
 * an optional school. All values are set once in the constructor and are only read afterwards.
 * UserId builds the composite key that LoginCredentialsCollection uses to replace duplicates, and
 * Matches compares that key plus the password.
 */
using System;
using System.Linq;
using System.Text;

namespace Telranix.Grades
{
    using Models;
    public class LoginCredentials
    {
        // the collection that this object belongs to
        private LoginCredentialsCollection p_parent;
        private string p_username;
        private string p_password;
        private District p_district;
        private DistrictUrl p_districtUrl;
        private string p_schoolId;
        private string p_schoolName;

        public LoginCredentialsCollection Parent
        {
            get
            {
                return p_parent;
            }
        }

        public string Username
        {
            get
            {
                return p_username;
            }
        }

        public string Password
        {
            get
            {
                return p_password;
            }
        }

        public District District
        {
            get
            {
                return p_district;
            }
        }

        public DistrictUrl DistrictUrl
        {
            get
            {
                return p_districtUrl;
            }
        }

        /// <summary>
        /// Returns "" instead of null when there is no district url.
        /// </summary>
        public string BaseUrl
        {
            get
            {
                if (p_districtUrl != null)
                {
                    return p_districtUrl.Url;
                }
                else
                {
                    return "";
                }
            }
        }

        public String SchoolId
        {
            get
            {
                return p_schoolId;
            }
        }

        public String SchoolName
        {
            get
            {
                return p_schoolName;
            }
        }

        /// <summary>
        /// Requires a non-empty username and password, and a district url whose District is
        /// non-null. The school fields are optional. LoginCredentialsCollection.Add quietly drops
        /// credentials that fail this check.
        /// </summary>
        public bool IsValid()
        {
            return (
                !String.IsNullOrEmpty(p_username)
                && !String.IsNullOrEmpty(p_password)
                && p_district != null
                && p_districtUrl != null
                );
        }

        // one way we uniquely identify a set of credentials - by username and homeschool + districturl
        public string UserId
        {
            get
            {
                // Example: district key "d1", url key "u1", username "parent" and school id "12"
                // give "d1|u1|parent|12". Without a school id the last segment and its separator
                // are left out. A missing district or url contributes an empty segment, as in
                // "||parent".
                StringBuilder sb = new StringBuilder();
                sb.Append(GetDistrictKey());
                sb.Append("|");
                sb.Append(GetDistrictUrlKey());
                sb.Append("|");
                sb.Append(p_username);
                if (!String.IsNullOrEmpty(p_schoolId))
                {
                    sb.Append("|");
                    sb.Append(p_schoolId);
                }
                return sb.ToString();
            }
        }

        // helper function to use in dependency/delegate chain, to avoid passing objects multiple levels
        public string GetDistrictKey()
        {
            if (p_district != null)
            {
                return p_district.Key;
            }
            else
            {
                return "";
            }
        }

        // helper function to use in dependency/delegate chain, to avoid passing objects multiple levels
        public string GetDistrictUrlKey()
        {
            if (p_districtUrl != null)
            {
                return p_districtUrl.Key;
            }
            else
            {
                return "";
            }
        }

        public LoginCredentials(
            LoginCredentialsCollection parent,
            DistrictUrl districtUrl,
            string username,
            string password,
            string schoolName,
            string schoolId
            )
        {
            // save parent to track changes in the parent collection
            p_parent = parent;

            // save off individual items
            p_username = username;
            p_password = password;
            // A null districtUrl leaves both the district and the url null, which makes IsValid
            // false. The district is always derived from the url rather than passed in separately.
            if (districtUrl != null)
            {
                p_district = districtUrl.District;
            }
            p_schoolName = schoolName;
            p_schoolId = schoolId;
            p_districtUrl = districtUrl;
        }

        /// <summary>
        /// Requires an equal UserId and an equal password, both compared with ordinal string
        /// equality. The school name is not compared, and a null argument throws when its UserId is
        /// read.
        /// </summary>
        public bool Matches(LoginCredentials credentials)
        {
            return (UserId == credentials.UserId && this.p_password == credentials.Password);
        }
    } // end class
} // end namespace

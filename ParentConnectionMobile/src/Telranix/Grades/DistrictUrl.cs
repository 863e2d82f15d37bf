/*
 * Lists the grade-site endpoints of a district, each tied to a login type and a grade API type.
 * Add creates each entry with the list's district and returns it, and GetUrl finds one by key.
 * Each DistrictUrl lazily builds one GradeAPIInstances for its API type, which then caches API
 * objects per key.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Telranix.Grades {
    public class DistrictUrls : List<DistrictUrl> {
        private District p_district;
        public District District => p_district;

        public DistrictUrl GetUrl(string key) {
            if (!string.IsNullOrEmpty(key)) {
                foreach (DistrictUrl u in this) {
                    // This is an exact, case-sensitive comparison, unlike District.MatchesKey. The
                    // first match wins, and a null or empty key returns null without scanning.
                    if (u.Key == key) {
                        return u;
                    }
                }
            }
            return null;
        }

        public DistrictUrls(District district) {
            p_district = district;
        }
        /// <summary>
        /// Returns the new entry so the caller can keep a reference after it is appended.
        /// </summary>
        public DistrictUrl Add(string name, string key, LoginTypes loginType, Type gradeAPIType, string url) {
            DistrictUrl u = new DistrictUrl(p_district, name, key, loginType, gradeAPIType, url);
            base.Add(u);
            return u;
        }
    }
    public class DistrictUrl {
        private District p_district;
        private string p_name;
        private string p_key;
        private LoginTypes p_loginType;
        private Type p_gradeAPIType;
        private GradeAPIInstances p_instances;
        public Hashtable Managers;
        private string p_url;

        public District District => p_district;
        public string Name => p_name;
        public string Key => p_key;
        public LoginTypes LoginType => p_loginType;
        public Type GradeAPIType => p_gradeAPIType;
        public GradeAPIInstances Instances {
            get {
                // Created on first read and kept, so every caller of Instances shares the same
                // per-key cache for this URL.
                if (p_instances == null) {
                    p_instances = new GradeAPIInstances(p_gradeAPIType);
                }
                return p_instances;
            }
        }
        public string Url => p_url;

        public DistrictUrl(District district, string name, string key, LoginTypes loginType, Type gradeAPIType, string url) {
            p_district = district;
            p_name = name;
            p_key = key;
            p_loginType = loginType;
            p_gradeAPIType = gradeAPIType;
            p_url = url;
        }
    }
}

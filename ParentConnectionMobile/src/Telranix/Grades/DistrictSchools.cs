/*
 * Holds the schools of one district as a read-only list that only grows through Add, and resolves
 * ids and typed names to the stored school name. IndexOf and IndexOfName scan linearly, ignore
 * case and return the first match. NameForId and FixName build on those scans, falling back to a
 * default or to the input. Each DistrictSchool keeps its own copy of its alternate names.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Telranix.Grades {
    public class DistrictSchools : IReadOnlyList<DistrictSchool> {
        private District p_district;
        private List<DistrictSchool> p_items;

        public District District => p_district;

        public DistrictSchools(District district) {
            p_items = new List<DistrictSchool>();
            p_district = district;
        }
        public void Add(string name, string id, IEnumerable<string> altNames) {
            // An entry missing a name or an id is dropped without error, so lookups never see an
            // empty id or name.
            if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(id)) {
                p_items.Add(new DistrictSchool(p_district, name, id, altNames));
            }
        }

        public int IndexOf(string id) {
            for (int i = 0; i < Count; i++) {
                if (this[i].IdMatches(id)) {
                    return i;
                }
            }
            return -1;
        }
        public string NameForId(string id) {
            return NameForId(id, null);
        }
        /// <summary>
        /// Returns defaultName when no id matches; the one-argument overload passes null.
        /// </summary>
        public string NameForId(string id, string defaultName) {
            int index = IndexOf(id);
            if (index > -1) {
                return this[index].Name;
            }
            return defaultName;
        }

        /// <summary>
        /// Maps any known spelling to the stored name. For a school "North High" with alt name
        /// "NH", FixName("nh") gives "North High", while an unknown "East High" comes back
        /// unchanged.
        /// </summary>
        public string FixName(string name) {
            int index = IndexOfName(name);
            if (index > -1) {
                return this[index].Name;
            }
            return name;
        }

        public int IndexOfName(string name) {
            // A null or empty name returns -1 without scanning.
            if (!string.IsNullOrEmpty(name)) {
                for (int i = 0; i < Count; i++) {
                    if (this[i].ContainsAltName(name)) {
                        return i;
                    }
                }
                return -1;
            }
            return -1;
        }

        #region IReadOnlyList<DistrictSchool>
        public IEnumerator<DistrictSchool> GetEnumerator() {
            return p_items.GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator() {
            return p_items.GetEnumerator();
        }

        public DistrictSchool this[int index] => p_items[index];

        public int Count => p_items.Count;
        #endregion
    }
    public class DistrictSchool {
        private District p_district;
        private string p_name;
        private string p_id;
        private List<string> p_altNames;

        public District District => p_district;

        public string Name => p_name;
        public string Id => p_id;
        public IReadOnlyList<string> AltNames => p_altNames;

        public DistrictSchool(District district, string name, string id, IEnumerable<string> altNames) {
            p_district = district;
            p_name = name;
            p_id = id;
            // The sequence is copied, so later changes to the caller's collection don't reach this
            // school. altNames must not be null, because the List constructor rejects null.
            p_altNames = new List<string>(altNames);
        }

        public bool IdMatches(string id) {
            return string.Equals(p_id, id, StringComparison.OrdinalIgnoreCase);
        }
        public bool ContainsAltName(string name) {
            if (!string.IsNullOrEmpty(name)) {
                // The primary name is checked before the alternates, so it matches even when it
                // isn't listed among them.
                if (string.Equals(p_name, name, StringComparison.OrdinalIgnoreCase)) {
                    return true;
                }
                foreach (string altName in p_altNames) {
                    if (string.Equals(name, altName, StringComparison.OrdinalIgnoreCase)) {
                        return true;
                    }
                }
                return false;
            }
            return false;
        }
    }
}

/*
 * Caches one grade API object per normalized key, creating each one on first request from the
 * stored type.
 */
using System;
using System.Collections;

namespace Telranix.Grades {
    public class GradeAPIInstances {
        private Hashtable p_instances;
        private Type p_gradeAPIType;
        public GradeAPIInstances(Type gradeAPIType) {
            p_gradeAPIType = gradeAPIType;
        }

        public Type GradeAPIType => p_gradeAPIType;

        private GradeAPIBase GetInstance() {
            // The type needs a public parameterless constructor and must derive from GradeAPIBase,
            // or the creation or the cast throws.
            return (GradeAPIBase)Activator.CreateInstance(p_gradeAPIType);
        }

        public GradeAPIBase GetInstance(string key) {
            if (p_instances == null) {
                p_instances = new Hashtable();
            }
            if (!string.IsNullOrEmpty(key)) {
                // Keys are lowercased and then trimmed, so " Alice " and "alice" share one
                // instance. Null, empty and all-space keys all map to "".
                key = key.ToLower().Trim();
            } else {
                key = "";
            }
            if (p_instances.ContainsKey(key)) {
                return (GradeAPIBase)p_instances[key];
            }
            {
                GradeAPIBase instance = GetInstance();
                p_instances.Add(key, instance);
                return instance;
            }
        }
    }
}

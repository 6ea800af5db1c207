/*
 * Asset holding an array of source and target string pairs, empty by default.
 */
using System;
using UnityEngine;

namespace MELDENEX {
    public class PackageDefinition : ScriptableObject {

        [Serializable]
        public class Definition {
            public string m_source;
            public string m_target;
        }

        public Definition[] m_toPackage = new Definition[0];
    }
}

// Stand-in for the licence validator, which can't be had here. It cannot verify a licence, so
// HasFeature answers false for every licence; no key, setting or date grants a feature. Only a
// test's own call, the internal grantFeature seen through InternalsVisibleTo, grants one.
using System;
using System.Collections.Generic;

namespace Wacom.Licensing
{
    public class LicenseValidator
    {
        public static readonly LicenseValidator Instance = new LicenseValidator();

        private readonly HashSet<String> m_granted_features = new HashSet<String>();

        // A new licence holds no feature until a test grants one.
        public void SetLicense(String licence)
        {
            m_granted_features.Clear();
        }

        public Boolean HasFeature(String feature)
        {
            return m_granted_features.Contains(feature);
        }

        internal void grantFeature(String feature)
        {
            m_granted_features.Add(feature);
        }
    }
}

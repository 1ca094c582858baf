/*
 * Static helpers that detect ink metadata in an XMP packet, hold the licence string and its
 * validator, and reject documents whose format version is newer than the supported one.
 */
using System;
using System.IO;
using System.Linq;
using XmpCore;
using XmpCore.Options;
using Wacom.Licensing;

namespace BaXter
{
    public static class Utility
    {
        private static LicenseValidator m_license_validator = LicenseValidator.Instance;
        private static String m_licence = "";

        internal static String LicencePayload
        {
            get
            {
                // Returns the second dot-separated segment of the licence; with no dot, as in the
                // default empty string, indexing [1] throws.
                return (m_licence.Split('.')[1]);
            }
        }
        #region XMP Checking

        public static Boolean containsBarberaMetadata(Stream xmp_stream)
        {
            // True when the parsed packet holds a property in the shared namespace.
            return (XmpMetaFactory.Parse(xmp_stream).Properties.Any(property => property.Namespace == Resources.WGSS_NAMESPACE_URI));
        }

        // Used to determine if a Packet is a Barbera Packet
        public static Boolean containsBarberaMetadata(String xmp_string)
        {
            return (XmpMetaFactory.ParseFromString(xmp_string).Properties.Any(property => property.Namespace == Resources.WGSS_NAMESPACE_URI));
        } 
        #endregion

        #region Feature / License Checking
        public static void setLicense(String licence)
        {
            m_licence = licence;
            // The string is kept so that LicencePayload can read it later.
            m_license_validator.SetLicense(m_licence);
        }

        internal static Boolean checkLicense(String feature)
        {
            return (m_license_validator.HasFeature(feature));
        } 

        #endregion

        internal static void checkVersion(UInt32 version)
        {
            // Versions up to the current one pass, so 0 and 2 are accepted while 3 throws.
            if (version > Resources.IDMF_VERSION)
            {
                throw new Exceptions.IncompatibleVersionException("Opened document with IDMF v" + version + ", this IDML only supports up to v" + Resources.IDMF_VERSION);
            }
        }
    }
}

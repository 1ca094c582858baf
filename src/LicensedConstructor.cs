/*
 * Base class whose internal constructor runs a licence check for every derived instance, throwing
 * before any derived constructor body runs.
 */
using System;


namespace BaXter
{
    public class LicensedConstructor
    {
        private readonly string BAXTER_LICENSE_STRING = "BAXTER_ACCESS";
        internal LicensedConstructor()
        {
            if (!Utility.checkLicense(BAXTER_LICENSE_STRING))
            {
                throw new Exception("The provided License does not have rights to use BaXter.");
            }
        }

    }
}

// A stand-in for the host's licence server. It refuses every licence, always.
using System;

namespace SynergyServerScripting.Connectors
{
    public static class LicenseServer
    {
        public static bool IsLicensed(Guid connector_license_id)
        {
            return false;
        }
    }
}

// Stand-in for the maker's licence manager (Torrozo.Semi.Common.Lkm), which can't be had.
// It always refuses: Verify answers false and every other call throws. It holds no key and
// no decoder, and nothing in it lets a licence or trial check pass.
using System;

namespace Torrozo.Semi.Common.Lkm
{
    public class License
    {
        private string signature;
        private string licenseType;

        public string Signature
        {
            get { return signature; }
        }

        public string LicenseType
        {
            get { return licenseType; }
        }
    }

    public class LicenseVerifer
    {
        public string CustomEncrypt(string text, string key)
        {
            throw LicenseManager.NotAvailable();
        }

        public string CustomDecrypt(string text, string key)
        {
            throw LicenseManager.NotAvailable();
        }

        public object[] ValidateTrial(string encryptedCount, string activationCode)
        {
            throw LicenseManager.NotAvailable();
        }

        public bool Verify(string signature, string licenseType)
        {
            return false;
        }
    }

    public class RegistryManager
    {
        public string Read(string subKey, string valueName)
        {
            throw LicenseManager.NotAvailable();
        }

        public void Write(string subKey, string valueName, string value)
        {
            throw LicenseManager.NotAvailable();
        }
    }

    public class LicSerializer
    {
        public License Deserialize(string path)
        {
            throw LicenseManager.NotAvailable();
        }
    }

    internal static class LicenseManager
    {
        internal static Exception NotAvailable()
        {
            return new InvalidOperationException("The licence manager is not available.");
        }
    }
}

// Stand-in of the Atlas licence server. It ALWAYS REFUSES: every licence client is unlicensed, no package
// is installed, adding one throws, no product is counted. No key, setting or date passes it. See README.md.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace CALBEREL.Atlas.License
{
    public delegate void ATDelegateOnChangeSingleLicense(IATLicenseStateClient a_sender, ATLicenseServices.LicenseChangeFlags a_flags, ATGuid a_licenseGuid);

    public interface IATLicenseStateClient
    {
    }

    public class ATLicenseRequest
    {
        public int ProductCode { get; set; }
        public int Edition { get; set; }
        public int Version { get; set; }
        public string UsedBy { get; set; }
        public DateTime ValidTo { get; set; }
    }

    public class ATSingleLicenseClient : IATLicenseStateClient
    {
        public enum enumLicenseState
        {
            LS_UNLICENSED,
            LS_LICENSED
        }

        public enumLicenseState LicenseState
        {
            get { return enumLicenseState.LS_UNLICENSED; }
        }

        public TimeSpan PollCycleInterval { get; set; }

        /// <summary>Raised when the licence state changes; the refusing server never changes it.</summary>
        public event ATDelegateOnChangeSingleLicense OnChange;
    }

    public class ATMultibleLicenseClient
    {
        public IEnumerable<ATSingleLicenseClient> Licenses { get; } = new ATSingleLicenseClient[0];
    }

    public interface IATLicense
    {
        string Description { get; }
    }

    public class ATLicenseProduct
    {
        public string ProductName { get; set; }
        public bool LicenseForUsers { get; set; }
        public int TotalCount { get; set; }
        public int LeasedLicenseCount { get; set; }
    }

    public class ATLicensePackage
    {
        public string LicenseNumber { get; set; }

        public IEnumerable GetAllProductLicenseElements()
        {
            return new IATLicense[0];
        }
    }

    public class ATLicensePackageCbyX
    {
        public bool TryGetCount(int a_productCode, out int a_count)
        {
            a_count = 0;
            return false;
        }

        public bool TryGetName(int a_productCode, out string a_name)
        {
            a_name = null;
            return false;
        }
    }

    public interface IATLicenseConfiguration2
    {
        void AddLicensePackage(string a_fileName, string a_licenseString);
        void RemoveLicensePackage();
        ATLicensePackage GetInstalledLicensePackage();
        ATLicensePackageCbyX GetInstalledLicensePackageCbyX();
        string GetHardwareId();
        IEnumerable GetProductLicensesInfoList();
        Dictionary<int, int> GetValidProductCodeToCount();
    }

    internal class ATLicenseConfiguration : IATLicenseConfiguration2
    {
        public void AddLicensePackage(string a_fileName, string a_licenseString)
        {
            throw new InvalidOperationException("The licence server refuses the licence package '" + a_fileName + "'.");
        }

        public void RemoveLicensePackage()
        {
            // No package is installed: nothing to remove.
        }

        public ATLicensePackage GetInstalledLicensePackage()
        {
            return new ATLicensePackage();
        }

        public ATLicensePackageCbyX GetInstalledLicensePackageCbyX()
        {
            return new ATLicensePackageCbyX();
        }

        public string GetHardwareId()
        {
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "|" + Environment.ProcessorCount + "|" + Environment.OSVersion));
            return Convert.ToHexString(hash, 0, 8);
        }

        public IEnumerable GetProductLicensesInfoList()
        {
            return new ATLicenseProduct[0];
        }

        public Dictionary<int, int> GetValidProductCodeToCount()
        {
            return new Dictionary<int, int>();
        }
    }

    public static class ATLicenseServices
    {
        [Flags]
        public enum LicenseChangeFlags
        {
            None = 0,
            State = 1
        }

        private static readonly ATLicenseConfiguration s_configuration = new ATLicenseConfiguration();

        public static ATSingleLicenseClient CreateSingleLicenseClient(ATLicenseRequest a_request)
        {
            return new ATSingleLicenseClient();
        }

        public static ATMultibleLicenseClient CreateMultipleLicenseClient(ATLicenseRequest a_request)
        {
            return new ATMultibleLicenseClient();
        }

        public static IATLicenseConfiguration2 GetLicenseConfiguration()
        {
            return s_configuration;
        }
    }

    public static class ATVersionDateResolver
    {
        public static DateTime GetCurrentBuildDate()
        {
            return System.IO.File.GetLastWriteTimeUtc(typeof(ATVersionDateResolver).Assembly.Location).Date;
        }
    }
}

// STAND-IN for LicensingManagerCOMWrapper, the wrapper of BelveNex's COM licensing component, which cannot be had.
// It always refuses: there is no licence key, so GetLicenseKeyInfo answers IsKeyValid false; ApplyLicenseKey leaves the
// key as it was (none) and RequestTrialLicenseKey gets no key. Nothing makes a licence valid.
using BelveNex.Constructs.v11.Licensing;

namespace BelveNex.Licensing
{
    /// <summary>
    /// Stand-in for the licensing component: no licence key is ever present
    /// </summary>
    public class LicensingManagerCOMWrapper
    {
        /// <summary>
        /// gives the state of the licence key: always no key (not valid, nothing licensed)
        /// </summary>
        public void GetLicenseKeyInfo(ref LicenseKeyInfo Info)
        {
            Info = new LicenseKeyInfo();
            Info.IsKeyValid = false;
            Info.StatusFlag = LicenseKeyStatusFlag.Invalid_SpecifiedKeyNotExists;
        }

        /// <summary>
        /// would apply a licence key; the component is missing, so the key stays as it was (none) and Info gives that state
        /// </summary>
        public void ApplyLicenseKey(string LicenseKey, ref LicenseKeyInfo Info)
        {
            GetLicenseKeyInfo(ref Info);
        }

        /// <summary>
        /// the notice shown to a user about requesting a trial licence key for a machine
        /// </summary>
        public string GetTrialRequestNotice(string HardwareID)
        {
            return "Trial licence keys cannot be requested: the licensing component is not installed on this server.";
        }

        /// <summary>
        /// would request a trial licence key for a machine; the component is missing, so there is none (empty)
        /// </summary>
        public string RequestTrialLicenseKey(string HardwareID)
        {
            return string.Empty;
        }
    }
}

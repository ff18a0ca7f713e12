// STAND-IN for LicensingManagerCOMWrapper, the wrapper of BelveNex's COM licensing component, which cannot be had.
// It always refuses: there is no licence key, so GetLicenseKeyInfo answers IsKeyValid false. Nothing makes a licence valid.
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
    }
}

namespace BelveNex.Constructs.v11.Licensing
{
    /// <summary>
    /// The state of the licence key.
    /// </summary>
    public enum LicenseKeyStatusFlag
    {
        /// <summary>There is no licence key.</summary>
        Invalid_SpecifiedKeyNotExists = 0,
        /// <summary>The key has expired.</summary>
        Valid_KeyExpired = 1,
        /// <summary>The key no longer matches the hardware.</summary>
        Invalid_HardwareChanged = 2,
        /// <summary>The key's activations are used up.</summary>
        Invalid_KeysExhausted = 3,
        /// <summary>The key has been disabled.</summary>
        Invalid_KeyDisabled = 4,
        /// <summary>The key is for another version.</summary>
        Invalid_UnsupportedVersion = 5
    }

    /// <summary>
    /// What the licence key allows.
    /// </summary>
    public class LicenseKeyInfo
    {
        /// <summary>The licence key (empty when there is none).</summary>
        public string LicenseKey { get; set; }

        /// <summary>The ID of the hardware the key is bound to.</summary>
        public string HardwareID { get; set; }

        /// <summary>Whether there is a valid key.</summary>
        public bool IsKeyValid { get; set; }

        /// <summary>The state of the key.</summary>
        public LicenseKeyStatusFlag StatusFlag { get; set; }

        /// <summary>Whether this server is licensed as the primary Management Server.</summary>
        public bool PrimaryManagementServer { get; set; }

        /// <summary>Whether the API is licensed.</summary>
        public bool ApiEnabled { get; set; }

        /// <summary>Whether users other than Administrator may log in.</summary>
        public bool UsersEnabled { get; set; }

        /// <summary>The number of designer (developer) seats.</summary>
        public int BPA_Dev { get; set; }

        /// <summary>The number of web seats.</summary>
        public int BPA_Web { get; set; }

        /// <summary>Whether deleted constructs can be restored from the recycle bin.</summary>
        public bool RecycleBinEnabled { get; set; }

        /// <summary>Whether revisions of constructs can be restored.</summary>
        public bool VersionControlEnabled { get; set; }
    }
}

using System;
using System.Collections.Generic;

namespace BelveNex.Triggers.Stock.Runtime
{
    /// <summary>
    /// Makes the instance chains of the stock trigger kinds; a chain is only made when the licence ID of its
    /// trigger kind is among the active trigger licence IDs
    /// </summary>
    public class StockRuntimeLibrary : IDisposable
    {
        #region Variables

        private const string SCHEDULE_CHAIN = "AMSCHEDULETRIGGER";
        private const string SCHEDULE_LICENSE_ID = "0B1406BC-1418-4BC6-B14F-A47972D0EB5F";

        private readonly Dictionary<string, string> m_ChainToLicenseId = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> m_ActiveLicenseIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        #endregion

        #region Methods

        /// <summary>
        /// registers the stock chains and clears the active licence IDs
        /// </summary>
        public void Initialize()
        {
            m_ChainToLicenseId.Clear();
            m_ChainToLicenseId.Add(SCHEDULE_CHAIN, SCHEDULE_LICENSE_ID);
            m_ActiveLicenseIds.Clear();
        }

        /// <summary>
        /// sets the licence IDs of the trigger kinds that may run (separated by ',' or ';'; braces are ignored)
        /// </summary>
        public void SetActiveTriggerLicenseIds(string LicenseIds)
        {
            m_ActiveLicenseIds.Clear();
            foreach (string anId in LicenseIds.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
                m_ActiveLicenseIds.Add(anId.Trim().Trim('{', '}'));
        }

        /// <summary>
        /// makes the instance chain of a trigger kind (AMSCHEDULETRIGGER gives a ScheduleInstanceChain)
        /// </summary>
        public object InstantiateChain(string ChainName)
        {
            string aLicenseId;
            if (!m_ChainToLicenseId.TryGetValue(ChainName, out aLicenseId))
                throw new ArgumentException(String.Format("Unknown trigger chain '{0}'.", ChainName), "ChainName");
            if (!m_ActiveLicenseIds.Contains(aLicenseId))
                throw new InvalidOperationException(String.Format("The trigger chain '{0}' is not licensed.", ChainName));
            return new ScheduleInstanceChain();
        }

        /// <summary>
        /// forgets the chains and licence IDs
        /// </summary>
        public void Dispose()
        {
            m_ChainToLicenseId.Clear();
            m_ActiveLicenseIds.Clear();
        }

        #endregion
    }
}

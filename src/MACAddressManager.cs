using System;

namespace USHistoryFlashcards
{
    /// <summary>
    /// Finds the machine's MAC address and raises MacInitialized once MACAddress holds it.
    /// Nothing creates one: App only declares a field and a handler for it.
    /// </summary>
    public class MACAddressManager
    {
        /// <summary>
        /// The MAC address, set before MacInitialized is raised.
        /// </summary>
        public string MACAddress { get; private set; }

        /// <summary>
        /// Raised once MACAddress has been found.
        /// </summary>
        public event EventHandler MacInitialized;
    }
}

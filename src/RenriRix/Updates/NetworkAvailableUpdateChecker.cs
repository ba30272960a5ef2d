using System;
using System.Net.NetworkInformation;

namespace RenriRix.Updates
{
    /// <summary>
    /// Will check for updates when network connection is available.
    /// </summary>
    public sealed class NetworkAvailableUpdateChecker : IUpdateChecker
    {
        /// <summary>
        /// Gets the parent <see cref="IUpdateService"/>.
        /// </summary>
        public IUpdateService Service { get; set; }

        /// <summary>
        /// Describes the update check type.
        /// </summary>
        public string Description => "When network connection is available";

        /// <summary>
        /// Registers the specified service.
        /// </summary>
        /// <param name="service">The service.</param>
        public void Register(IUpdateService service)
        {
            Service = service;

            // NetworkChange events are static, so this subscription keeps the checker referenced
            // until Unregister removes it.
            NetworkChange.NetworkAvailabilityChanged += OnNetworkAvailabilityChanged;
            NetworkChange.NetworkAddressChanged += NetworkChange_NetworkAddressChanged;
        }

        /// <summary>
        /// Handles a network-address change.
        /// </summary>
        /// <param name="sender">The event source.</param>
        /// <param name="e">Event arguments.</param>
        private void NetworkChange_NetworkAddressChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Unregisters this instance to allow clean-up.
        /// </summary>
        public void Unregister()
        {
            // Detaching the same handlers frees this instance from the static events; without it
            // the checker would still fire after its service is cleared.
            NetworkChange.NetworkAvailabilityChanged -= OnNetworkAvailabilityChanged;
            NetworkChange.NetworkAddressChanged -= NetworkChange_NetworkAddressChanged;

            Service = null;
        }

        /// <summary>
        /// Called when network availability changes.
        /// </summary>
        /// <param name="e">The <see cref="NetworkAvailabilityEventArgs"/> instance containing the event data.</param>
        private void OnNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            // Only a change to available triggers a check; losing the connection does nothing.
            if (!e.IsAvailable)
                return;

            // Service is set while registered; Unregister detaches this handler before clearing
            // it.
            Service.CheckForUpdates();
        }
    }
}

using System;
using WeldaTor.Logging;

namespace RenriRix.Updates
{
    /// <summary>
    /// Will check for updates when application starts.
    /// </summary>
    public sealed class OnLaunchUpdateChecker : IUpdateChecker
    {
        /// <summary>
        /// Gets the parent <see cref="IUpdateService"/>.
        /// </summary>
        public IUpdateService Service { get; private set; }

        /// <summary>
        /// Describes the update check type.
        /// </summary>
        public string Description => "When application starts";

        /// <summary>
        /// Registers the specified service.
        /// </summary>
        /// <param name="service">The service.</param>
        public void Register(IUpdateService service)
        {
            Service = service;
            // The check runs synchronously inside Register, so registering is itself the launch
            // trigger; Service must be assigned first.
            OnAppStarted(EventArgs.Empty);
        }

        /// <summary>
        /// Unregisters this instance to allow clean-up.
        /// </summary>
        public void Unregister()
        {
            // No events were attached, so clearing the reference is the whole cleanup.
            Service = null;
        }

        /// <summary>
        /// All instances compare equal, so a set keyed on Equals holds at most one on-launch
        /// checker.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
                return false;

            return true;
        }

        /// <summary>
        /// Matches Equals: every instance of the type gives the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            return GetType().GetHashCode();
        }

        /// <summary>
        /// Checks for updates when the application starts.
        /// </summary>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnAppStarted(EventArgs e)
        {
            Service.CheckForUpdates();
        }
    }
}

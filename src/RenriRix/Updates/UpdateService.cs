using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using WeldaTor.Logging;

namespace RenriRix.Updates
{
    /// <summary>
    /// Checks, downloads and installs updates through its channel, when its checkers ask.
    /// </summary>
    public sealed class UpdateService : IUpdateService
    {
        private readonly List<IUpdateChecker> _updateCheckers = new List<IUpdateChecker>();
        private UpdateServiceStatus _status;

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateService" /> class.
        /// </summary>
        /// <param name="channel">The channel that checks and downloads.</param>
        public UpdateService(IUpdateChannel channel)
        {
            Channel = channel;
        }

        /// <summary>
        /// Gets the current phase; every change raises <see cref="StatusChanged"/>.
        /// </summary>
        public UpdateServiceStatus Status
        {
            get => _status;
            private set
            {
                if (_status == value)
                    return;

                _status = value;
                StatusChanged?.Invoke(value);
            }
        }

        public IUpdateChannel Channel { get; private set; }

        public Update[] AvailableUpdates { get; private set; } = Array.Empty<Update>();

        public bool AutoDownloadUpdates { get; set; }

        public IReadOnlyCollection<IUpdateChecker> UpdateCheckers => _updateCheckers.AsReadOnly();

        public event Action<UpdateServiceStatus>? StatusChanged;

        public event Action<Update[]>? UpdatesAvailable;

        public event Action<Update[]>? DownloadingUpdates;

        public event Action<Update[]>? UpdatesDownloaded;

        public event Action<int>? UpdatesDownloadProgressChanged;

        /// <summary>
        /// Asks the channel for updates; a failing channel is logged and yields none.
        /// </summary>
        public async Task<Update[]> CheckForUpdates()
        {
            Status = UpdateServiceStatus.Checking;

            Update[] updates;
            try
            {
                updates = await Channel.CheckForUpdates();
            }
            catch (Exception ex)
            {
                Logger.Log($"Update check on channel {Channel.Name} failed: {ex.Message}");
                updates = Array.Empty<Update>();
            }

            AvailableUpdates = updates;
            if (updates.Any())
                UpdatesAvailable?.Invoke(updates);

            Status = UpdateServiceStatus.Idle;

            if (AutoDownloadUpdates && updates.Any())
                await DownloadUpdates(updates);

            return updates;
        }

        /// <summary>
        /// Downloads the updates through the channel and returns those that arrived.
        /// </summary>
        public async Task<Update[]> DownloadUpdates(Update[] updates)
        {
            Status = UpdateServiceStatus.Downloading;
            DownloadingUpdates?.Invoke(updates);

            var progress = new Progress<int>(percent => UpdatesDownloadProgressChanged?.Invoke(percent));
            Update[] downloaded = await Channel.DownloadUpdates(updates, progress);

            UpdatesDownloaded?.Invoke(downloaded);
            Status = UpdateServiceStatus.Idle;
            return downloaded;
        }

        /// <summary>
        /// Opens each downloaded update's file through the shell, which runs the installer.
        /// </summary>
        public Task InstallUpdates(Update[] updates)
        {
            Status = UpdateServiceStatus.Installing;

            foreach (Update update in updates.Where(u => u.IsDownloaded))
            {
                try
                {
                    Logger.Log($"Installing {update} from {update.DownloadedFile}");
                    Process.Start(new ProcessStartInfo { FileName = update.DownloadedFile, UseShellExecute = true });
                }
                catch (Exception ex)
                {
                    Logger.Log($"Failed to start {update.DownloadedFile}: {ex.Message}");
                }
            }

            Status = UpdateServiceStatus.Idle;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Gets the available updates for the product that are newer than its installed version.
        /// </summary>
        public Update[] GetAvailableUpdates(Product product)
            => AvailableUpdates
                .Where(u => u.Product == product.Name && u.Version > product.InstalledVersion)
                .ToArray();

        /// <summary>
        /// Adds the checker, unless an equal one is registered, and registers it on this service.
        /// </summary>
        public void RegisterUpdateChecker(IUpdateChecker checker)
        {
            if (_updateCheckers.Contains(checker))
                return;

            _updateCheckers.Add(checker);
            checker.Register(this);
        }

        /// <summary>
        /// Removes the checker and unregisters it.
        /// </summary>
        public void UnregisterUpdateChecker(IUpdateChecker checker)
        {
            if (_updateCheckers.Remove(checker))
                checker.Unregister();
        }

        /// <summary>
        /// Sends later checks and downloads through the given channel.
        /// </summary>
        public void SwitchChannel(IUpdateChannel channel)
        {
            Channel = channel;
        }
    }
}

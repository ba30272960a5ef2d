/*
 * Declares what an update service exposes: its status, its active channel, the updates it has
 * found, its registered checkers, and an event for each stage. Callers check, download and install
 * through the async methods. The timer-driven checker in WeldaTor calls these three in that order
 * and passes each step's result to the next.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System;

namespace RenriRix.Updates;

public interface IUpdateService
{
    UpdateServiceStatus Status { get; }

    IUpdateChannel Channel { get; }

    Update[] AvailableUpdates { get; }

    bool AutoDownloadUpdates { get; set; }

    IReadOnlyCollection<IUpdateChecker> UpdateCheckers { get; }

    event Action<UpdateServiceStatus> StatusChanged;

    event Action<Update[]> UpdatesAvailable;

    event Action<Update[]> DownloadingUpdates;

    event Action<Update[]> UpdatesDownloaded;

    event Action<int> UpdatesDownloadProgressChanged;

    Task<Update[]> CheckForUpdates();

    Task<Update[]> DownloadUpdates(Update[] updates);

    Task InstallUpdates(Update[] updates);

    Update[] GetAvailableUpdates(Product product);

    void RegisterUpdateChecker(IUpdateChecker checker);

    void UnregisterUpdateChecker(IUpdateChecker checker);

    void SwitchChannel(IUpdateChannel channel);
}

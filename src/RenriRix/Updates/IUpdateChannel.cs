/*
 * Declares a named update source that checks for updates and downloads them with integer progress.
 */
using System;
using System.Threading.Tasks;

namespace RenriRix.Updates;

public interface IUpdateChannel
{
    string Name { get; }

    Task<Update[]> CheckForUpdates();

    Task<Update[]> DownloadUpdates(Update[] updates, IProgress<int> progress);
}

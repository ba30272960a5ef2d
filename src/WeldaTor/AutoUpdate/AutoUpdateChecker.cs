/*
 * Runs an unattended update cycle on a timer once it is registered with an update service. Each
 * tick first probes a portal over HTTP. Only when the portal answers with a success status does it
 * ask the service to check for updates, then download what was found, then install what was
 * downloaded. Unregister stops the timer before it drops the service.
 */
using RenriRix.Updates;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using WeldaTor.Logging;

namespace WeldaTor.AutoUpdate;

public sealed class AutoUpdateChecker : IUpdateChecker
{
    /// <summary>
    /// Created by Register and disposed by Unregister or by the next Register.
    /// </summary>
    Timer _timer;

    public string Description => "Periodic Check of Software update baeed on Timer";

    public IUpdateService? Service { get; set; }

    public void Register(IUpdateService service)
    {
        Service = service;

        StartPeriodicUpdateCheck();

    }

    public void Unregister()
    {
        // The timer stops first, so no later tick starts without a Service.
        _timer?.Dispose();
        Service = null;
    }

    async Task<bool> IsInternetAvailableAsync()
    {
        try
        {
            using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
            // The portal address comes from the WELDATOR_PORTAL_URL environment variable, or a
            // built-in default when that is unset. Reading only the headers keeps the probe short,
            // and any exception, including the five-second timeout, counts as offline.
            var response = await client.GetAsync(Environment.GetEnvironmentVariable("WELDATOR_PORTAL_URL") ?? "https://portal.vendor.example", HttpCompletionOption.ResponseHeadersRead);
            return response.IsSuccessStatusCode;
        }
        catch
        {
            return false;
        }
    }

    void StartPeriodicUpdateCheck()
    {
        // A timer from an earlier Register is stopped, so only one keeps ticking.
        _timer?.Dispose();
        // The first tick comes after five minutes, then one every thirty minutes.
        _timer = new Timer(async _ =>
        {
            // The callback is async void: an exception left here would end the process.
            try
            {
                await UpdateApp();
            }
            catch (Exception ex)
            {
                Logger.Log($"Periodic update check failed: {ex.Message}");
            }
        }, null, TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(30));

    }

    async Task UpdateApp()
    {
        if (await IsInternetAvailableAsync())
        {
            Update[] updates = await Service!.CheckForUpdates();

            if (updates is not null && updates.Any())
            {
                Update[]? downloadedUpates = await Service!.DownloadUpdates(updates);

                if (downloadedUpates is not null && downloadedUpates.Any())
                {
                    await Service!.InstallUpdates(downloadedUpates!);
                }
            }
        }
    }
}

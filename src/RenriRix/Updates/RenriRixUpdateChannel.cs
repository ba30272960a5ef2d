/*
 * Queries a JSON update endpoint, turns its answer into at most one Update, and downloads and
 * verifies update files. CheckForUpdates fetches and parses the metadata, then attaches the parsed
 * response to the Update as ApiResponse. DownloadUpdates later reads that same ApiResponse to
 * learn the expected file size, checksum and hash algorithm. Each download goes to a random temp
 * file, is retried only on transient network errors, and is deleted whenever validation fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Newtonsoft.Json;
using WeldaTor.AutoUpdate;
using WeldaTor.Logging;

namespace RenriRix.Updates
{
    /// <summary>
    /// Update channel backed by the RenriRix update API.
    /// </summary>
    public sealed class RenriRixUpdateChannel : IUpdateChannel
    {
        private const string SERVER_URL = "https://downloads.example/api/installer-update.php";

        /// <summary>
        /// Initializes a new instance of the <see cref="RenriRixUpdateChannel" /> class.
        /// </summary>
        public RenriRixUpdateChannel(string name)
        {
            Name = name;
            // When the environment variable is set, its value replaces the built-in endpoint, so
            // the channel can point at another server without rebuilding.
            Address = new Uri(Environment.GetEnvironmentVariable("WELDATOR_UPDATE_URL") ?? SERVER_URL);
        }

        /// <summary>
        /// Gets the friendly name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the address used to check for updates.
        /// </summary>
        public Uri Address { get; private set; }

        /// <summary>
        /// Check for updates and return them.
        /// </summary>
        public async Task<Update[]> CheckForUpdates()
        {
            var updates = new List<Update>();

            using (var client = new HttpClient())
            {
                // A network or HTTP failure here is not caught, so it propagates to the caller of
                // CheckForUpdates.
                var response = await client.GetStringAsync(Address);

                // deserialize
                var updateInfo = JsonConvert.DeserializeObject<UndateMetaData>(response);

                // check version
                var currentVersion = Assembly.GetExecutingAssembly().GetName().Version;
                // Strips any "v" before parsing, so "V2.1.0" becomes "2.1.0". If parsing fails,
                // version stays null, and the comparison below is then false, so nothing is
                // offered.
                Version.TryParse(updateInfo.Data.Version.ToLower().Replace("v", string.Empty), out Version version);

                var updateType = UpdateType.Major;
                var updateAddress = new Uri(updateInfo.Data.DownloadUrl);

                // The filename matters downstream only for its extension. A download path such as
                // "/files/setup-2.1.msi" gives "setup-2.1.msi", and any other path keeps the
                // ".exe" default.
                var filename = "WeldaTor.exe";
                if (updateAddress.LocalPath.EndsWith("msi"))
                {
                    filename = updateAddress.Segments.LastOrDefault();
                }

                var newUpdate = new Update(
                    "WeldaTor",
                    version,
                    updateAddress,
                    filename,
                    updateType);

                // DownloadUpdates depends on this metadata for size and checksum validation.
                newUpdate.ApiResponse = updateInfo;

                // The server's version is compared with this assembly's version, and an equal or
                // older version yields an empty array.
                if (version > currentVersion)
                    updates.Add(newUpdate);
            }

            return updates.ToArray();
        }

        /// <summary>
        /// Download the updates.
        /// </summary>
        /// <param name="updates">Updates.</param>
        /// <param name="progress">Report progress.</param>
        public Task<Update[]> DownloadUpdates(Update[] updates, IProgress<int> progress)
        {
            // A single WebClient serves every update in turn, and each download is awaited before
            // the next one starts. When progress is supplied, the handler is attached once, so its
            // percentage restarts from zero for each file.
            return Task.Run(async () =>
            {
                using (var client = new WebClient())
                {
                    if (progress != null)
                    {
                        client.DownloadProgressChanged += (s, e) =>
                        {
                            progress.Report(e.ProgressPercentage);
                            Logger.Log($"Downloading updates [{e.ProgressPercentage}]%");
                        };
                    }

                    foreach (var update in updates)
                    {
                        var localFile = await DownloadUpdate(client, update);
                        if (localFile != null)
                        {
                            update.SetDownloaded(localFile);
                        }
                    }
                }

                // Updates that failed to download or to validate are left in the input array with
                // IsDownloaded false and are left out of the result.
                return updates.Where(c => c.IsDownloaded).ToArray();
            });
        }

        /// <summary>
        /// Returns the validated local path, or null after a validation failure, a non-transient
        /// error, or exhausting maxRetries. With the default of 3, transient failures wait 1000 ms
        /// and then 2000 ms, and no wait follows the last attempt.
        /// </summary>
        private async Task<string> DownloadUpdate(
            WebClient client,
            Update update,
            int maxRetries = 3)
        {
            // predetermined local filename.
            var localFile = GetLocalFile(update);

            // Clears any file already at the chosen path, so a download always starts from empty.
            if (File.Exists(localFile))
            {
                File.Delete(localFile);
            }

            int delayMs = 1000; // initial delay before first retry
            for (int attempt = 1; attempt <= maxRetries; attempt++)
            {
                try
                {
                    Logger.Log($"Download attempt {attempt} of {maxRetries}: {update.Address}");
                    await client.DownloadFileTaskAsync(update.Address, localFile);
                    Logger.Log($"Download succeeded on attempt {attempt}.");

                    // Validate the downloaded file
                    bool isValidDownload = await ValidateDownloadedUpdate(localFile, update);
                    // A file that fails validation is not retried, because the same server content
                    // would fail again.
                    if (!isValidDownload)
                    {
                        File.Delete(localFile);
                        Logger.Log("Downloaded file failed validation and was deleted.");
                        return null;
                    }

                    return localFile;
                }
                catch (WebException ex) when (IsTransientError(ex))
                {
                    Logger.Log($"Transient error on attempt {attempt}: {ex.Message}");

                    // Clean up partial file before retrying so the next attempt starts fresh
                    if (File.Exists(localFile)) File.Delete(localFile);

                    if (attempt < maxRetries)
                    {
                        Logger.Log($"Retrying in {delayMs}ms...");
                        await Task.Delay(delayMs);
                        delayMs *= 2; // exponential backoff
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log("Non-retryable error: " + ex.Message);
                    break; // exit retry loop – not transient
                }
            }

            if (File.Exists(localFile)) File.Delete(localFile);
            Logger.Log("Download failed after all attempts.");
            return null;
        }

        /// <summary>
        /// Classifies a failure as worth retrying. Connection-level statuses always count. Protocol
        /// errors count only for the listed HTTP codes: for example, 503 is retried and 404 is not.
        /// </summary>
        private bool IsTransientError(WebException ex)
        {
            switch (ex.Status)
            {
                case WebExceptionStatus.NameResolutionFailure:
                case WebExceptionStatus.ConnectFailure:
                case WebExceptionStatus.ReceiveFailure:
                case WebExceptionStatus.SendFailure:
                case WebExceptionStatus.ConnectionClosed:
                case WebExceptionStatus.KeepAliveFailure:
                case WebExceptionStatus.Timeout:
                case WebExceptionStatus.ProxyNameResolutionFailure:
                    return true;

                case WebExceptionStatus.ProtocolError:
                    if (ex.Response is HttpWebResponse errorResponse)
                    {
                        switch (errorResponse.StatusCode)
                        {
                            case HttpStatusCode.RequestTimeout:
                            case HttpStatusCode.TooManyRequests:
                            case HttpStatusCode.InternalServerError:
                            case HttpStatusCode.BadGateway:
                            case HttpStatusCode.ServiceUnavailable:
                            case HttpStatusCode.GatewayTimeout:
                                return true;
                        }
                    }
                    return false;
            }

            return false;
        }

        /// <summary>
        /// Builds a random name in the temp folder and keeps only the update's extension. An update
        /// named "setup.msi" becomes something like "abc123.xyz.msi" with the final extension
        /// replaced by ".msi".
        /// </summary>
        private string GetLocalFile(Update update)
            => Path.ChangeExtension(
                Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()),
                Path.GetExtension(update.Filename));

        /// <summary>
        /// Size is checked before checksum, so a size mismatch avoids hashing the file.
        /// </summary>
        private async Task<bool> ValidateDownloadedUpdate(string localFile, Update update)
        {
            if (string.IsNullOrEmpty(localFile) || !File.Exists(localFile))
            {
                Logger.Log("Validation failed: file does not exist.");
                return false;
            }

            // --- File size validation ---
            if (!ValidateFileSize(localFile, update)) return false;

            // --- Checksum validation ---
            if (!await ValidateChecksum(localFile, update.ApiResponse.Data.HashCode, update.ApiResponse.Data.HashAlgorithm)) return false;

            Logger.Log("Validation passed: file size and checksum are correct.");
            return true;
        }

        private bool ValidateFileSize(string localFile, Update update)
        {
            // A missing response, missing data or missing size all collapse to 0, which skips the
            // check instead of failing it.
            int? expectedSize = update.ApiResponse?.Data?.Filesize ?? 0;
            if (expectedSize <= 0)
            {
                Logger.Log("File size validation skipped: no expected size provided.");
                return true;
            }

            long actualSize = new FileInfo(localFile).Length;
            if (actualSize != expectedSize)
            {
                Logger.Log($"File size mismatch: expected {expectedSize} bytes, got {actualSize} bytes.");
                return false;
            }

            Logger.Log($"File size validated: {actualSize} bytes.");
            return true;
        }

        /// <summary>
        /// An empty expected checksum passes. Otherwise, the computed hex string must equal it,
        /// with letter case ignored.
        /// </summary>
        private async Task<bool> ValidateChecksum(string localFile, string expectedChecksum, string algorithm)
        {
            if (string.IsNullOrEmpty(expectedChecksum))
            {
                Logger.Log("Checksum validation skipped: no expected checksum provided.");
                return true; // skip if no checksum provided
            }

            string actualChecksum = await ComputeChecksum(localFile, algorithm);

            if (!string.Equals(actualChecksum, expectedChecksum, StringComparison.OrdinalIgnoreCase))
            {
                Logger.Log($"Checksum mismatch ({algorithm}):");
                Logger.Log($"  Expected : {expectedChecksum}");
                Logger.Log($"  Actual   : {actualChecksum}");
                return false;
            }

            Logger.Log($"Checksum validated ({algorithm}): {actualChecksum}");
            return true;
        }

        private Task<string> ComputeChecksum(string filePath, string algorithm)
        {
            using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read, 81920, true))
            {
                HashAlgorithm hasher;
                // The algorithm name is matched without regard to case. A null or unrecognized
                // name falls back to SHA256, so the expected checksum must then be a SHA256 value.
                switch ((algorithm ?? string.Empty).ToUpper())
                {
                    case "SHA256": hasher = SHA256.Create(); break;
                    case "SHA384": hasher = SHA384.Create(); break;
                    case "SHA512": hasher = SHA512.Create(); break;
                    default: hasher = SHA256.Create(); break; // fallback to SHA256
                }

                var hash = hasher.ComputeHash(stream);
                hasher.Dispose();
                // Produces uppercase hex with no separators, so the four bytes 0A-1B-2C-3D become
                // "0A1B2C3D".
                return Task.FromResult(BitConverter.ToString(hash).Replace("-", string.Empty));
            }
        }
    }
}

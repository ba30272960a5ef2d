/*
 * Maps the JSON reply that describes an update release into a success flag, a message and a data
 * object, using Newtonsoft property names. Data carries the version strings, the download
 * location, the file's size, hash and hash algorithm, and the release date and notes.
 */
using System;
using Newtonsoft.Json;

namespace WeldaTor.AutoUpdate;
public class UndateMetaData
{
    [JsonProperty("success")]
    public bool Success { get; set; }

    [JsonProperty("message")]
    public string Message { get; set; }

    [JsonProperty("data")]
    public Data Data { get; set; }
}
public class Data
{
    [JsonProperty("version")]
    public string Version { get; set; }

    [JsonProperty("auto_version")]
    public string AutoVersion { get; set; }

    [JsonProperty("custom_version")]
    public string CustomVersion { get; set; }

    [JsonProperty("download_url")]
    public string DownloadUrl { get; set; }

    /// <summary>
    /// Holds the file_hash value, and hash_algorithm names the algorithm used to compute it.
    /// </summary>
    [JsonProperty("file_hash")]
    public string HashCode { get; set; }

    /// <summary>
    /// file_size is read into an int, so the value must fit that range.
    /// </summary>
    [JsonProperty("file_size")]
    public int Filesize { get; set; }

    [JsonProperty("file_exists")]
    public bool FileExists { get; set; }

    [JsonProperty("hash_algorithm")]
    public string HashAlgorithm { get; set; }

    [JsonProperty("release_date")]
    public string ReleaseDate { get; set; }

    [JsonProperty("release_notes")]
    public string ReleaseNotes { get; set; }
}

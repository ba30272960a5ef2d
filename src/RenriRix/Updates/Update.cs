using System;
using System.Runtime.Serialization;
using WeldaTor.AutoUpdate;

namespace RenriRix.Updates
{
    /// <summary>
    /// Metadata about an update
    /// </summary>
    [Serializable]
    public class Update : ISerializable
    {
        /// <summary>
        /// Not callable from outside; instances come from the public constructor or from
        /// deserialization.
        /// </summary>
        private Update()
        {
        }

        /// <summary>
        /// Reads back exactly the keys written by GetObjectData; renaming a property changes its
        /// key and breaks reading data serialized before.
        /// </summary>
        protected Update(
            SerializationInfo info,
            StreamingContext context)
        {
            if (info == null)
                throw new ArgumentNullException(nameof(info));

            Product = info.GetString(nameof(Product));
            Version = new Version(info.GetString(nameof(Version)));
            Address = (Uri)info.GetValue(nameof(Address), typeof(Uri));
            Filename = info.GetString(nameof(Filename));
            DownloadedFile = info.GetString(nameof(DownloadedFile));
            UpdateType = (UpdateType)info.GetValue(nameof(UpdateType), typeof(UpdateType));

            // IsDownloaded is not serialized; it is rebuilt from whether a file path was stored.
            IsDownloaded = !string.IsNullOrEmpty(DownloadedFile);
        }

        /// <summary>
        /// Create a new Update instance.
        /// </summary>
        public Update(
            string product,
            Version version,
            Uri address,
            string filename,
            UpdateType updateType)
        {
            Product = product;
            Version = version;
            Address = address;
            Filename = filename;
            UpdateType = updateType;
        }

        /// <summary>
        /// If True, update has been downloaded.
        /// <see cref="DownloadedFile"/> is empty if False.
        /// </summary>
        public bool IsDownloaded { get; private set; }

        /// <summary>
        /// Represents downloaded update file.
        /// </summary>
        public string DownloadedFile { get; private set; }

        /// <summary>
        /// Gets the product name.
        /// </summary>
        public string Product { get; private set; }

        /// <summary>
        /// Gets the update version.
        /// </summary>
        public Version Version { get; private set; }

        /// <summary>
        /// Gets the address to download the update.
        /// </summary>
        public Uri Address { get; private set; }

        /// <summary>
        /// Gets the suggested filename for the update.
        /// </summary>
        public string Filename { get; private set; }

        /// <summary>
        /// Identifies the update as Major, Minor or Revision
        /// (semver-style).
        /// </summary>
        public UpdateType UpdateType { get; private set; }

        /// <summary>
        /// Gets or sets the api response.
        /// </summary>
        public UndateMetaData ApiResponse { get; set; }

        /// <summary>
        /// Equality is by download address only, so updates to different versions at the same
        /// address compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Address?.Equals((obj as Update)?.Address) == true;
        }

        public override int GetHashCode()
        {
            // The hash follows Address to stay consistent with Equals.
            return Address.GetHashCode();
        }

        [System.Security.Permissions.SecurityPermission(
            System.Security.Permissions.SecurityAction.Demand,
            SerializationFormatter = true)]
        public void GetObjectData(
            SerializationInfo info,
            StreamingContext context)
        {
            // ApiResponse is not written, so it is null after deserialization.
            info.AddValue(nameof(Product), Product);
            info.AddValue(nameof(Version), Version.ToString());
            info.AddValue(nameof(Address), Address, typeof(Uri));
            info.AddValue(nameof(Filename), Filename);
            info.AddValue(nameof(DownloadedFile), DownloadedFile);
            info.AddValue(nameof(UpdateType), UpdateType, typeof(UpdateType));
        }

        /// <summary>
        /// Marks the update as downloaded without checking that the file exists.
        /// </summary>
        public void SetDownloaded(string localFile)
        {
            IsDownloaded = true;
            DownloadedFile = localFile;
        }

        public override string ToString()
            => $"{UpdateType} update for {Product} to v{Version}";
    }
}

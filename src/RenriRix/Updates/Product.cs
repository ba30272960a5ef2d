using System;

namespace RenriRix.Updates
{
    /// <summary>
    /// Represents a Client Application
    /// </summary>
    public class Product
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Product" /> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="version">The version.</param>
        public Product(string name, Version version)
        {
            // Values are stored as given; a null name or version is not rejected.
            Name = name;
            InstalledVersion = version;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Product" /> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="version">The version.</param>
        /// <param name="requiresRestart">If set to <c>true</c> product requires restart.</param>
        public Product(string name, Version version, bool requiresRestart)
            : this(name, version)
        {
            // The chained constructor sets Name and InstalledVersion first; the two-argument form
            // leaves RequiresRestart false.
            RequiresRestart = requiresRestart;
        }

        /// <summary>
        /// Gets the product name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the version.
        /// </summary>
        public Version InstalledVersion { get; private set; }

        /// <summary>
        /// True if update requires restart.
        /// </summary>
        public bool RequiresRestart { get; private set; }
    }
}

namespace torsaFen.ModuleManager
{
    /// <summary>
    ///     Represents a whole module package for module to be installed:
    /// </summary>
    public class ModulePackage
    {
        /// <summary>
        /// This element contains the package title.
        /// </summary>
        public string PackageTitle { get; set; }

        /// <summary>
        /// This element contains the package description.
        /// </summary>
        public string PackageDescription { get; set; }

        /// <summary>
        /// This element contains the package contents.
        /// </summary>
        public string PackageContents { get; set; }

        /// <summary>
        /// This element contains the package metadata.
        /// </summary>
        public string Metadata { get; set; }
    }
}

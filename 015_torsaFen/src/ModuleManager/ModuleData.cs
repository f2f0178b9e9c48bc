namespace torsaFen.ModuleManager
{
    using System;

    /// <summary>
    /// Represents the information of a module.
    /// </summary>
    public class ModuleData
    {
        /// <summary>
        /// This element contains the module's title.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// This element contains the name of the product of which the file is a part.
        /// </summary>
        public string ProductName { get; set; }

        /// <summary>
        /// This element contains the description of the module.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// This element contains the name of the company that produced the file.
        /// </summary>
        public string Company { get; set; }

        /// <summary>
        /// This element contains the module's unique identifier.
        /// </summary>
        public Guid Guid { get; set; }

        /// <summary>
        /// This element contains the application's version number.
        /// </summary>
        public string AssemblyVersion { get; set; }

        /// <summary>
        /// This element contains the application's version number set at build time.
        /// </summary>
        public string AssemblyFileVersion { get; set; }

        /// <summary>
        /// URI of the module file.
        /// </summary>
        public string FilePathUri { get; set; }
    }
}

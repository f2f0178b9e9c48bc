using System;


namespace torsaFen.SeldaTra
{

    /// <summary>
    /// A published software version: its id, upload date, version and download address.
    /// </summary>
    public class SoftwareVersion
    {
        /// <summary>
        /// Identifies the record.
        /// </summary>
        public int Id { get; set; }
        public DateTime UploadDate { get; set; }
        public string Version { get; set; }
        public string Url { get; set; }
    }
}

using System;
using Newtonsoft.Json;

namespace torsaFen.IxvaRex {
    /// <summary>
    /// The sockets configuration of the vehicle metadata, parsed once per changed text. A file of an unknown format
    /// or one that cannot be read gives no configuration and a problem text instead.
    /// </summary>
    public static class VehicleSocketsConfig {
        private static readonly object sync = new object();

        /// <summary>
        /// The text last parsed: a changed text is parsed once, not again on every access.
        /// </summary>
        private static string parsedText;
        private static SocketsConfig parsed;
        private static string problem;

        public static SocketsConfig Config {
            get {
                parse();
                return parsed;
            }
        }

        public static string Problem {
            get {
                parse();
                return problem;
            }
        }

        private static void parse() {
            // Config and Problem, read from different threads, both come from one consistent
            // parse.
            lock (sync) {
                string text = VehicleMetadata.SocketsConfigFile.Status == VehicleMetadataFile.State.Ready
                    ? VehicleMetadata.SocketsConfigFile.Text : null;
                // Compared by value: an unchanged text, or one still null, is not parsed again, so
                // a failing text is not retried on every access.
                if (text == parsedText) {
                    return;
                }
                parsedText = text;
                parsed = null;
                problem = null;
                // Metadata that is not ready leaves both Config and Problem null.
                if (text == null) {
                    return;
                }
                try {
                    SocketsConfig config = JsonConvert.DeserializeObject<SocketsConfig>(text);
                    if (config != null && config.Format == SocketsConfig.KnownFormat) {
                        parsed = config;
                    } else {
                        // A text that deserialises to null shows an empty format number.
                        problem = string.Format("sockets configuration of format {0}: torsaFen knows format {1}",
                            config == null ? (int?)null : config.Format, SocketsConfig.KnownFormat);
                    }
                } catch (Exception e) {
                    problem = "sockets configuration not readable: " + e.Message;
                }
            }
        }
    }
}

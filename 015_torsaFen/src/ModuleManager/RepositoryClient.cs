namespace torsaFen.ModuleManager
{
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Threading.Tasks;
    using Newtonsoft.Json;

    /// <summary>
    /// Holds no per-instance state, so every caller sharing the one instance from GetInstance sees
    /// the same behaviour.
    /// </summary>
    public sealed class RepositoryClient
    {
        private const string BASE_URI = "https://modules.example/gcs-manager/ModuleStorageExt/";

        private static RepositoryClient _repositoryClient;

        // It is a singleton. Private Constructor.
        private RepositoryClient()
        {
        }

        // Public Static Method to Create Only One Instance of the Class
        public static RepositoryClient GetInstance()
        {
            // The null check is not locked, so two threads calling at once can each create an
            // instance; only the last one assigned is kept.
            if (_repositoryClient == null)
            {
                _repositoryClient = new RepositoryClient();
            }

            return _repositoryClient;
        }

        /// <summary>
        /// Retrieves all the modules.
        /// </summary>
        /// <param name="packageName">
        /// The name of the package.
        /// </param>
        /// <param name="allPlugins">
        /// All the plugins in string format.
        /// </param>
        /// <returns>
        /// Returns the information of all the modules or null if no plugins are given.
        /// </returns>
        public async Task<List<ModuleData>> GetAllModules(string packageName, string allPlugins)
        {
            List<ModuleData> allDataModules;
            // An empty or null plugin string yields null rather than an empty list, so callers
            // must check for null; packageName is not used.
            if (!string.IsNullOrEmpty(allPlugins))
            {
                allDataModules = JsonConvert.DeserializeObject<List<ModuleData>>(allPlugins);
            }
            else
            {
                allDataModules = null;
            }

            return allDataModules;
        }

        // Get all packages from the packages endpoint
        public async Task<List<ModulePackage>> GetAllPackages()
        {
            // A new HttpClient is built on every call, and the Accept header is reset so the
            // server is asked only for JSON.
            HttpClient httpClient = new HttpClient(new HttpClientHandler());
            httpClient.DefaultRequestHeaders.Accept.Clear();
            httpClient.DefaultRequestHeaders.Accept.Add(
                new MediaTypeWithQualityHeaderValue("application/json"));

            List<ModulePackage> allModulePackages;
            string url = BASE_URI + "packages";
            using (HttpResponseMessage response = await httpClient.GetAsync(url))
            {
                // Any status other than 200, including other success codes, gives null; network
                // failures are not caught and surface from the awaited call.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    allModulePackages = JsonConvert.DeserializeObject<List<ModulePackage>>(await response.Content.ReadAsStringAsync());
                }
                else
                {
                    allModulePackages = null;
                }
            }

            return allModulePackages;
        }
    }
}

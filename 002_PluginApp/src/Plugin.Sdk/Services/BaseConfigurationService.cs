/*
 * Keeps one configuration object of type T in the cache under its ConfigFileName, reading it from
 * an XML file in the host's configs directory on first use. When that file is missing, the
 * subclass's default configuration is first written to the BaseConfigFileName template and then
 * copied to ConfigFileName, so both start out the same.
 */
using System.IO;
using System.Xml.Serialization;
using LazyCache;
using Resto.Front.Api;
using Serilog;

namespace Plugin.Sdk.Services
{
    /// <summary>
    /// Reads the plug-in's XML configuration from the iikoFront configs directory and keeps it in the cache.
    /// </summary>
    public abstract class BaseConfigurationService<T> where T : class
    {
        private readonly IPluginIntegrationService _integrationService;
        private readonly IAppCache _appCache;
        private readonly ILogger _logger;

        protected BaseConfigurationService(IPluginIntegrationService integrationService, IAppCache appCache, ILogger logger)
        {
            _integrationService = integrationService;
            _appCache = appCache;
            _logger = logger;
        }

        /// <summary>
        /// The template that holds the default configuration.
        /// </summary>
        protected abstract string BaseConfigFileName { get; }

        /// <summary>
        /// The configuration in use.
        /// </summary>
        protected abstract string ConfigFileName { get; }

        protected abstract T GetDefaultConfig();

        /// <summary>
        /// Read runs only when the cache holds no entry under this key. Later calls get the cached
        /// object, so edits to the file go unseen while that entry lives.
        /// </summary>
        public T Get() => _appCache.GetOrAdd(ConfigFileName, Read);

        private T Read()
        {
            var directory = _integrationService.GetConfigsDirectoryPath();
            var path = Path.Combine(directory, ConfigFileName);
            var serializer = new XmlSerializer(typeof(T));
            if (!File.Exists(path))
            {
                var basePath = Path.Combine(directory, BaseConfigFileName);
                Directory.CreateDirectory(directory);
                // File.Create empties an existing template before the default is written into it.
                using (var stream = File.Create(basePath))
                    serializer.Serialize(stream, GetDefaultConfig());
                File.Copy(basePath, path);
                _logger.Information("Configuration {Path} was created from {BasePath}.", path, basePath);
            }

            // A file that does not match T makes Deserialize throw, and that exception reaches the
            // caller of Get.
            using (var stream = File.OpenRead(path))
                return (T)serializer.Deserialize(stream);
        }
    }
}

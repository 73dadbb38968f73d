/*
 * Supplies the Dejavoo settings type to a shared base configuration service, naming its two XML
 * files and its fallback values. The fallback sets a fixed server and an empty terminal array, so
 * code reading Terminals gets zero entries rather than null.
 */
using System;
using LazyCache;
using Plugin.App.Models;
using Plugin.Sdk.Services;
using Serilog;
using Resto.Front.Api;

namespace Plugin.App.Services.Configs
{
    public sealed class DejavooConfigurationService : BaseConfigurationService<DejavooConfig>
    {
        /// <inheritdoc />
        public DejavooConfigurationService(
            IPluginIntegrationService integrationService,
            IAppCache appCache,
            ILogger logger)
            : base(integrationService, appCache, logger)
        {
        }

        /// <inheritdoc />
        protected override string BaseConfigFileName { get; } = "base.dejavoo_config.xml";
        /// <inheritdoc />
        protected override string ConfigFileName { get; } = "dejavoo_config.xml";

        /// <inheritdoc />
        protected override DejavooConfig GetDefaultConfig() => new DejavooConfig
        {
            Server = "https://api.spinpos.net",
            Terminals = Array.Empty<DejavooTerminal>()
        };
    }
}

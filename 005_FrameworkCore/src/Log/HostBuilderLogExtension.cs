/*
 * Plugs Serilog into a host builder. It is configured from the optional logging files for the
 * current hosting environment, plus registered services, log-context enrichment and a console
 * sink.
 */
using Framework.Core.Config;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Serilog;

namespace Framework.Core.Log
{
    /// <summary>
    /// Host builder log.
    /// </summary>
    public static class HostBuilderLogExtension
    {
        /// <summary>
        /// Uses the logging.
        /// </summary>
        /// <returns>The logging.</returns>
        /// <param name="builder">Builder.</param>
        public static IHostBuilder UseLogging(this IHostBuilder builder)
        {
            builder.UseSerilog((hostingContext, service, loggerConfiguration) =>
            {
                ConfigurationHelper configurationHelper = new();
                // If the Config folder is missing, no file settings are read and only the settings
                // below apply.
                var config = configurationHelper.Load("logging", hostingContext.HostingEnvironment.EnvironmentName);
                if(config != null)
                  loggerConfiguration.ReadFrom.Configuration(config);

                // Runs whether or not files were found, so console output is added alongside any
                // sinks the files configure.
                loggerConfiguration
                    .ReadFrom.Services(service)
                    .Enrich.FromLogContext()
                    .WriteTo.Console();
            });

            return builder;
        }
    }
}

/*
 * Loads JSON configuration from a "Config" folder under the application's base directory and can
 * bind it to a type. Load layers an environment-specific file over a base file. Get calls Load and
 * binds the result. Both files are optional, so a missing file gives empty configuration rather
 * than an error. Only a missing folder gives null.
 */
using Microsoft.Extensions.Configuration;

namespace Framework.Core.Config
{
    /// <summary>
    /// 配置帮助
    /// </summary>
    public class ConfigurationHelper
    {
        /// <summary>
        /// 加载配置文件
        /// </summary>
        /// <param name="configFileName"></param>
        /// <param name="environmentName"></param>
        /// <param name="reloadOnChange"></param>
        /// <returns></returns>
        public IConfiguration? Load(string configFileName, string environmentName = "", bool reloadOnChange = false)
        {
            var baseDirectory = Path.Combine(AppContext.BaseDirectory, "Config");

            if (!Directory.Exists(baseDirectory))
                return null;

            // Example: "Logging" with environment "Production" reads logging.json, then
            // logging.Production.json. Only the file name is lower-cased, not the environment
            // name.
            var builder = new ConfigurationBuilder().SetBasePath(baseDirectory).AddJsonFile($"{configFileName.ToLower()}.json", optional: true, reloadOnChange: reloadOnChange);

            if (!string.IsNullOrEmpty(environmentName))
            {
                // This file is added after the base file, so its keys override the base file's
                // keys.
                builder.AddJsonFile($"{configFileName.ToLower()}.{environmentName}.json", optional: true, reloadOnChange: reloadOnChange);
            }

            return builder.Build();
        }

        /// <summary>
        /// 加载配置文件
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="configFileName"></param>
        /// <param name="environmentName"></param>
        /// <param name="reloadOnChange"></param>
        /// <returns></returns>
        public T? Get<T>(string configFileName, string environmentName = "", bool reloadOnChange = false)
        {
            var config = this.Load(configFileName, environmentName, reloadOnChange);
            if (config != null)
                return config.Get<T>();

            // Reached only when the Config folder does not exist.
            return default;
        }
    }
}

/*
 * Registers CaptureService as a singleton, so its image files are read once and every consumer
 * shares one instance.
 */
using Microsoft.Extensions.DependencyInjection;

namespace IxviRix.Service.Services
{
    /// <summary>
    /// 扩展方法
    /// </summary>
    public static class ConfigServiceExtension
    {
        /// <summary>
        /// 添加服务
        /// </summary>
        /// <param name="services"></param>
        public static void AddServices(this IServiceCollection services)
        {
            services.AddSingleton<CaptureService>();
        }

    }
}

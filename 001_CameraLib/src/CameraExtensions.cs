/*
 * Registers Camera as the single shared ICamera for dependency injection.
 */
using Microsoft.Extensions.DependencyInjection;

namespace CameraLib;

public static class CameraExtensions
{
    public static void AddCamera(this IServiceCollection services)
    {
        services.AddSingleton<ICamera, Camera>();
    }
}

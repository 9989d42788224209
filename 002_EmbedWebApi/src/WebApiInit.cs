/*
 * Builds and runs the embedded web host in one blocking call. Configuration comes from JSON files
 * in the application base directory plus environment variables, and controllers are loaded from
 * this assembly. CORS, Swagger, application services, the camera and SignalR are registered before
 * the listening URL is taken from configuration. The middleware pipeline is then assembled and the
 * host runs until shutdown.
 */
using System;
using System.IO;
using System.Reflection;
using CameraLib;
using Embed.WebApi.Hub;
using IxviRix.Service.Services;
using Framework.Core;
using Framework.Core.Log;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Serilog;

namespace Embed.WebApi;

public class WebAPIInit : IAspNetCoreInit
{
    private static readonly string AssemblyName = typeof(WebAPIInit).Assembly.GetName().Name;

    public void Init()
    {
        var contentRootPath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions()
        {
            ContentRootPath = contentRootPath,
        });
        builder.Host.UseLogging();
        // appsettings.json is required and reloaded on change; the Development file is optional,
        // and environment variables come last so they override both.
        builder.Host.ConfigureAppConfiguration((hostingContext, config) => { config.SetBasePath(contentRootPath).AddJsonFile("appsettings.json", false, true).AddJsonFile($"appsettings.Development.json", true, true).AddEnvironmentVariables(); });
        builder.Services.AddControllers().AddApplicationPart(Assembly.Load(new AssemblyName(AssemblyName)));
        builder.Services.AddEndpointsApiExplorer();
        builder.Services.AddCors(options => options.AddPolicy("AllowAllOrigins",
            p =>
                p.AllowAnyOrigin().AllowAnyHeader().AllowAnyMethod()));
        builder.Services.AddSwaggerGen(options =>
        {
            options.SwaggerDoc("v1", new()
            {
                Title = "嫌疑人采集系统Api文档",
                Version = "v1"
            });
            // Any XML doc file in the base directory whose name contains WebApi feeds Swagger
            // descriptions.
            foreach (var file in Directory.EnumerateFiles(AppDomain.CurrentDomain.BaseDirectory, "*WebApi*.xml"))
            {
                options.IncludeXmlComments(file, true);
            }
        });
        builder.Services.AddServices();
        builder.Services.AddCamera();
        builder.Services.AddSignalR();
        var url = builder.Configuration.GetValue<string>("urls");
        builder.WebHost.UseUrls(url);
        var app = builder.Build();

        app.UseCors("AllowAllOrigins");
        app.UseSerilogRequestLogging();
        app.UseSwagger();
        app.UseSwaggerUI();
        app.UseAuthorization();
        app.MapControllers();
        app.MapHub<ChatHub>("/chatHub");
        // Run blocks the calling thread until the host stops, so Init does not return while the
        // server is running.
        app.Run();
    }
}

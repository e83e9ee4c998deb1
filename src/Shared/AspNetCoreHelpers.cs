/*
 * Static startup helpers for a host: they set the global Serilog logger, build a WebApplication
 * that runs an ABP module tree, and register Swagger with an OAuth2 authorization-code scheme and
 * JWT bearer authentication. UseSerilog with no logger argument writes through the static
 * Log.Logger, so SerilogConfigurationHelper.Configure should run before BuildApplicationAsync for
 * startup logs to reach its sinks.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.OpenApi.Models;
using Serilog;
using Serilog.Events;
using Volo.Abp.Modularity;

namespace IxvoLio.Shared.Hosting.AspNetCore;

public static class SerilogConfigurationHelper
{
    public static void Configure(string applicationName)
    {
        // Entity Framework Core events below Warning are dropped, and every other source keeps
        // Serilog's default minimum of Information. The log file path is relative to the process's
        // current directory.
        Log.Logger = new LoggerConfiguration()
            .MinimumLevel.Override("Microsoft.EntityFrameworkCore", LogEventLevel.Warning)
            .Enrich.WithProperty("Application", applicationName)
            .WriteTo.Console()
            .WriteTo.File("Logs/logs.txt")
            .CreateLogger();
    }
}

public static class ApplicationBuilderHelper
{
    public static async Task<WebApplication> BuildApplicationAsync<TStartupModule>(string[] args) where TStartupModule : IAbpModule
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Host.UseSerilog();
        // This runs ConfigureServices for TStartupModule and its dependencies before Build, so the
        // services they add are in the built provider. The modules still need
        // InitializeApplicationAsync after Build.
        await builder.AddApplicationAsync<TStartupModule>();
        return builder.Build();
    }
}

public static class SwaggerWithAuthConfigurationHelper
{
    public static void Configure(ServiceConfigurationContext context, string? authority, Dictionary<string, string> scopes,
        string apiTitle, string apiVersion, string documentName)
    {
        context.Services.AddSwaggerGen(options =>
        {
            // documentName is the name in the served route, so "v1" is served at
            // /swagger/v1/swagger.json.
            options.SwaggerDoc(documentName, new OpenApiInfo { Title = apiTitle, Version = apiVersion });
            options.AddSecurityDefinition("oauth2", new OpenApiSecurityScheme
            {
                Type = SecuritySchemeType.OAuth2,
                Flows = new OpenApiOAuthFlows
                {
                    AuthorizationCode = new OpenApiOAuthFlow
                    {
                        AuthorizationUrl = new Uri($"{authority}/connect/authorize"),
                        TokenUrl = new Uri($"{authority}/connect/token"),
                        Scopes = scopes
                    }
                }
            });
        });
    }
}

public static class JwtBearerConfigurationHelper
{
    public static void Configure(ServiceConfigurationContext context, string audience)
    {
        var configuration = context.Services.GetConfiguration();
        context.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme).AddJwtBearer(options =>
        {
            // These settings are read when the JWT options are first built, not when Configure
            // runs.
            options.Authority = configuration["AuthServer:Authority"];
            // A missing setting gives Convert.ToBoolean(null), which returns false and so turns
            // off the HTTPS metadata requirement. Any text other than true or false, in any letter
            // case, throws FormatException.
            options.RequireHttpsMetadata = Convert.ToBoolean(configuration["AuthServer:RequireHttpsMetadata"]);
            options.Audience = audience;
        });
    }
}

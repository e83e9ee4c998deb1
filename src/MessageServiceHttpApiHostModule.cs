/*
 * Sets up the MessageService host as an ABP module. It stores Hangfire jobs in a local SQLite file
 * and registers authenticated Swagger, JWT bearer authentication, the MySQL DbContext and a
 * Hangfire server. It then builds the HTTP pipeline and finally applies pending database
 * migrations. ABP calls PreConfigureServices, ConfigureServices, OnApplicationInitialization and
 * OnPostApplicationInitializationAsync in that order, so migrations run only after the pipeline
 * exists.
 */
using Hangfire;
using Hangfire.Dashboard.BasicAuthorization;
using Hangfire.Storage.SQLite;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Pomelo.EntityFrameworkCore.MySql.Infrastructure;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using IxvoLio.Abp.Message;
using IxvoLio.Abp.Message.EntityFrameworkCore;
using IxvoLio.MessageService.DbMigrations;
using IxvoLio.Shared.Hosting.AspNetCore;
using IxvoLio.Shared.Hosting.Microservices;
using Volo.Abp;
using Volo.Abp.Modularity;
using Volo.Abp.Swashbuckle;
using Volo.Abp.AspNetCore.Serilog;
using Volo.Abp.BackgroundJobs.Hangfire;
using Volo.Abp.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore.MySQL;

namespace IxvoLio.MessageService;

/// <summary>
/// The listed modules are configured before this one, which is why their types, such as
/// MessageDbContext and the Hangfire and MySQL extensions, can be used here.
/// </summary>
[DependsOn(
    typeof(MessageApplicationModule),
    typeof(Abp.Message.EntityFrameworkCore.MessageEntityFrameworkCoreModule),
    typeof(MessageHttpApiModule),
    typeof(IxvoLioSharedHostingMicroservicesModule),
    typeof(AbpBackgroundJobsHangfireModule),
    typeof(AbpEntityFrameworkCoreMySQLModule),
    typeof(Abp.Message.Publish.Email.MessagePublishEmailModule)
    )]
public class MessageServiceHttpApiHostModule : AbpModule
{
    /// <summary>
    /// Used as the OAuth scope, the Swagger title, the Swagger endpoint label and part of the
    /// migrations table name, so renaming it changes all of them.
    /// </summary>
    private readonly string serviceName = "MessageService";



    public override void PreConfigureServices(ServiceConfigurationContext context)
    {
        // Registered in PreConfigureServices so the storage choice is in place before any module's
        // ConfigureServices reads the Hangfire configuration.
        PreConfigure<IGlobalConfiguration>(config =>
        {
            // The path is relative to the process working directory, and the folder must exist
            // before SQLite can create the file inside it.
            if (!Directory.Exists("./db"))
            {
                Directory.CreateDirectory("./db");
            }
            // With a 20-hour invisibility timeout, a job fetched by a worker stays hidden from
            // other workers for that long before it can be fetched again.
            config.UseSQLiteStorage("./db/hangfire.db", new SQLiteStorageOptions
            {
                InvisibilityTimeout = TimeSpan.FromHours(20),
            });
        });
    }

    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        // Supplies the AuthServer:Authority value; the scopes map "MessageService" to
        // "MessageService API".
        var configuration = context.Services.GetConfiguration();

        //有认证的swagger配置
        SwaggerWithAuthConfigurationHelper.Configure(
            context: context,
            authority: configuration["AuthServer:Authority"],
            scopes: new Dictionary<string, string> {
                    /* Requested scopes for authorization code request and descriptions for swagger UI only */
                    {serviceName, serviceName + " API" }
            },
            apiTitle: serviceName + " API",
            apiVersion: "v1",
            documentName: "v1"
        );
        //添加Jwt认证
        JwtBearerConfigurationHelper.Configure(context, serviceName);

        // 配置DbContext
        ConfigureDbContext();
        // 配置Hangfire
        ConfigureHangfire(context, configuration);
    }

    /// <summary>
    /// 配置DbContext
    /// </summary>
    private void ConfigureDbContext()
    {
        Configure<AbpDbContextOptions>(options =>
        {
            options.Configure<MessageDbContext>(c =>
            {
                c.UseMySQL(b =>
                {
                    // With serviceName "MessageService" this gives "__MessageService_Migrations",
                    // so this context keeps its migration history in its own table.
                    b.MigrationsHistoryTable($"__{serviceName}_Migrations");
                });
            });
        });
    }

    /// <summary>
    /// 配置Hangfire
    /// </summary>
    private void ConfigureHangfire(ServiceConfigurationContext context, IConfiguration configuration)
    {
        // 添加Hangfire服务器
        context.Services.AddHangfireServer();
    }

    public override void OnApplicationInitialization(ApplicationInitializationContext context)
    {
        var app = context.GetApplicationBuilder();
        // Authentication and authorization must sit between UseRouting and UseEndpoints so each
        // request is checked against the chosen endpoint's requirements.
        app.UseRouting();
        app.UseAuthentication();
        app.UseAuthorization();
        app.UseSwagger();
        // Points the UI at the "v1" document registered in ConfigureServices with documentName
        // "v1".
        app.UseSwaggerUI(options => options.SwaggerEndpoint("/swagger/v1/swagger.json", serviceName + " API"));
        app.UseEndpoints(endpoints => endpoints.MapControllers());
    }

    public override async Task OnPostApplicationInitializationAsync(ApplicationInitializationContext context)
    {
        // Awaited here, so startup does not finish until migrations have been checked and applied.
        await context.ServiceProvider
            .GetRequiredService<MessageServiceDatabaseMigrationChecker>()
            .CheckAndApplyDatabaseMigrationsAsync().ConfigureAwait(false);
    }
}

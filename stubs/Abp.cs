// Stand-in for ABP's AspNetCore, Swashbuckle, EntityFrameworkCore(.MySQL) and BackgroundJobs.Hangfire
// packages and Hangfire.Dashboard.BasicAuthorization, which no registry serves: the members called here.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Hangfire;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Volo.Abp;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Modularity;

namespace Volo.Abp.AspNetCore.Serilog { }
namespace Volo.Abp.Swashbuckle { }
namespace Hangfire.Dashboard.BasicAuthorization { }

namespace Microsoft.AspNetCore.Builder
{
    public static class AbpAspNetCoreExtensions
    {
        public static Task<IAbpApplicationWithExternalServiceProvider> AddApplicationAsync<TStartupModule>(this WebApplicationBuilder builder)
            where TStartupModule : IAbpModule
        {
            builder.Services.ReplaceConfiguration(builder.Configuration);
            builder.Services.AddObjectAccessor<IApplicationBuilder>();
            return builder.Services.AddApplicationAsync<TStartupModule>();
        }

        public static async Task InitializeApplicationAsync(this WebApplication app)
        {
            app.Services.GetRequiredService<ObjectAccessor<IApplicationBuilder>>().Value = app;
            var application = app.Services.GetRequiredService<IAbpApplicationWithExternalServiceProvider>();
            app.Lifetime.ApplicationStopping.Register(application.Shutdown);
            await application.InitializeAsync(app.Services);
        }

        public static IApplicationBuilder GetApplicationBuilder(this ApplicationInitializationContext context)
            => context.ServiceProvider.GetRequiredService<IObjectAccessor<IApplicationBuilder>>().Value!;
    }
}

namespace Volo.Abp.BackgroundJobs.Hangfire
{
    public class AbpBackgroundJobsHangfireModule : AbpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            context.Services.AddHangfire(context.Services.GetPreConfigureActions<IGlobalConfiguration>().Configure);
        }
    }
}

namespace Volo.Abp.EntityFrameworkCore
{
    public record AbpDbContextConfigurationContext(string ConnectionString, DbContextOptionsBuilder DbContextOptions);

    public class AbpDbContextOptions
    {
        internal Dictionary<Type, Action<AbpDbContextConfigurationContext>> ConfigureActions { get; } = new();

        public void Configure<TDbContext>(Action<AbpDbContextConfigurationContext> action) where TDbContext : DbContext
            => ConfigureActions[typeof(TDbContext)] = action;
    }

    public static class AbpEfCoreServiceCollectionExtensions
    {
        /// <summary>
        /// This stub always reads the connection string named Default and needs a Configure action
        /// for this exact context type, or the dictionary lookup throws KeyNotFoundException. ABP
        /// also honours a ConnectionStringName attribute and a Configure action shared by all
        /// contexts.
        /// </summary>
        public static IServiceCollection AddAbpDbContext<TDbContext>(this IServiceCollection services) where TDbContext : DbContext
            => services.AddDbContext<TDbContext>((provider, builder) =>
                provider.GetRequiredService<IOptions<AbpDbContextOptions>>().Value.ConfigureActions[typeof(TDbContext)](
                    new AbpDbContextConfigurationContext(provider.GetRequiredService<IConfiguration>().GetConnectionString("Default")!, builder)));
    }
}

namespace Volo.Abp.EntityFrameworkCore.MySQL
{
    public class AbpEntityFrameworkCoreMySQLModule : AbpModule { }

    public static class AbpDbContextConfigurationContextMySQLExtensions
    {
        public static DbContextOptionsBuilder UseMySQL(this AbpDbContextConfigurationContext context, Action<MySqlDbContextOptionsBuilder> mySQLOptionsAction)
            => context.DbContextOptions.UseMySql(context.ConnectionString, ServerVersion.AutoDetect(context.ConnectionString), mySQLOptionsAction);
    }
}

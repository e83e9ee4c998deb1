/*
 * Declares the message feature's ABP modules and its EF Core context: the HTTP API module
 * registers MVC controllers, the EF Core module registers MessageDbContext through
 * AddAbpDbContext, and the application and email modules add no services.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.EntityFrameworkCore;
using Volo.Abp.Modularity;

namespace IxvoLio.Abp.Message
{
    public class MessageApplicationModule : AbpModule { }

    public class MessageHttpApiModule : AbpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context) => context.Services.AddControllers();
    }
}

namespace IxvoLio.Abp.Message.EntityFrameworkCore
{
    /// <summary>
    /// The context declares no entity sets, so its model starts empty.
    /// </summary>
    public class MessageDbContext(DbContextOptions<MessageDbContext> options) : DbContext(options);

    public class MessageEntityFrameworkCoreModule : AbpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context) => context.Services.AddAbpDbContext<MessageDbContext>();
    }
}

namespace IxvoLio.Abp.Message.Publish.Email
{
    public class MessagePublishEmailModule : AbpModule { }
}

/*
 * Applies any pending Entity Framework Core migrations for MessageDbContext, resolving the context
 * from a new dependency-injection scope rather than taking it through the constructor.
 */
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using IxvoLio.Abp.Message.EntityFrameworkCore;
using Volo.Abp.DependencyInjection;

namespace IxvoLio.MessageService.DbMigrations;

public class MessageServiceDatabaseMigrationChecker(IServiceScopeFactory scopeFactory) : ITransientDependency
{
    public async Task CheckAndApplyDatabaseMigrationsAsync()
    {
        // The context resolved from this scope is disposed with the scope when the method returns.
        using var scope = scopeFactory.CreateScope();
        await scope.ServiceProvider.GetRequiredService<MessageDbContext>().Database.MigrateAsync();
    }
}

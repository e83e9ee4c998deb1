/*
 * Two host-level tests. The first builds the MessageService host on a free local port and checks
 * that startup migrated a freshly dropped database, created the Hangfire database file, and served
 * a Swagger document that carries the OAuth endpoints. The second checks that Program.Main returns
 * exit code 1 when the database cannot be reached.
 */
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using IxvoLio.Abp.Message.EntityFrameworkCore;
using IxvoLio.Shared.Hosting.AspNetCore;
using Xunit;

namespace IxvoLio.MessageService.Tests;

public class HostTests
{
    [Fact]
    public async Task Start_migrates_the_database_starts_hangfire_and_serves_swagger()
    {
        if (Directory.Exists("db")) Directory.Delete("db", true);
        // Port 0 lets the operating system choose a free port, and app.Urls reports the bound
        // address once StartAsync has run.
        var app = await ApplicationBuilderHelper.BuildApplicationAsync<MessageServiceHttpApiHostModule>(["--urls", "http://127.0.0.1:0"]);
        var database = app.Services.CreateScope().ServiceProvider.GetRequiredService<MessageDbContext>().Database;
        // The database is dropped after Build but before initialization, so the migrations table
        // asserted below can only have been created during startup.
        await database.EnsureDeletedAsync();
        await app.InitializeApplicationAsync();
        await app.StartAsync();
        Assert.Contains("__MessageService_Migrations", database.SqlQuery<string>($"SHOW TABLES").ToList());
        Assert.True(File.Exists("db/hangfire.db"));

        using var client = new HttpClient();
        client.DefaultRequestHeaders.Add("Authorization", "Bearer token");
        var swagger = await client.GetStringAsync(app.Urls.First() + "/swagger/v1/swagger.json");
        Assert.Contains("\"title\": \"MessageService API\"", swagger);
        Assert.Contains("http://localhost:44322/connect/authorize", swagger);
        Assert.Contains("http://localhost:44322/connect/token", swagger);
        await app.StopAsync();
    }

    [Fact]
    public async Task Main_returns_1_when_the_database_is_unreachable()
    {
        // Nothing normally listens on port 1 of localhost, so the connection fails and the
        // database is unreachable.
        Assert.Equal(1, await Program.Main(["--ConnectionStrings:Default=Server=localhost;Port=1;User=nobody"]));
    }
}
